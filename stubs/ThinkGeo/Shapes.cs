/*
 * Stand-in for ThinkGeo.MapSuite.Core, which cannot be had here: the vertices, shapes and
 * features that CadDumper makes, with only the members its callers use. Rotation turns every
 * vertex counterclockwise about a pivot, in degrees; IsWithin is handed on to NetTopologySuite.
 */
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using NetTopologySuite.Geometries;

    public struct Vertex
    {
        public Vertex(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }

    public abstract class BaseShape
    {
        protected static void RotateVertices(Collection<Vertex> vertices, PointShape pivot, float degreeAngle)
        {
            double angle = degreeAngle * Math.PI / 180;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            for (int i = 0; i < vertices.Count; i++)
            {
                double x = vertices[i].X - pivot.X;
                double y = vertices[i].Y - pivot.Y;
                vertices[i] = new Vertex(pivot.X + x * cos - y * sin, pivot.Y + x * sin + y * cos);
            }
        }
    }

    public class PointShape : BaseShape
    {
        public PointShape(Vertex vertex)
            : this(vertex.X, vertex.Y)
        {
        }

        public PointShape(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public void Rotate(PointShape pivot, float degreeAngle)
        {
            Collection<Vertex> vertices = new Collection<Vertex>() { new Vertex(X, Y) };
            RotateVertices(vertices, pivot, degreeAngle);
            X = vertices[0].X;
            Y = vertices[0].Y;
        }
    }

    public class LineShape : BaseShape
    {
        public LineShape()
            : this(new Vertex[0])
        {
        }

        public LineShape(IEnumerable<Vertex> vertices)
        {
            Vertices = new Collection<Vertex>(vertices.ToList());
        }

        public Collection<Vertex> Vertices { get; private set; }

        public void Rotate(PointShape pivot, float degreeAngle)
        {
            RotateVertices(Vertices, pivot, degreeAngle);
        }
    }

    public class RingShape : LineShape
    {
        public RingShape(IEnumerable<Vertex> vertices)
            : base(vertices)
        {
        }
    }

    public class PolygonShape : BaseShape
    {
        public PolygonShape(RingShape outerRing)
        {
            OuterRing = outerRing;
            InnerRings = new Collection<RingShape>();
        }

        public RingShape OuterRing { get; private set; }

        public Collection<RingShape> InnerRings { get; private set; }

        public bool IsWithin(PolygonShape targetShape)
        {
            return ToGeometry().Within(targetShape.ToGeometry());
        }

        internal void Rotate(PointShape pivot, float degreeAngle)
        {
            OuterRing.Rotate(pivot, degreeAngle);
            foreach (RingShape innerRing in InnerRings)
            {
                innerRing.Rotate(pivot, degreeAngle);
            }
        }

        private Polygon ToGeometry()
        {
            GeometryFactory factory = new GeometryFactory();
            Func<RingShape, LinearRing> toRing = ring => factory.CreateLinearRing(ring.Vertices.Select(v => new Coordinate(v.X, v.Y)).ToArray());
            return factory.CreatePolygon(toRing(OuterRing), InnerRings.Select(toRing).ToArray());
        }
    }

    public class MultipolygonShape : BaseShape
    {
        public MultipolygonShape(IEnumerable<PolygonShape> polygons)
        {
            Polygons = new Collection<PolygonShape>(polygons.ToList());
        }

        public Collection<PolygonShape> Polygons { get; private set; }

        public void Rotate(PointShape pivot, float degreeAngle)
        {
            foreach (PolygonShape polygon in Polygons)
            {
                polygon.Rotate(pivot, degreeAngle);
            }
        }
    }

    public class EllipseShape : BaseShape
    {
        public EllipseShape(PointShape center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public PointShape Center { get; private set; }

        public double Radius { get; private set; }
    }

    public class Feature
    {
        public Feature(BaseShape shape)
        {
            Shape = shape;
        }

        public BaseShape Shape { get; private set; }
    }
}
