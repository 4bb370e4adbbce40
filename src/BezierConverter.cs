/*
 * Flattens a cubic Bézier curve into points by splitting it at its middle, recursively, until a
 * piece is flat within a small tolerance or the depth limit is reached. Only the inner points are
 * added: the caller adds the start before and the end after.
 */
namespace UtilityHelpers
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;

    internal class BezierConverter
    {
        private const int maxLevel = 10;
        private const double flatnessTolerance = 0.0001;

        public Collection<Point> bezierPointSet = new Collection<Point>();

        public void ConvertBezierIntoLineSegments(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, int level)
        {
            // Distances of both control points from the chord, scaled by the chord's length.
            double dx = x4 - x1;
            double dy = y4 - y1;
            double d2 = Math.Abs((x2 - x4) * dy - (y2 - y4) * dx);
            double d3 = Math.Abs((x3 - x4) * dy - (y3 - y4) * dx);
            if (level >= maxLevel || (d2 + d3) * (d2 + d3) <= flatnessTolerance * (dx * dx + dy * dy))
            { return; }

            double x12 = (x1 + x2) / 2, y12 = (y1 + y2) / 2;
            double x23 = (x2 + x3) / 2, y23 = (y2 + y3) / 2;
            double x34 = (x3 + x4) / 2, y34 = (y3 + y4) / 2;
            double x123 = (x12 + x23) / 2, y123 = (y12 + y23) / 2;
            double x234 = (x23 + x34) / 2, y234 = (y23 + y34) / 2;
            double x1234 = (x123 + x234) / 2, y1234 = (y123 + y234) / 2;

            ConvertBezierIntoLineSegments(x1, y1, x12, y12, x123, y123, x1234, y1234, level + 1);
            bezierPointSet.Add(new Point(x1234, y1234));
            ConvertBezierIntoLineSegments(x1234, y1234, x234, y234, x34, y34, x4, y4, level + 1);
        }
    }
}
