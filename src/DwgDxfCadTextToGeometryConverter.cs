/*
 * Turns a text string into map polygons. The constructor lays the text out with WPF FormattedText
 * in the given typeface, size, bold and italic, records its extent, and outlines its geometry at
 * the given position. BuildMultiPolygonShape then walks each figure of that outline and turns its
 * segments into points, flattening cubic Beziers through BezierConverter only when the static flag
 * is set. It flips the Y values, closes and rotates each ring, and merges the rings so that
 * contours lying inside others become holes.
 */
#region Using directives

using System.Collections.ObjectModel;
using System.Globalization;

using Point = System.Windows.Point;
using ThinkGeo.MapSuite.Core;
using UtilityHelpers;

using System.Windows;
using System.Windows.Media;

#endregion

namespace CadDumper
{
    internal class DwgDxfCadTextToGeometryConverter
    {
        private Point position;
        private string textString;
        private CadFontStyle fontStyle;
        private double fontSize;
        private double rotation;
        private PathGeometry pathGeometry;
        /// <summary>
        /// Filled from FormattedText.Extent in the constructor; AddVertex adds it to every flipped
        /// Y, so the outline is shifted by the text's inked height.
        /// </summary>
        private double height;

        /// <summary>
        /// Static, so one setting applies to every converter in the process. It is read when
        /// BuildMultiPolygonShape runs, not when the converter is built, and decides whether cubic
        /// Bezier pieces are flattened or kept as their control points.
        /// </summary>
        public static bool convertTextBezierToLineSegments;

        public DwgDxfCadTextToGeometryConverter(Point position, string textString, CadFontStyle fontStyle, double fontSize, double rotation)
        {
            this.position = position;
            this.textString = textString;
            this.fontStyle = fontStyle;
            this.fontSize = fontSize;
            this.rotation = rotation;

            // The culture and left-to-right flow are fixed whatever the text. The black brush has
            // no effect on the geometry, which depends only on the typeface, the size, and the
            // weight and style set below, each applied to the whole string.
            FormattedText formattedText = new FormattedText(textString, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(fontStyle.TypeFace), fontSize, Brushes.Black);
            if (fontStyle.Bold)
            {
                formattedText.SetFontWeight(FontWeights.Bold);
            }
            if (fontStyle.Italic)
            {
                formattedText.SetFontStyle(FontStyles.Italic);
            }
            height = formattedText.Extent;
            Geometry geometry = formattedText.BuildGeometry(position);
            // The outlined PathGeometry is what BuildMultiPolygonShape walks; each of its figures
            // becomes one ring.
            pathGeometry = geometry.GetOutlinedPathGeometry();
        }

