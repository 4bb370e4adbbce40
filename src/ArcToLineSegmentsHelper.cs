/*
 * Approximates a circular arc between two vertices by a polyline of evenly spaced points. The
 * bulge entry point derives the center from chord and bulge, measures the first endpoint's angle
 * around it and sweeps the bulge's angle from there. The angle entry point takes a known center,
 * uses the given angles only to choose the short or long way round, and recomputes them from the
 * points. Both feed the generator, which fixes the signed sweep, derives the radius and samples
 * the circle.
 */
namespace CadDumper
{
    using System;
    using System.Collections.ObjectModel;
    using ThinkGeo.MapSuite.Core;

    internal class ArcToLineSegmentsHelper
    {
        /// <summary>
        /// Pieces per arc; the generator emits one more vertex than this, so 21 points.
        /// </summary>
        private static int arcIntoLineSegmentCount = 20;

        /// <summary>
        /// Sweeps the bulge's angle, so its sign sets the direction and a bulge over 1 in magnitude
        /// takes the long way; e.g. p1 (0,0), p2 (2,0), bulge 1 gives center (1,0), start angle π,
        /// sweep π, tracing the lower half circle.
        /// </summary>
        public static Collection<Vertex> ArcToLineSegments(Vertex p1, Vertex p2, double bulge)
        {
            Vertex center = GetCenter(p1, p2, bulge);
            double startAngle = GetAngleInRadians(p1, center);
            double endAngle = startAngle + ConvertToAngleInRadians(bulge);
            return ArcToLineSegments(p1, p2, startAngle, endAngle, center, Math.Abs(bulge) <= 1);
        }

        public static Collection<Vertex> ArcToLineSegments(Vertex start, Vertex end, double startAngle, double endAngle, Vertex center)
        {                    
            // No points when all three lie on one vertical or horizontal line with the center
            // beyond both endpoints.
            if ((start.X == end.X && start.X == center.X)
                && ((center.Y < start.Y && center.Y < end.Y) || center.Y > start.Y && center.Y > end.Y)
                || (start.Y == end.Y && start.Y == center.Y)
                && ((center.X < start.X && center.X < end.X) || center.X > start.X && center.X > end.X))
            {
                return new Collection<Vertex>();
            }

            // Angles are remeasured from the points, each in [0, 2π).
            double startAngleInRadians = GetAngleInRadians(start, center);
            double endAngleInRadians = GetAngleInRadians(end, center);

            // E.g. start 0, end 3π/2 differ by more than π, so smallChord is false.
            if (endAngle - startAngle > Math.PI || endAngle - startAngle < 0 && endAngle - startAngle > -Math.PI)
            {
                return ArcToLineSegments(start, end, startAngleInRadians, endAngleInRadians, center, false);
            }

            return ArcToLineSegments(start, end, startAngleInRadians, endAngleInRadians, center, true);
        }

        /// <summary>
        /// With smallChord true a sweep beyond ±π becomes its complement the other way (3π/2
        /// becomes -π/2); with false a sweep under π in magnitude becomes the positive complement
        /// (-π/2 becomes 3π/2). Positive sweeps run counterclockwise from startAngle.
        /// </summary>
        public static Collection<Vertex> ArcToLineSegments(Vertex start, Vertex end, double startAngle, double endAngle, Vertex center, bool smallChord)
        {
            // bulge <0  arcAngle >0 bigChord bigArc
            // arcAngle < 0 && arcAngle > -180  smallChord smallArc
            // bulge <0 arcAngle <0 && arcAngle < -180 smallChord bigArc
            double arcAngle = endAngle - startAngle;
            if (smallChord)
            {
                if (Math.Abs(arcAngle) > Math.PI)
                {
                    arcAngle = arcAngle > 0 ? -(2 * Math.PI - Math.Abs(arcAngle)) : 2 * Math.PI - Math.Abs(arcAngle);
                }
            }
            else
            {
                if (Math.Abs(arcAngle) < Math.PI)
                {
                    arcAngle = (2 * Math.PI) - Math.Abs(arcAngle);
                }
            }

            // Radius comes from chord and final sweep, e.g. chord 2 and sweep π/2 give 2 /
            // (2·sin(π/4)) ≈ 1.414.
            double radius = CalculateRadius(CalculateDistanceBetweenTwoPoints(start, end), arcAngle);
            Collection<Vertex> vertices = new Collection<Vertex>();
            double perAnglePiece = arcAngle / arcIntoLineSegmentCount;
            // Inclusive bound puts the last point at startAngle plus the whole sweep.
            for (int i = 0; i <= arcIntoLineSegmentCount; i++)
            {
                double x = center.X + radius * Math.Cos((perAnglePiece * i + startAngle));
                double y = center.Y + radius * Math.Sin((perAnglePiece * i + startAngle));
                vertices.Add(new Vertex(x, y));
            }

            return vertices;
        }
        
