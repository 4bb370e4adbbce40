/*
 * The drawing jobs, run as Dump() runs them up to the step that turns texts into polygons, which
 * needs WPF: the test data is read by the reader, dumpBlocks walks the model space, and the
 * features, styles and texts are read back from the dumper.
 */
namespace CadDumper.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Teigha.TD;
    using ThinkGeo.MapSuite.Core;
    using Xunit;

    public class CadDumperTests
    {
        [Fact]
        public void DrawingBecomesFeaturesWithStyles()
        {
            // Each entry pairs a shape with its style, and the assertions index them in the order
            // the entities were dumped.
            List<KeyValuePair<Feature, Style>> features = Dump("entities.dxf").Features;

            Assert.Equal(8, features.Count);
            LineShape line = (LineShape)features[0].Key.Shape;
            AssertVertices(line, 0, 0, 10, 0);
            LineStyle lineStyle = (LineStyle)features[0].Value;
            // GeoColor equality compares alpha, red, green and blue, so the expected colour has to
            // be opaque too, as the three-argument constructor makes it.
            Assert.Equal(new GeoColor(255, 0, 0), lineStyle.Pen.Color);
            Assert.Equal(1, lineStyle.Pen.Width);
            Assert.Equal(LineDashStyle.Solid, lineStyle.Pen.DashStyle);

            // The bulge arc's 21 points, the straight vertex, the closing bulge arc's 21 points, then
            // the first vertex again.
            LineShape polyline = (LineShape)features[1].Key.Shape;
            Assert.Equal(44, polyline.Vertices.Count);
            AssertVertex(0, 10, polyline.Vertices[0]);
            // Index 10 is the middle of the first arc, and the closing arc fills indices 22 to 42,
            // so 22 is its start and 32 its middle.
            AssertVertex(1, 9.5, polyline.Vertices[10]);
            AssertVertex(2, 12, polyline.Vertices[22]);
            AssertVertex(0.5, 11.5, polyline.Vertices[32]);
            AssertVertex(0, 10, polyline.Vertices[43]);

            // This closed outline repeats its first vertex (20,0) at the end and has no arc points
            // between its vertices.
            AssertVertices((LineShape)features[2].Key.Shape, 20, 0, 22, 0, 22, 2, 20, 0);
            AssertVertices((LineShape)features[3].Key.Shape, 30, 0, 31, 1);

            EllipseShape circle = (EllipseShape)features[4].Key.Shape;
            Assert.Equal(40, circle.Center.X);
            Assert.Equal(3, circle.Radius);
            Assert.Equal(new GeoColor(0, 0, 0), ((AreaStyle)features[4].Value).OutlinePen.Color);

            LineShape arc = (LineShape)features[5].Key.Shape;
            Assert.Equal(21, arc.Vertices.Count);
            // The points lie on a circle of radius 2 about (5,5) from 45° to 135°: 2·cos 45° is
            // √2, so the arc starts at (5+√2, 5+√2), passes (5,7) at 90° and ends at (5−√2, 5+√2).
            AssertVertex(5 + Math.Sqrt(2), 5 + Math.Sqrt(2), arc.Vertices[0]);
            AssertVertex(5, 7, arc.Vertices[10]);
            AssertVertex(5 - Math.Sqrt(2), 5 + Math.Sqrt(2), arc.Vertices[20]);

            AssertVertices((LineShape)features[6].Key.Shape, 50, 0, 51, 1, 52, 0, 53, 1);

            PointShape seed = (PointShape)features[7].Key.Shape;
            Assert.Equal(60, seed.X);
            Assert.Equal(5, seed.Y);
            // A point feature is expected to carry a PointStyle with the Diamond2 symbol rather
            // than a line or area style.
            Assert.Equal(PointSymbolType.Diamond2, ((PointStyle)features[7].Value).SymbolType);
        }

        [Fact]
        public void BlockReferenceIsPlacedScaledTurnedAndColoured()
        {
            var dumped = Dump("blocks.dxf");

            // The second reference carries the extended data "HATCH" and is passed over; the third
            // holds a reference to the block in a block of its own.
            List<KeyValuePair<Feature, Style>> features = dumped.Features;
            Assert.Equal(6, features.Count);
            AssertVertices((LineShape)features[0].Key.Shape, 10, 5, 10, 7);
            LineStyle lineStyle = (LineStyle)features[0].Value;
            Assert.Equal(new GeoColor(0, 255, 0), lineStyle.Pen.Color);
            Assert.Equal(2, lineStyle.Pen.Width);

            // The line keeps its own colour; the spline's is ByBlock and takes the reference's.
            AssertVertices((LineShape)features[1].Key.Shape, 8, 5, 8, 7);
            Assert.Equal(new GeoColor(255, 0, 0), ((LineStyle)features[1].Value).Pen.Color);
            PointShape seed = (PointShape)features[2].Key.Shape;
            // The point is compared through a Vertex so that AssertVertex's six-place rounding
            // applies to its placed and turned coordinates.
            AssertVertex(10, 7, new Vertex(seed.X, seed.Y));

            // Features 3 and 4 come from the nested reference, so they are checked after both the
            // inner and the outer placing.
            AssertVertices((LineShape)features[3].Key.Shape, 20, 0.5, 20, 1.5);
            AssertVertices((LineShape)features[4].Key.Shape, 19, 0.5, 19, 1.5);

            // The attribute already stands where the reference puts it.
            CadText attribute = Assert.Single(dumped.Texts);
            Assert.Equal("Tag Value", attribute.TextString);
            Assert.Equal(10, attribute.X);
            Assert.Equal(8, attribute.Y);
            Assert.Equal(0, attribute.ParentRotation);
        }

        [Fact]
        public void TextsAreCollectedForTheConverter()
        {
            Collection<CadText> texts = Dump("texts.dxf").Texts;

            Assert.Equal(3, texts.Count);
            Assert.Equal("°A ±1 ∅2 50%", texts[0].TextString);
            Assert.Equal(1, texts[0].X);
            Assert.Equal(2, texts[0].Y);
            Assert.Equal(2.5, texts[0].Height);
            // Rotation is in radians, π/6 for 30°, compared to six decimal places.
            Assert.Equal(Math.PI / 6, texts[0].Rotation, 6);
            Assert.Equal(new GeoColor(0, 0, 255), texts[0].Color);
            Assert.Equal("Arial", texts[0].FontStyle.TypeFace);
            Assert.True(texts[0].FontStyle.Bold);
            Assert.Equal(34, texts[0].FontStyle.PitchAndFamily);

            // The second and third texts are checked only for their strings and their order, ONE
            // before TWO.
            Assert.Equal(new[] { "ONE", "TWO" }, texts.Skip(1).Select(text => text.TextString));
            // The expected Y is 10 − 10/3, about 6.666667, matched to six decimal places.
            Assert.Equal(10 - 2 * 5.0 / 3, texts[2].Y, 6);
            Assert.Equal("txt", texts[2].FontStyle.TypeFace);
        }

        [Fact]
        public void OtherFilesAreRefused()
        {
            foreach (string path in new[] { "a.dgn", "b.DWF" })
            {
                // b.DWF in capitals is refused with the same NotSupport message as a.dgn, and
                // ParamName holds the path exactly as given.
                ArgumentException refusal = Assert.Throws<ArgumentException>(() => new CadDumper(path).GetCadFeatures());
                Assert.StartsWith("NotSupport", refusal.Message);
                Assert.Equal(path, refusal.ParamName);
            }

            // An unknown extension and a dumper made with no file name both give
            // CadFileNameIsInvalid; each lambda covers both construction and GetCadFeatures, so
            // the test does not show which of the two throws.
            Assert.StartsWith("CadFileNameIsInvalid", Assert.Throws<ArgumentException>(() => new CadDumper("a.txt").GetCadFeatures()).Message);
            Assert.StartsWith("CadFileNameIsInvalid", Assert.Throws<ArgumentException>(() => new CadDumper().GetCadFeatures()).Message);
        }

        [Fact]
        public void ColourWeightAndDashFollowEntityAndLayer()
        {
            List<KeyValuePair<Feature, Style>> features = Dump("styles.dxf").Features;

            // The lines on the layer that is off and the invisible one are passed over.
            Assert.Equal(new double[] { 0, 1, 2 }, features.Select(feature => ((LineShape)feature.Key.Shape).Vertices[0].Y));
            GeoPen byLayer = ((LineStyle)features[0].Value).Pen;
            Assert.Equal(new GeoColor(0, 255, 0), byLayer.Color);
            Assert.Equal(2, byLayer.Width);
            // The first line's pen, held as byLayer, must come out green, 2 wide and dashed.
            Assert.Equal(LineDashStyle.Dash, byLayer.DashStyle);

            GeoPen white = ((LineStyle)features[1].Value).Pen;
            // The pen held as white is expected as (0,0,0), black, with width 1 and a solid dash
            // style.
            Assert.Equal(new GeoColor(0, 0, 0), white.Color);
            Assert.Equal(1, white.Width);
            Assert.Equal(LineDashStyle.Solid, white.DashStyle);

            Assert.Equal(LineDashStyle.DashDot, ((LineStyle)features[2].Value).Pen.DashStyle);
        }

        /// <summary>
        /// Features come back in the order the dumper added them.
        /// </summary>
        private static (List<KeyValuePair<Feature, Style>> Features, Collection<CadText> Texts) Dump(string fileName)
        {
            // The drawing is read from the data folder under the test's base directory, and the
            // same path is handed to the dumper.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", fileName);
            DwgDxfCadDumper dumper = new DwgDxfCadDumper(path);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The fields are read after the using block disposes the database, so what dumpBlocks
            // stored in them must not need it open.
            using (OdDbDatabase database = new ExHostAppServices().readFile(path))
            {
                // dumpBlocks is private and takes the database as its only argument; an exception
                // thrown inside it reaches the test wrapped in a TargetInvocationException.
                typeof(DwgDxfCadDumper).GetMethod("dumpBlocks", flags).Invoke(dumper, new object[] { database });
            }
            // featureStyles is read as a Dictionary from Feature to Style and copied into a list,
            // while texts is returned as the dumper's own collection.
            return (((Dictionary<Feature, Style>)typeof(DwgDxfCadDumper).GetField("featureStyles", flags).GetValue(dumper)).ToList(),
                (Collection<CadText>)typeof(DwgDxfCadDumper).GetField("texts", flags).GetValue(dumper));
        }

        private static void AssertVertices(LineShape line, params double[] coordinates)
        {
            // Coordinates come as flat x, y pairs, so this count check makes a line with too many
            // or too few vertices fail before any pair is compared.
            Assert.Equal(coordinates.Length / 2, line.Vertices.Count);
            for (int i = 0; i < line.Vertices.Count; i++)
            {
                AssertVertex(coordinates[2 * i], coordinates[2 * i + 1], line.Vertices[i]);
            }
        }

        internal static void AssertVertex(double x, double y, Vertex vertex)
        {
            // Both coordinates are compared rounded to six decimal places, so results within that
            // rounding of the expected value pass.
            Assert.Equal(x, vertex.X, 6);
            Assert.Equal(y, vertex.Y, 6);
        }
    }
}
