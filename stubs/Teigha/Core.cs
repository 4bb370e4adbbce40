/*
 * Stand-in for the Teigha drawing SDK, which cannot be had here: the points, arrays, runtime
 * classes and extended-data chains that CadDumper reads from a drawing, with only the members its
 * callers use. The database and its objects are in Database.cs and Entities.cs.
 */
namespace Teigha.Core
{
    using System.Collections.Generic;
    using System.Globalization;

    public class OdGePoint3d
    {
        public double x;
        public double y;
        public double z;

        public OdGePoint3d()
        {
        }

        public OdGePoint3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class OdGePoint2d
    {
        public double x;
        public double y;
    }

    public class OdGeScale3d
    {
        public double sx;
        public double sy;
        public double sz;

        public OdGeScale3d(double sx, double sy, double sz)
        {
            this.sx = sx;
            this.sy = sy;
            this.sz = sz;
        }
    }

    public class OdGePoint3dArray : List<OdGePoint3d>
    {
    }

    public class OdGeDoubleArray : List<double>
    {
    }

    public class OdRxObjectPtrArray : List<OdRxObject>
    {
    }

    public class OdRxClass
    {
        private string className;

        public OdRxClass(string className)
        {
            this.className = className;
        }

        public string name()
        {
            return className;
        }
    }

    public class OdRxObject
    {
        private OdRxClass rxClass;

        protected OdRxObject(string className)
        {
            // Each object gets its own OdRxClass here. The SDK's isA gives the one descriptor
            // shared by all objects of a class, so comparing descriptors by reference does not
            // work in this stub.
            rxClass = new OdRxClass(className);
        }

        public OdRxClass isA()
        {
            return rxClass;
        }
    }

    /// <summary>
    /// One group of extended data; a point takes the two groups that follow its x.
    /// </summary>
    public class OdResBuf
    {
        private int code;
        private string value;
        private OdGePoint3d point;
        private OdResBuf nextBuf;

        internal OdResBuf(IList<KeyValuePair<int, string>> groups, int index)
        {
            code = groups[index].Key;
            value = groups[index].Value;
            if (OdDxfCode._getType(code) == OdDxfCode.Type.Point && index + 2 < groups.Count)
            {
                point = new OdGePoint3d(getDouble(), double.Parse(groups[index + 1].Value, CultureInfo.InvariantCulture),
                    double.Parse(groups[index + 2].Value, CultureInfo.InvariantCulture));
                index += 2;
            }
            if (index + 1 < groups.Count)
            { nextBuf = new OdResBuf(groups, index + 1); }
        }

        public int restype()
        {
            return code;
        }

        public OdResBuf next()
        {
            return nextBuf;
        }

        public string getString()
        {
            return value;
        }

        public bool getBool()
        {
            return getInt32() != 0;
        }

        public sbyte getInt8()
        {
            return (sbyte)getInt32();
        }

        public short getInt16()
        {
            return (short)getInt32();
        }

        public int getInt32()
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        public double getDouble()
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        public OdGePoint3d getPoint3d()
        {
            return point;
        }

        public string getHandle()
        {
            return value;
        }
    }

    public static class OdDxfCode
    {
        public enum Type
        {
            Unknown,
            Name,
            String,
            LayerName,
            Bool,
            Integer8,
            Integer16,
            Integer32,
            Double,
            Point,
            BinaryChunk,
            Handle,
            ObjectId,
            SoftPointerId,
            HardPointerId,
            SoftOwnershipId,
            HardOwnershipId
        }

        /// <summary>
        /// The DXF group-code ranges: each row is the first code of a range and its value type;
        /// the range ends where the next row begins.
        /// </summary>
        private static readonly KeyValuePair<int, Type>[] ranges =
        {
            Range(0, Type.String), Range(2, Type.Name), Range(3, Type.String), Range(5, Type.Handle), Range(6, Type.String),
            Range(8, Type.LayerName), Range(9, Type.String), Range(10, Type.Point), Range(40, Type.Double),
            Range(60, Type.Integer16), Range(80, Type.Unknown), Range(90, Type.Integer32), Range(100, Type.String),
            Range(105, Type.Handle), Range(106, Type.Unknown), Range(110, Type.Point), Range(140, Type.Double),
            Range(150, Type.Unknown), Range(170, Type.Integer16), Range(180, Type.Unknown), Range(210, Type.Point),
            Range(240, Type.Unknown), Range(270, Type.Integer16), Range(280, Type.Integer8), Range(290, Type.Bool),
            Range(300, Type.String), Range(310, Type.BinaryChunk), Range(320, Type.Handle), Range(330, Type.SoftPointerId),
            Range(340, Type.HardPointerId), Range(350, Type.SoftOwnershipId), Range(360, Type.HardOwnershipId),
            Range(370, Type.Integer16), Range(390, Type.Handle), Range(400, Type.Integer16), Range(410, Type.String),
            Range(420, Type.Integer32), Range(430, Type.String), Range(440, Type.Integer32), Range(450, Type.Unknown),
            Range(999, Type.Unknown), Range(1000, Type.String), Range(1001, Type.Name), Range(1002, Type.String),
            Range(1003, Type.LayerName), Range(1004, Type.BinaryChunk), Range(1005, Type.Handle), Range(1010, Type.Point),
            Range(1040, Type.Double), Range(1060, Type.Integer16), Range(1071, Type.Integer32), Range(1072, Type.Unknown)
        };

        public static Type _getType(int code)
        {
            Type type = Type.Unknown;
            foreach (KeyValuePair<int, Type> range in ranges)
            {
                if (code >= range.Key)
                { type = range.Value; }
            }
            return type;
        }

        private static KeyValuePair<int, Type> Range(int firstCode, Type type)
        {
            return new KeyValuePair<int, Type>(firstCode, type);
        }
    }
}
