namespace CadDumper.Tests
{
    using System;
    using System.Collections.ObjectModel;
    using ThinkGeo.MapSuite.Core;
    using Xunit;

    public class ArcToLineSegmentsHelperTests
    {
        [Fact]
        public void BulgeArcRunsFromFirstToSecondVertexOnTheSideOfItsSign()
        {
            Collection<Vertex> counterclockwise = ArcToLineSegmentsHelper.ArcToLineSegments(new Vertex(0, 0), new Vertex(2, 0), 0.5);
            Collection<Vertex> clockwise = ArcToLineSegmentsHelper.ArcToLineSegments(new Vertex(0, 0), new Vertex(2, 0), -0.5);

            Assert.Equal(21, counterclockwise.Count);
            CadDumperTests.AssertVertex(0, 0, counterclockwise[0]);
            CadDumperTests.AssertVertex(1, -0.5, counterclockwise[10]);
            CadDumperTests.AssertVertex(2, 0, counterclockwise[20]);
            CadDumperTests.AssertVertex(1, 0.5, clockwise[10]);
            CadDumperTests.AssertVertex(2, 0, clockwise[20]);
        }

        [Fact]
        public void ArcOverHalfATurnTakesTheLongWayRound()
        {
            Collection<Vertex> vertices = ArcToLineSegmentsHelper.ArcToLineSegments(new Vertex(1, 0), new Vertex(0, -1), 0, 3 * Math.PI / 2, new Vertex(0, 0));

            Assert.Equal(21, vertices.Count);
            CadDumperTests.AssertVertex(-Math.Sqrt(0.5), Math.Sqrt(0.5), vertices[10]);
            CadDumperTests.AssertVertex(0, -1, vertices[20]);
        }

        [Fact]
        public void PointsOnOneLineWithTheCenterBeyondBothEndsGiveNoArc()
        {
            Assert.Empty(ArcToLineSegmentsHelper.ArcToLineSegments(new Vertex(0, 1), new Vertex(0, 2), Math.PI / 2, Math.PI / 2, new Vertex(0, 0)));
        }

        [Fact]
        public void RadiusToDegreeTurnsRadiansIntoDegrees()
        {
            Assert.Equal(180f, ArcToLineSegmentsHelper.RadiusToDegree(Math.PI));
        }
    }
}
