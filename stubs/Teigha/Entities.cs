/*
 * Stand-in for the Teigha drawing SDK, which cannot be had here: the entities that CadDumper reads,
 * each answering from the DXF group codes it was read with. Angles are stored in degrees and
 * given back in radians.
 */
namespace Teigha.TD
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Teigha.Core;

    public class OdDbEntity : OdDbObject
    {
        internal List<OdDbEntity> subEntities = new List<OdDbEntity>();

        internal OdDbEntity(string className, OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base(className, database, groups)
        {
        }

        public static OdDbEntity cast(OdRxObject rxObject)
        {
            return rxObject as OdDbEntity;
        }

        public OdCmColor color()
        {
            return new OdCmColor(this, 256);
        }

        public OdDbObjectId layerId()
        {
            return database.Find("LAYER", Text(8, "0"));
        }

        public LineWeight lineWeight()
        {
            return (LineWeight)(int)Number(370, (int)LineWeight.kLnWtByLayer);
        }

        public Visibility visibility()
        {
            return (Visibility)(int)Number(60, 0);
        }

        public string linetype()
        {
            return Text(6, "ByLayer");
        }
    }

    public class OdDbLine : OdDbEntity
    {
        internal OdDbLine(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbLine", database, groups)
        {
        }

        public OdGePoint3d startPoint()
        {
            return Point(10);
        }

        public OdGePoint3d endPoint()
        {
            return Point(11);
        }
    }

    public class OdDbPolyline : OdDbEntity
    {
        private List<OdGePoint3d> vertices;
        private List<double> bulges = new List<double>();

        /// <summary>
        /// Reads the vertices (10/20) once, each with the bulge (42) that follows it, 0 where it has none.
        /// </summary>
        internal OdDbPolyline(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbPolyline", database, groups)
        {
            vertices = Points(10, 0);
            foreach (KeyValuePair<int, string> pair in groups)
            {
                if (pair.Key == 10)
                { bulges.Add(0); }
                else if (pair.Key == 42 && bulges.Count > 0)
                { bulges[bulges.Count - 1] = double.Parse(pair.Value, CultureInfo.InvariantCulture); }
            }
        }

        /// <summary>
        /// This enum lacks the SDK's kCoincident and kEmpty values. A segment whose ends coincide
        /// still reads as kLine or kArc here.
        /// </summary>
        public enum SegType
        {
            kLine,
            kArc,
            kPoint
        }

        public uint numVerts()
        {
            return (uint)vertices.Count;
        }

        public void getPointAt(uint index, OdGePoint3d point)
        {
            OdGePoint3d vertex = vertices[(int)index];
            point.x = vertex.x;
            point.y = vertex.y;
        }

        public SegType segType(uint index)
        {
            if (numVerts() == 1)
            { return SegType.kPoint; }
            return getBulgeAt(index) != 0 ? SegType.kArc : SegType.kLine;
        }

        public double getBulgeAt(uint index)
        {
            return bulges[(int)index];
        }

        public bool isClosed()
        {
            return (Flags() & 1) != 0;
        }
    }

    public class OdDb2dPolyline : OdDbEntity
    {
        internal OdDb2dPolyline(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDb2dPolyline", database, groups)
        {
        }

        public OdDbObjectIterator vertexIterator()
        {
            return new OdDbObjectIterator(subEntities);
        }

        public bool isClosed()
        {
            return (Flags() & 1) != 0;
        }
    }

    public class OdDb3dPolyline : OdDbEntity
    {
        internal OdDb3dPolyline(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDb3dPolyline", database, groups)
        {
        }

        public OdDbObjectIterator vertexIterator()
        {
            return new OdDbObjectIterator(subEntities);
        }

        public bool isClosed()
        {
            return (Flags() & 1) != 0;
        }
    }

    public class OdDb2dVertex : OdDbEntity
    {
        internal OdDb2dVertex(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDb2dVertex", database, groups)
        {
        }

        public OdGePoint3d position()
        {
            return Point(10);
        }
    }

    public class OdDb3dPolylineVertex : OdDbEntity
    {
        internal OdDb3dPolylineVertex(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDb3dPolylineVertex", database, groups)
        {
        }

        public OdGePoint3d position()
        {
            return Point(10);
        }
    }

    public class OdDbCircle : OdDbEntity
    {
        internal OdDbCircle(string className, OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base(className, database, groups)
        {
        }

        public OdGePoint3d center()
        {
            return Point(10);
        }

        public double radius()
        {
            return Number(40, 0);
        }
    }

    public class OdDbArc : OdDbCircle
    {
        internal OdDbArc(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbArc", database, groups)
        {
        }

        public double startAngle()
        {
            return Angle(50);
        }

        public double endAngle()
        {
            return Angle(51);
        }

        public void getStartPoint(OdGePoint3d point)
        {
            PointAt(startAngle(), point);
        }

        public void getEndPoint(OdGePoint3d point)
        {
            PointAt(endAngle(), point);
        }

        private void PointAt(double angle, OdGePoint3d point)
        {
            point.x = center().x + radius() * Math.Cos(angle);
            point.y = center().y + radius() * Math.Sin(angle);
            point.z = center().z;
        }
    }

    public class OdDbText : OdDbEntity
    {
        internal OdDbText(string className, OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base(className, database, groups)
        {
        }

        public string textString()
        {
            return Text(1, string.Empty);
        }

        public OdGePoint3d position()
        {
            return Point(10);
        }

        public double height()
        {
            return Number(40, 0);
        }

        /// <summary>
        /// Only group 50 is read. An MText whose direction is given only as an x-axis vector (group
        /// 11) reads as unrotated here, whereas the SDK derives its rotation from that vector.
        /// </summary>
        public double rotation()
        {
            return Angle(50);
        }

        public OdDbObjectId textStyle()
        {
            return database.Find("STYLE", Text(7, "STANDARD"));
        }
    }

    public class OdDbAttribute : OdDbText
    {
        internal OdDbAttribute(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbAttribute", database, groups)
        {
        }
    }

    public class OdDbMText : OdDbText
    {
        internal OdDbMText(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbMText", database, groups)
        {
        }

        /// <summary>
        /// One text a line (the text in 3, then 1, split at \P), each line 5/3 of the height
        /// below the last, with this text's height, rotation, style, layer and colour.
        /// </summary>
        public void explodeGeometry(OdRxObjectPtrArray entitySet)
        {
            // Only \P breaks a line here. The SDK's explode also wraps text at the reference
            // width, applies the line-spacing factor and other inline format codes, so its pieces
            // can differ in number and position.
            string[] lines = string.Concat(groups.Where(pair => pair.Key == 3).Select(pair => pair.Value).Concat(new[] { textString() }))
                .Split(new[] { "\\P" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                double offset = i * height() * 5 / 3;
                List<KeyValuePair<int, string>> lineGroups = groups.Where(pair => pair.Key != 1 && pair.Key != 3 && pair.Key != 10 && pair.Key != 20).ToList();
                lineGroups.Add(new KeyValuePair<int, string>(1, lines[i]));
                lineGroups.Add(new KeyValuePair<int, string>(10, (position().x + offset * Math.Sin(rotation())).ToString("R", CultureInfo.InvariantCulture)));
                lineGroups.Add(new KeyValuePair<int, string>(20, (position().y - offset * Math.Cos(rotation())).ToString("R", CultureInfo.InvariantCulture)));
                entitySet.Add(new OdDbText("AcDbText", database, lineGroups));
            }
        }
    }

    public class OdDbBlockReference : OdDbEntity
    {
        internal OdDbBlockReference(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbBlockReference", database, groups)
        {
        }

        public OdGePoint3d position()
        {
            return Point(10);
        }

        public OdDbObjectId blockTableRecord()
        {
            return database.Find("BLOCK", Text(2, string.Empty));
        }

        public OdGeScale3d scaleFactors()
        {
            return new OdGeScale3d(Number(41, 1), Number(42, 1), Number(43, 1));
        }

        public double rotation()
        {
            return Angle(50);
        }

        public OdDbObjectIterator attributeIterator()
        {
            return new OdDbObjectIterator(subEntities);
        }
    }

    public class OdDbHatch : OdDbEntity
    {
        internal OdDbHatch(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbHatch", database, groups)
        {
        }

        public int numSeedPoints()
        {
            return (int)Number(98, 0);
        }

        /// <summary>
        /// The seed points are the 10/20 pairs after the 98 group.
        /// </summary>
        public OdGePoint2d getSeedPointAt(int index)
        {
            OdGePoint3d point = Points(10, groups.FindIndex(pair => pair.Key == 98))[index];
            return new OdGePoint2d { x = point.x, y = point.y };
        }
    }

    public class OdDbSpline : OdDbEntity
    {
        internal OdDbSpline(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbSpline", database, groups)
        {
        }

        public void getNurbsData(out int order, out bool rational, out bool closed, out bool periodic, OdGePoint3dArray controlPoints,
            OdGeDoubleArray knots, OdGeDoubleArray weights, out double fitTolerance, out double controlPointTolerance)
        {
            order = (int)Number(71, 3) + 1;
            closed = (Flags() & 1) != 0;
            periodic = (Flags() & 2) != 0;
            rational = (Flags() & 4) != 0;
            controlPoints.AddRange(Points(10, 0));
            knots.AddRange(Numbers(40));
            weights.AddRange(Numbers(41));
            fitTolerance = Number(44, 0);
            controlPointTolerance = Number(43, 0);
        }
    }
}
