/*
 * Reads the drawing named by its argument and prints one line per feature: the shape with its
 * coordinates, then the style with its colour, width or size and dash. A refused path prints the
 * refusal and exits with 1.
 */
namespace CadDumperExample
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ThinkGeo.MapSuite.Core;

    internal class Program
    {
        private static int Main(string[] args)
        {
            Dictionary<Feature, Style> featureStyles;
            try
            {
                featureStyles = new CadDumper.CadDumper(args[0]).GetCadFeatures();
            }
            catch (ArgumentException ex)
            {
                // ArgumentException.Message can carry the parameter name on a line of its own, so
                // only the first line is kept and ParamName is printed once, after it.
                Console.WriteLine("{0} (parameter name: {1})", ex.Message.Split('\r', '\n')[0], ex.ParamName);
                return 1;
            }

            // Lines come out in the dictionary's enumeration order, which Dictionary does not
            // promise to match the order the features were added in.
            foreach (KeyValuePair<Feature, Style> featureStyle in featureStyles)
            {
                Console.WriteLine("{0} | {1}", DescribeShape(featureStyle.Key.Shape), DescribeStyle(featureStyle.Value));
            }
            return 0;
        }

        private static string DescribeShape(BaseShape shape)
        {
            switch (shape)
            {
                case PointShape point:
                    return string.Format("Point ({0} {1})", point.X, point.Y);
                case LineShape line:
                    return "Line " + DescribeVertices(line.Vertices);
                case EllipseShape ellipse:
                    // Only the center and Radius are printed, so an ellipse is always reported as
                    // a circle.
                    return string.Format("Circle center ({0} {1}) radius {2}", ellipse.Center.X, ellipse.Center.Y, ellipse.Radius);
                case MultipolygonShape multipolygon:
                    // Each polygon prints its outer ring only, leaving holes out, and the rings
                    // are separated by a single space.
                    return "Multipolygon " + string.Join(" ", multipolygon.Polygons.Select(polygon => DescribeVertices(polygon.OuterRing.Vertices)));
                default:
                    // Any other shape type prints just its type name, with no coordinates.
                    return shape.GetType().Name;
            }
        }

        private static string DescribeStyle(Style style)
        {
            switch (style)
            {
                case LineStyle lineStyle:
                    return string.Format("LineStyle {0} width {1} {2}", DescribeColor(lineStyle.Pen.Color), lineStyle.Pen.Width, lineStyle.Pen.DashStyle);
                // This guarded case must come before the plain AreaStyle case. An area style with
                // an outline pen prints that pen, and one without prints its solid fill colour.
                case AreaStyle areaStyle when areaStyle.OutlinePen != null:
                    return string.Format("AreaStyle outline {0} width {1}", DescribeColor(areaStyle.OutlinePen.Color), areaStyle.OutlinePen.Width);
                case AreaStyle areaStyle:
                    return "AreaStyle fill " + DescribeColor(areaStyle.FillSolidBrush.Color);
                case PointStyle pointStyle:
                    return string.Format("PointStyle {0} {1} size {2}", pointStyle.SymbolType, DescribeColor(pointStyle.Color), pointStyle.Size);
                default:
                    return style.GetType().Name;
            }
        }

        private static string DescribeVertices(IEnumerable<Vertex> vertices)
        {
            // Each vertex becomes its x and y joined by a space, in the current culture's number
            // format. For example, vertices (0, 0) and (1, 2.5) give "(0 0, 1 2.5)".
            return "(" + string.Join(", ", vertices.Select(vertex => vertex.X + " " + vertex.Y)) + ")";
        }

        private static string DescribeColor(GeoColor color)
        {
            // The alpha component is left out.
            return string.Format("rgb({0},{1},{2})", color.RedComponent, color.GreenComponent, color.BlueComponent);
        }
    }
}
