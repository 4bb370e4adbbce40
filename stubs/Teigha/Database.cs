/*
 * Stand-in for the Teigha drawing SDK, which cannot be had here: it reads an ASCII DXF file (the
 * LAYER and STYLE tables, the BLOCKS section and the ENTITIES section as the model space) into a
 * database of objects that keep their own group codes. A binary DWG is refused: a DWG reader
 * would outgrow everything that calls it.
 */

/// <summary>
/// In the global namespace, so that a file which imports System.Windows too names it without ambiguity.
/// </summary>
public enum Visibility
{
    kVisible = 0,
    kInvisible = 1
}

namespace Teigha.TD
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Teigha.Core;

    /// <summary>
    /// Only four of the SDK's line-weight values are named here. Any other number in group 370
    /// casts to an unnamed value.
    /// </summary>
    public enum LineWeight
    {
        kLnWtByLwDefault = -3,
        kLnWtByBlock = -2,
        kLnWtByLayer = -1,
        kLnWt025 = 25
    }

    public class ExSystemServices
    {
    }

    public static class TD_Db
    {
        /// <summary>
        /// Does nothing here. The SDK's odInitialize starts its runtime and must run before any
        /// database is read.
        /// </summary>
        public static void odInitialize(ExSystemServices systemServices)
        {
        }

        /// <summary>
        /// Does nothing here, whereas the SDK's odUninitialize shuts its runtime down.
        /// </summary>
        public static void odUninitialize()
        {
        }

        /// <summary>
        /// The stand-in keeps no fields, so there is nothing to evaluate.
        /// </summary>
        public static void oddbEvaluateFields(OdDbDatabase database, int context)
        {
        }
    }

    public class ExHostAppServices
    {
        /// <summary>
        /// The SDK's readFile also opens DWG and binary DXF and loads every section and table,
        /// including the header variables and linetypes. A binary DXF fails here when its first
        /// line is parsed as a group code.
        /// </summary>
        public OdDbDatabase readFile(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length >= 4 && Encoding.ASCII.GetString(bytes, 0, 4) == "AC10")
            { throw new NotSupportedException("This stand-in reads DXF only: " + path); }

            string[] lines = File.ReadAllLines(path);
            List<KeyValuePair<int, string>> pairs = new List<KeyValuePair<int, string>>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            { pairs.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].Trim())); }

            OdDbDatabase database = new OdDbDatabase();
            string section = null;
            OdDbBlockTableRecord block = null;
            OdDbEntity owner = null;
            for (int start = 0; start < pairs.Count; )
            {
                int end = pairs.FindIndex(start + 1, pair => pair.Key == 0);
                end = end < 0 ? pairs.Count : end;
                string type = pairs[start].Value;
                List<KeyValuePair<int, string>> groups = pairs.GetRange(start + 1, end - start - 1);
                start = end;
                if (type == "SECTION" || type == "ENDSEC")
                {
                    section = type == "SECTION" ? groups.FirstOrDefault(pair => pair.Key == 2).Value : null;
                }
                else if (section == "TABLES" && (type == "LAYER" || type == "STYLE"))
                {
                    database.Add(type, OdDbDatabase.Create(type, groups, database, null));
                }
                else if (section == "BLOCKS" && (type == "BLOCK" || type == "ENDBLK"))
                {
                    block = type == "BLOCK" ? (OdDbBlockTableRecord)database.Add(type, OdDbDatabase.Create(type, groups, database, null)) : null;
                }
                else if ((section == "BLOCKS" && block != null) || section == "ENTITIES")
                {
                    OdDbEntity entity = (OdDbEntity)OdDbDatabase.Create(type, groups, database, owner);
                    if ((type == "VERTEX" || type == "ATTRIB") && owner != null)
                    {
                        owner.subEntities.Add(entity);
                    }
                    else if (type != "SEQEND")
                    {
                        (section == "ENTITIES" ? database.modelSpace : block).entities.Add(entity);
                        owner = type == "POLYLINE" || (type == "INSERT" && entity.Number(66, 0) == 1) ? entity : null;
                    }
                    else
                    {
                        owner = null;
                    }
                }
            }
            return database;
        }
    }

    public class OdDbDatabase : IDisposable
    {
        internal OdDbBlockTableRecord modelSpace;
        private Dictionary<string, Dictionary<string, OdDbObject>> tables = new Dictionary<string, Dictionary<string, OdDbObject>>();

        internal OdDbDatabase()
        {
            modelSpace = new OdDbBlockTableRecord(this, new List<KeyValuePair<int, string>>());
        }

        public OdDbObjectId getModelSpaceId()
        {
            return new OdDbObjectId(modelSpace);
        }

        /// <summary>
        /// Frees nothing, unlike the SDK's database, which holds native memory that Dispose
        /// releases.
        /// </summary>
        public void Dispose()
        {
        }

        internal static OdDbObject Create(string type, List<KeyValuePair<int, string>> groups, OdDbDatabase database, OdDbEntity owner)
        {
            switch (type)
            {
                case "LAYER": return new OdDbLayerTableRecord(database, groups);
                case "STYLE": return new OdDbTextStyleTableRecord(database, groups);
                case "BLOCK": return new OdDbBlockTableRecord(database, groups);
                case "LINE": return new OdDbLine(database, groups);
                case "LWPOLYLINE": return new OdDbPolyline(database, groups);
                case "POLYLINE":
                    OdDb2dPolyline polyline = new OdDb2dPolyline(database, groups);
                    return (polyline.Flags() & 8) != 0 ? (OdDbObject)new OdDb3dPolyline(database, groups) : polyline;
                case "VERTEX":
                    return owner is OdDb3dPolyline ? (OdDbObject)new OdDb3dPolylineVertex(database, groups) : new OdDb2dVertex(database, groups);
                case "CIRCLE": return new OdDbCircle("AcDbCircle", database, groups);
                case "ARC": return new OdDbArc(database, groups);
                case "TEXT": return new OdDbText("AcDbText", database, groups);
                case "ATTRIB": return new OdDbAttribute(database, groups);
                case "MTEXT": return new OdDbMText(database, groups);
                case "INSERT": return new OdDbBlockReference(database, groups);
                case "HATCH": return new OdDbHatch(database, groups);
                case "SPLINE": return new OdDbSpline(database, groups);
                default: return new OdDbEntity(type, database, groups);
            }
        }

        internal OdDbObject Add(string type, OdDbObject record)
        {
            if (!tables.ContainsKey(type))
            { tables[type] = new Dictionary<string, OdDbObject>(StringComparer.OrdinalIgnoreCase); }
            tables[type][record.Text(2, string.Empty)] = record;
            return record;
        }

        /// <summary>
        /// A record that the tables lack gets a default one, made from its name alone.
        /// </summary>
        internal OdDbObjectId Find(string type, string name)
        {
            OdDbObject record;
            if (!tables.ContainsKey(type) || !tables[type].TryGetValue(name, out record))
            { record = Add(type, Create(type, new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(2, name) }, this, null)); }
            return new OdDbObjectId(record);
        }
    }

    public class OdDbObjectId
    {
        private OdDbObject target;

        internal OdDbObjectId(OdDbObject target)
        {
            this.target = target;
        }

        public OdDbObject openObject()
        {
            return target;
        }

        /// <summary>
        /// Behaves exactly like openObject here and never throws. In the SDK, safeOpenObject throws
        /// where the object cannot be opened, while openObject gives null.
        /// </summary>
        public OdDbObject safeOpenObject()
        {
            return target;
        }
    }

    public class OdDbObjectIterator
    {
        private List<OdDbEntity> entities;
        private int index;

        internal OdDbObjectIterator(List<OdDbEntity> entities)
        {
            this.entities = entities;
        }

        public bool done()
        {
            return index >= entities.Count;
        }

        public void step()
        {
            index++;
        }

        public OdDbEntity entity()
        {
            return entities[index];
        }

        public OdDbObjectId objectId()
        {
            return new OdDbObjectId(entities[index]);
        }
    }

    /// <summary>
    /// An object of the drawing, which keeps the group codes it was read from.
    /// </summary>
    public class OdDbObject : OdRxObject
    {
        internal OdDbDatabase database;
        internal List<KeyValuePair<int, string>> groups;

        internal OdDbObject(string className, OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base(className)
        {
            this.database = database;
            this.groups = groups;
        }

        public OdResBuf xData()
        {
            List<KeyValuePair<int, string>> extendedData = groups.Where(pair => pair.Key >= 1000).ToList();
            return extendedData.Count > 0 ? new OdResBuf(extendedData, 0) : null;
        }

        internal string Text(int code, string defaultValue)
        {
            int index = groups.FindIndex(pair => pair.Key == code);
            return index < 0 ? defaultValue : groups[index].Value;
        }

        internal double Number(int code, double defaultValue)
        {
            string text = Text(code, null);
            return text == null ? defaultValue : double.Parse(text, CultureInfo.InvariantCulture);
        }

        internal List<double> Numbers(int code)
        {
            return groups.Where(pair => pair.Key == code).Select(pair => double.Parse(pair.Value, CultureInfo.InvariantCulture)).ToList();
        }

        internal int Flags()
        {
            return (int)Number(70, 0);
        }

        internal double Angle(int code)
        {
            return Number(code, 0) * Math.PI / 180;
        }

        /// <summary>
        /// Every point whose x is in the group code given, from the group at "from" on; y and z
        /// are the groups 10 and 20 codes further, where they follow.
        /// </summary>
        internal List<OdGePoint3d> Points(int code, int from)
        {
            List<OdGePoint3d> points = new List<OdGePoint3d>();
            for (int i = from; i < groups.Count; i++)
            {
                if (groups[i].Key == code)
                {
                    OdGePoint3d point = new OdGePoint3d(double.Parse(groups[i].Value, CultureInfo.InvariantCulture), 0, 0);
                    if (i + 1 < groups.Count && groups[i + 1].Key == code + 10)
                    { point.y = double.Parse(groups[++i].Value, CultureInfo.InvariantCulture); }
                    if (i + 1 < groups.Count && groups[i + 1].Key == code + 20)
                    { point.z = double.Parse(groups[++i].Value, CultureInfo.InvariantCulture); }
                    points.Add(point);
                }
            }
            return points;
        }

        internal OdGePoint3d Point(int code)
        {
            return Points(code, 0).FirstOrDefault() ?? new OdGePoint3d(0, 0, 0);
        }
    }

    /// <summary>
    /// A colour index (62) or a true colour (420, as 0xRRGGBB).
    /// </summary>
    public class OdCmColor
    {
        private int colorIndex;
        private int[] rgb;
        private bool isTrueColor;

        internal OdCmColor(OdDbObject owner, int defaultIndex)
        {
            colorIndex = Math.Abs((int)owner.Number(62, defaultIndex));
            string trueColor = owner.Text(420, null);
            isTrueColor = trueColor != null;
            if (isTrueColor)
            {
                int value = int.Parse(trueColor, CultureInfo.InvariantCulture);
                rgb = new[] { (value >> 16) & 255, (value >> 8) & 255, value & 255 };
            }
            else
            {
                rgb = IndexToRgb(colorIndex);
            }
        }

        public int red()
        {
            return rgb[0];
        }

        public int green()
        {
            return rgb[1];
        }

        public int blue()
        {
            return rgb[2];
        }

        public override string ToString()
        {
            if (isTrueColor)
            { return string.Join(",", rgb); }
            return colorIndex == 256 ? "BYLAYER" : colorIndex == 0 ? "BYBLOCK" : colorIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 1 to 7 are the primaries and white, 8, 9 and 250 to 255 greys; 10 to 249 step the hue
        /// by 15° every ten indexes, an odd index halving the saturation and the last digit
        /// darkening it. ByLayer and ByBlock have no colour of their own and read as white.
        /// </summary>
        private static int[] IndexToRgb(int index)
        {
            if (index >= 1 && index <= 6)
            { return new[] { index == 1 || index == 2 || index == 6 ? 255 : 0, index >= 2 && index <= 4 ? 255 : 0, index >= 4 ? 255 : 0 }; }
            if (index == 8 || index == 9 || (index >= 250 && index <= 255))
            {
                int grey = index == 8 ? 128 : index == 9 ? 192 : 51 + (index - 250) * 204 / 5;
                return new[] { grey, grey, grey };
            }
            if (index < 10 || index > 249)
            { return new[] { 255, 255, 255 }; }

            double hue = (index / 10 - 1) * 15 / 60.0;
            double value = new[] { 1, 0.65, 0.5, 0.3, 0.15 }[index % 10 / 2] * 255;
            double saturation = index % 2 == 1 ? 0.5 : 1;
            Func<double, int> channel = n =>
            {
                double k = (n + hue) % 6;
                return (int)Math.Round(value - value * saturation * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1)));
            };
            return new[] { channel(5), channel(3), channel(1) };
        }
    }

    public class OdDbLayerTableRecord : OdDbObject
    {
        internal OdDbLayerTableRecord(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbLayerTableRecord", database, groups)
        {
        }

        public OdCmColor color()
        {
            return new OdCmColor(this, 7);
        }

        public LineWeight lineWeight()
        {
            return (LineWeight)(int)Number(370, (int)LineWeight.kLnWtByLwDefault);
        }

        public bool isOff()
        {
            return Number(62, 7) < 0;
        }

        public string linetype()
        {
            return Text(6, "Continuous");
        }
    }

    public class OdDbTextStyleTableRecord : OdDbObject
    {
        internal OdDbTextStyleTableRecord(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbTextStyleTableRecord", database, groups)
        {
        }

        /// <summary>
        /// The 1071 font flags hold the pitch and family in the lowest byte, the charset in the
        /// next, italic in bit 24 and bold in bit 25.
        /// </summary>
        public void font(ref string typeFace, out bool bold, out bool italic, out int charset, out int pitchAndFamily)
        {
            typeFace = Text(1000, Path.GetFileNameWithoutExtension(Text(3, "txt")));
            int flags = (int)Number(1071, 0);
            pitchAndFamily = flags & 255;
            charset = (flags >> 8) & 255;
            italic = (flags & 0x1000000) != 0;
            bold = (flags & 0x2000000) != 0;
        }
    }

    public class OdDbBlockTableRecord : OdDbObject
    {
        internal List<OdDbEntity> entities = new List<OdDbEntity>();

        internal OdDbBlockTableRecord(OdDbDatabase database, List<KeyValuePair<int, string>> groups)
            : base("AcDbBlockTableRecord", database, groups)
        {
        }

        public OdGePoint3d origin()
        {
            return Point(10);
        }

        public OdDbObjectIterator newIterator()
        {
            return new OdDbObjectIterator(entities);
        }
    }
}