        /// <summary>
        /// Radians to degrees, e.g. π gives 180.
        /// </summary>
        public static float RadianToDegree(double angleInRadians)
        {
            return Convert.ToSingle(angleInRadians / Math.PI * 180);
        }

        private static double CalculateDistanceBetweenTwoPoints(Vertex p1, Vertex p2)
        {
            return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
        }

        /// <summary>
        /// Bulge 1 gives 4·atan(1) = π, a half circle; a negative bulge gives a negative angle.
        /// </summary>
        private static double ConvertToAngleInRadians(double bulge)
        {
            return 4 * Math.Atan(bulge);
        }

        private static double CalculateRadius(double chord, double angle)
        {
            return Math.Abs((chord / (2 * Math.Sin(angle / 2))));
        }

        private static Vertex GetCenter(Vertex p1, Vertex p2, double bulge)
        {
            double chord = CalculateDistanceBetweenTwoPoints(p1, p2);
            double angle = ConvertToAngleInRadians(bulge);
            double radius = CalculateRadius(chord, angle);
            // Distance from the chord midpoint to the center; zero for a half circle.
            double m = Math.Sqrt(((radius * radius) - ((chord / 2) * (chord / 2))));
            double middleX = (p1.X + p2.X) / 2;
            double middleY = (p1.Y + p2.Y) / 2;
            double centerY, centerX;
            Vertex centerVertex;
            int factor = 1;

            // Chooses the chord side for the center from the direction of p2 relative to p1 and
            // the bulge sign; for horizontal or vertical chords the first matching branch wins.
            if (p1.X <= p2.X && p1.Y >= p2.Y)
            {
                factor = bulge < 0 ? 1 : -1;
            }
            else if (p1.X >= p2.X && p1.Y > p2.Y)
            {
                factor = bulge < 0 ? 1 : -1;
            }
            else if (p1.X >= p2.X && p1.Y <= p2.Y)
            {
                factor = bulge < 0 ? -1 : 1;
            }
            else if (p1.X <= p2.X && p1.Y <= p2.Y)
            {
                factor = bulge < 0 ? -1 : 1;
            }

            // Past a half circle the center lies on the arc's side of the chord.
            if (Math.Abs(bulge) > 1)
            {
                factor = -factor;
            }

            if (p1.X == p2.X)
            {
                centerVertex = new Vertex(p1.X - factor * m, (p1.Y + p2.Y) / 2);
            }
            else if (p1.Y == p2.Y)
            {
                centerVertex = new Vertex((p1.X + p2.X) / 2, p1.Y - factor * m);
            }
            else
            {
                // Steps m along direction (1, perpendicularSlope); offsetX holds that step's
                // signed X component.
                double slope = (p1.Y - p2.Y) / (p1.X - p2.X);
                double perpendicularSlope = -1 / slope;
                double offsetX = Math.Sqrt((m * m) / ((perpendicularSlope * perpendicularSlope) + 1));
                offsetX *= factor;
                centerY = middleY - perpendicularSlope * offsetX;
                centerX = middleX - offsetX;
                centerVertex = new Vertex(centerX, centerY);
            }

            return centerVertex;
        }        

        /// <summary>
        /// Polar angle in [0, 2π); points within 1e-9 of the center's axes snap to multiples of
        /// π/2.
        /// </summary>
        private static double GetAngleInRadians(Vertex p1, Vertex center)
        {
            double angle = 0;
            if (Math.Abs(p1.X - center.X) < 0.000000001)
            {
                if (p1.Y > center.Y)
                {
                    angle = Math.PI / 2;
                }
                else
                {
                    angle = (3 * Math.PI) / 2;
                }
            }
            else if (Math.Abs(p1.Y - center.Y) < 0.000000001)
            {
                if (p1.X > center.X)
                {
                    angle = 0;
                }
                else
                {
                    angle = Math.PI;
                }
            }
            else
            {
                // Atan covers only (-π/2, π/2), so quadrants are restored below, e.g. offset (-1,
                // -1) gives π/4 + π = 5π/4.
                angle = Math.Atan((p1.Y - center.Y) / (p1.X - center.X));
                // First quadrant
                if (p1.X > center.X && p1.Y > center.Y)
                {
                    //pass
                }
                // Second and third quadrants
                else if (p1.X < center.X)
                {
                    angle += Math.PI;
                }
                else if (p1.X > center.X && p1.Y < center.Y)
                {
                    angle += (Math.PI * 2);
                }
            }

            return angle;
        }
    }
}
