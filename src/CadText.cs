/*
 * Carries the data of one piece of CAD text as plain mutable state: its string, insertion point,
 * height, rotation, color and font style. It also holds an occupied polygon and a parent offset
 * and rotation, which callers fill in through setters after construction.
 */
using ThinkGeo.MapSuite.Core;

namespace CadDumper
{
    internal class CadText
    {
        private string textString;
        private double x;
        private double y;
        private double height;
        private double rotation;
        private GeoColor color;
        /// <summary>
        /// Left null by the constructor; it stays null until OccupiedPolygon is assigned.
        /// </summary>
        private PolygonShape occupiedPolygon;
        private CadFontStyle fontStyle;
        /// <summary>
        /// The three parent values are not constructor arguments, so they read as 0 until their
        /// setters are called.
        /// </summary>
        private double parentX;
        private double parentY;
        private double parentRotation;

        /// <summary>
        /// Every argument is stored as given with no checks, so a null string or style is accepted
        /// here.
        /// </summary>
        public CadText(string textString, double x, double y, double height, double rotation, GeoColor color, CadFontStyle fontStyle)
        {
            this.textString = textString;
            this.x = x;
            this.y = y;
            this.height = height;
            this.rotation = rotation;
            this.color = color;
            this.fontStyle = fontStyle;
        }

        public string TextString
        {
            get { return textString; }
            set { textString = value; }
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public GeoColor Color
        {
            get { return color; }
            set { color = value; }
        }

        public PolygonShape OccupiedPolygon
        {
            get { return occupiedPolygon; }
            set { occupiedPolygon = value; }
        }

        /// <summary>
        /// Read-only: the font style can only be given through the constructor.
        /// </summary>
        public CadFontStyle FontStyle
        {
            get { return fontStyle; }
        }

        public double ParentX
        {
            get { return parentX; }
            set { parentX = value; }
        }

        public double ParentY
        {
            get { return parentY; }
            set { parentY = value; }
        }

        public double ParentRotation
        {
            get { return parentRotation; }
            set { parentRotation = value; }
        }
    }
}
