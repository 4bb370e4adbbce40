/*
 * Stand-in for ThinkGeo.MapSuite.Core, which cannot be had here: the colours, pens, brushes and
 * styles that CadDumper gives its features, each keeping what it was made with. A colour made
 * from red, green and blue is opaque, so it never equals the empty colour of new GeoColor().
 */
namespace ThinkGeo.MapSuite.Core
{
    public enum PointSymbolType
    {
        Diamond2
    }

    public enum LineDashStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot
    }

    public struct GeoColor
    {
        private byte alphaComponent;

        public GeoColor(int red, int green, int blue)
            : this()
        {
            alphaComponent = 255;
            RedComponent = (byte)red;
            GreenComponent = (byte)green;
            BlueComponent = (byte)blue;
        }

        public byte RedComponent { get; private set; }

        public byte GreenComponent { get; private set; }

        public byte BlueComponent { get; private set; }

        public static bool operator ==(GeoColor left, GeoColor right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GeoColor left, GeoColor right)
        {
            return !left.Equals(right);
        }

        public override bool Equals(object obj)
        {
            return obj is GeoColor && GetHashCode() == obj.GetHashCode();
        }

        public override int GetHashCode()
        {
            return (alphaComponent << 24) | (RedComponent << 16) | (GreenComponent << 8) | BlueComponent;
        }
    }

    public class GeoPen
    {
        public GeoPen(GeoColor color, float width)
        {
            Color = color;
            Width = width;
        }

        public GeoColor Color { get; private set; }

        public float Width { get; private set; }

        public LineDashStyle DashStyle { get; set; }
    }

    public class GeoSolidBrush
    {
        public GeoSolidBrush(GeoColor color)
        {
            Color = color;
        }

        public GeoColor Color { get; private set; }
    }

    public abstract class Style
    {
    }

    public class AreaStyle : Style
    {
        public AreaStyle(GeoPen outlinePen)
        {
            OutlinePen = outlinePen;
        }

        public AreaStyle(GeoSolidBrush fillSolidBrush)
        {
            FillSolidBrush = fillSolidBrush;
        }

        public GeoPen OutlinePen { get; private set; }

        public GeoSolidBrush FillSolidBrush { get; private set; }
    }

    public class LineStyle : Style
    {
        public LineStyle(GeoPen pen)
        {
            Pen = pen;
        }

        public GeoPen Pen { get; private set; }
    }

    public class PointStyle : Style
    {
        public PointStyle(PointSymbolType symbolType, GeoColor color, int size)
        {
            SymbolType = symbolType;
            Color = color;
            Size = size;
        }

        public PointSymbolType SymbolType { get; private set; }

        public GeoColor Color { get; private set; }

        public int Size { get; private set; }
    }

    public static class LineStyles
    {
        public static LineStyle CreateSimpleLineStyle(GeoColor color, float width, LineDashStyle dashStyle, bool roundCap)
        {
            // The stub ignores roundCap, while ThinkGeo gives the pen round start and end caps
            // when it is true.
            return new LineStyle(new GeoPen(color, width) { DashStyle = dashStyle });
        }
    }

    public static class PointStyles
    {
        public static PointStyle CreateSimplePointStyle(PointSymbolType symbolType, GeoColor color, int size)
        {
            return new PointStyle(symbolType, color, size);
        }
    }
}