        public MultipolygonShape BuildMultiPolygonShape()
        {
            Collection<PolygonShape> polygonShapeSet = new Collection<PolygonShape>();
            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                Collection<Vertex> vertexSet = new Collection<Vertex>();
                Point startpoint = pathFigure.StartPoint;
                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    // Defaults to the start point alone, so a segment of a type not matched below
                    // adds only that point and leaves the next segment's start unchanged.
                    Collection<Point> points = new Collection<Point>();
                    points.Add(startpoint);
                    LineSegment lineSegment = pathSegment as LineSegment;
                    if (lineSegment != null)
                    {
                        points = GetPointsFromLineSegment(startpoint, lineSegment);
                    }

                    PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                    if (polyLineSegment != null)
                    {
                        points = GetPointsFromPolylineSegment(startpoint, polyLineSegment);
                    }

                    PolyBezierSegment polyBezierSegment = pathSegment as PolyBezierSegment;
                    if (polyBezierSegment != null)
                    {
                        points = GetPointsFromPolyBezierSegment(startpoint, polyBezierSegment);
                    }

                    BezierSegment bezierSegment = pathSegment as BezierSegment;
                    if (bezierSegment != null)
                    {
                        points = GetPointsFromBezierSegment(startpoint, bezierSegment);
                    }

                    ArcSegment arcSegment = pathSegment as ArcSegment;
                    if (arcSegment != null)
                    {
                        points = GetPointsFromArcSegment(startpoint, arcSegment);
                    }

                    PolyQuadraticBezierSegment polyQuadraticBezierSegment = pathSegment as PolyQuadraticBezierSegment;
                    if (polyQuadraticBezierSegment != null)
                    {
                        points = GetPointsFromPolyQuadraticBezierSegment(startpoint, polyQuadraticBezierSegment);
                    }

                    QuadraticBezierSegment quadraticBezierSegment = pathSegment as QuadraticBezierSegment;
                    if (quadraticBezierSegment != null)
                    {
                        points = GetPointsFromQuadraticBezierSegment(startpoint, quadraticBezierSegment);
                    }

                    AddVertex(vertexSet, points);

                    // The last point of each piece becomes the start of the next one; for every
                    // matched type that is the segment's end point.
                    startpoint = points[points.Count - 1];
                }
                // Appending the figure's start point closes the ring.
                AddVertex(vertexSet, new Collection<Point>() { pathFigure.StartPoint });
                RingShape ringShape = new RingShape(vertexSet);
                // Every figure turns about the same pivot, the X and Y corner of the whole
                // geometry's bounds, so the glyphs rotate as one block. The rotation is taken as
                // radians and converted to degrees here.
                ringShape.Rotate(new PointShape(pathGeometry.Bounds.X, pathGeometry.Bounds.Y), ArcToLineSegmentsHelper.RadianToDegree(rotation));
                AddPolygonShape(polygonShapeSet, new PolygonShape(ringShape));
            }
            return new MultipolygonShape(polygonShapeSet);
        }

        private Collection<Point> GetPointsFromLineSegment(Point startPoint, LineSegment lineSegment)
        {
            return new Collection<Point>() { startPoint, lineSegment.Point };
        }

        private Collection<Point> GetPointsFromPolylineSegment(Point startpoint, PolyLineSegment polyLineSegment)
        {
            Collection<Point> points = new Collection<Point>();
            points.Add(startpoint);

            foreach (Point secondPoint in polyLineSegment.Points)
            {
                points.Add(secondPoint);
            }
            return points;
        }

        private Collection<Point> GetPointsFromBezierSegment(Point startPoint, BezierSegment bezierSegment)
        {

            if (convertTextBezierToLineSegments)
            {
                BezierConverter bezierHelper = new BezierConverter();
                // The list is seeded with startPoint and ends with Point3 below, so it runs from
                // the curve's start to its end with whatever the converter adds between them.
                bezierHelper.bezierPointSet.Add(startPoint);

                bezierHelper.ConvertBezierIntoLineSegments(startPoint.X, startPoint.Y,
                         bezierSegment.Point1.X, bezierSegment.Point1.Y, bezierSegment.Point2.X,
                         bezierSegment.Point2.Y, bezierSegment.Point3.X, bezierSegment.Point3.Y, 0);

                bezierHelper.bezierPointSet.Add(bezierSegment.Point3);
                return bezierHelper.bezierPointSet;

            }
            else
            {
                // Without flattening, the control points and end point become vertices themselves,
                // so the curve is replaced by straight edges through its control points;
                // startPoint is not repeated.
                return new Collection<Point>() { bezierSegment.Point1, bezierSegment.Point2, bezierSegment.Point3 };
            }
        }

        private Collection<Point> GetPointsFromPolyBezierSegment(Point startPoint, PolyBezierSegment polyBezierSegment)
        {
            Collection<Point> points = new Collection<Point>();
            if (convertTextBezierToLineSegments)
            {
                Point point = startPoint;
                // Each run of three points is one cubic curve starting where the previous one
                // ended. With 7 points, i takes 0 and 3, so points past the last full triple are
                // not used.
                for (int i = 0; i <= polyBezierSegment.Points.Count - 3; i += 3)
                {
                    Collection<Point> pointsToAdd = GetPointsFromBezierSegment(point, new BezierSegment(polyBezierSegment.Points[i], polyBezierSegment.Points[i + 1], polyBezierSegment.Points[i + 2], polyBezierSegment.IsStroked));
                    foreach (Point pointToAdd in pointsToAdd)
                    {
                        points.Add(pointToAdd);
                    }
                    point = pointsToAdd[pointsToAdd.Count - 1];
                }
            }
            else
            {
                foreach (Point pointToAdd in polyBezierSegment.Points)
                {
                    points.Add(pointToAdd);
                }
            }
            return points;
        }

        private Collection<Point> GetPointsFromArcSegment(Point startPoint, ArcSegment arcSegment)
        {
            //the arcSegment is treated as a straight line from its start point to its end point.
            return new Collection<Point>() { startPoint, arcSegment.Point };
        }

        private Collection<Point> GetPointsFromQuadraticBezierSegment(Point startPoint, QuadraticBezierSegment quadraticBezierSegment)
        {
            // The control point and end point are kept as straight-edged vertices; quadratic
            // curves are never flattened, whatever the static flag says.
            return new Collection<Point>() { startPoint, quadraticBezierSegment.Point1, quadraticBezierSegment.Point2 };
        }

        private Collection<Point> GetPointsFromPolyQuadraticBezierSegment(Point startPoint, PolyQuadraticBezierSegment polyQuadraticBezierSegment)
        {
            Collection<Point> points = new Collection<Point>();
            points.Add(startPoint);

            foreach (Point pointToAdd in polyQuadraticBezierSegment.Points)
            {
                points.Add(pointToAdd);
            }
            return points;
        }

        /// <summary>
        /// Merges a new polygon into the set so that containment becomes holes. If an existing
        /// polygon lies within the new one, it gives up its outer ring and holes to the new one and
        /// is removed. If the new one lies within an existing one, it becomes holes of that polygon
        /// and is not added. For an O, the outer contour enters first and the inner one then
        /// becomes its hole; in the reverse order, the outer one absorbs the inner one.
        /// </summary>
        private void AddPolygonShape(Collection<PolygonShape> polygonShapeSet, PolygonShape polygonShapeToAdd)
        {
            for (int i = 0; i < polygonShapeSet.Count; i++)
            {
                // The try covers both containment tests; if either throws, the exception is
                // swallowed and this pair is treated as unrelated.
                try
                {
                    if (polygonShapeSet[i].IsWithin(polygonShapeToAdd))
                    {
                        polygonShapeToAdd.InnerRings.Add(polygonShapeSet[i].OuterRing);
                        foreach (RingShape innerRing in polygonShapeSet[i].InnerRings)
                        {
                            polygonShapeToAdd.InnerRings.Add(innerRing);
                        }
                        polygonShapeSet.Remove(polygonShapeSet[i]);
                        // Stepping back keeps the loop on the item that slid into the removed
                        // slot.
                        i--;
                    }
                    else if (polygonShapeToAdd.IsWithin(polygonShapeSet[i]))
                    {
                        polygonShapeSet[i].InnerRings.Add(polygonShapeToAdd.OuterRing);
                        foreach (RingShape innerRing in polygonShapeToAdd.InnerRings)
                        {
                            polygonShapeSet[i].InnerRings.Add(innerRing);
                        }
                        return;
                    }
                }
                catch { }
            }
            // Reached only when the new polygon lies within none of the remaining ones.
            polygonShapeSet.Add(polygonShapeToAdd);
        }

        /// <summary>
        /// Mirrors each Y about position.Y and shifts it by height, since WPF's Y axis grows
        /// downward. With position.Y 10, height 5 and Y 12, the vertex Y is 5 + 12 - 4 = 13.
        /// </summary>
        private void AddVertex(Collection<Vertex> vertexSet, Collection<Point> points)
        {
            foreach (Point point in points)
            {
                vertexSet.Add(new Vertex(point.X, height + point.Y - 2 * (point.Y - position.Y)));
            }
        }
    }
}
