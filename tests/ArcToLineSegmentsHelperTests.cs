/*
 * Checks ArcToLineSegmentsHelper's conversions: a bulge arc between two vertices, an arc given by
 * start and end angles about a centre, a case that yields no arc at all, and radians turned into
 * degrees. Every arc comes back as 21 vertices, so the tests look at index 0, the middle index 10
 * and the last index 20.
 */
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
            // First vertex, second vertex, bulge, then the arc's middle point: a bulge of 1 is a half
            // circle, one over 1 takes the long way round.
            foreach (double[] arc in new[]
            {
                new double[] { 0, 0, 2, 0, 0.5, 1, -0.5 },
                new double[] { 0, 0, 2, 0, -0.5, 1, 0.5 },
                new double[] { 2, 0, 0, 0, 0.5, 1, 0.5 },
                new double[] { 0, 0, 2, 0, 1, 1, -1 },
                new double[] { 2, 0, 0, 0, -1, 1, -1 },
                new double[] { 0, 0, 2, 0, 2, 1, -2 },
                new double[] { 0, 0, 2, 0, -2, 1, 2 },
            })
            {
                // The middle point sits bulge times half the chord off the chord's midpoint: in
                // the first row the chord from (0,0) to (2,0) has half length 1, so a bulge of 0.5
                // gives (1, -0.5), below the chord because a positive bulge turns
                // counterclockwise, and a bulge of 2 gives (1, -2).
                Collection<Vertex> vertices = ArcToLineSegmentsHelper.ArcToLineSegments(new Vertex(arc[0], arc[1]), new Vertex(arc[2], arc[3]), arc[4]);

                Assert.Equal(21, vertices.Count);
                CadDumperTests.AssertVertex(arc[0], arc[1], vertices[0]);
                // Twenty segments put the middle of the arc at index 10.
                CadDumperTests.AssertVertex(arc[5], arc[6], vertices[10]);
                CadDumperTests.AssertVertex(arc[2], arc[3], vertices[20]);
            }
        }

        [Fact]
        public void ArcOverHalfATurnTakesTheLongWayRound()
        {
            // Going counterclockwise from angle 0 to 3π/2 about the origin passes angle 3π/4
            // halfway, at (-√0.5, √0.5), instead of taking the quarter turn clockwise from (1,0)
            // down to (0,-1).
            Collection<Vertex> vertices = ArcToLineSegmentsHelper.ArcToLineSegments(new Vertex(1, 0), new Vertex(0, -1), 0, 3 * Math.PI / 2, new Vertex(0, 0));

            Assert.Equal(21, vertices.Count);
            CadDumperTests.AssertVertex(-Math.Sqrt(0.5), Math.Sqrt(0.5), vertices[10]);
            CadDumperTests.AssertVertex(0, -1, vertices[20]);
        }

        [Fact]
        public void PointsOnOneLineWithTheCenterBeyondBothEndsGiveNoArc()
        {
            // Both points lie on the ray from the centre at angle π/2, and with equal start and
            // end angles the helper is expected to return an empty collection.
            Assert.Empty(ArcToLineSegmentsHelper.ArcToLineSegments(new Vertex(0, 1), new Vertex(0, 2), Math.PI / 2, Math.PI / 2, new Vertex(0, 0)));
        }

        [Fact]
        public void RadianToDegreeTurnsRadiansIntoDegrees()
        {
            // RadianToDegree returns a float, so π has to give exactly 180f once converted.
            Assert.Equal(180f, ArcToLineSegmentsHelper.RadianToDegree(Math.PI));
        }
    }
}
