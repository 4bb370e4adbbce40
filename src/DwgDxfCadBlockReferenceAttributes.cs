/*
 * Carries the placement that a block reference hands down to the entities inside it: insertion
 * point, scale factors, colour, line weight and rotation. The dumper builds a new instance for
 * each nesting level and reads it when turning local coordinates into map vertices and when
 * resolving ByBlock colour and weight.
 */
using ThinkGeo.MapSuite.Core;
using Teigha.TD;
using Teigha.Core;


namespace CadDumper
{
    internal class DwgDxfCadBlockReferenceAttributes
    {
        private OdGePoint3d position;
        private OdGeScale3d scale3D;
        private GeoColor color;
        private LineWeight lineWeight;
        /// <summary>
        /// Degrees, the sum of the parent's rotation and the reference's own rotation after
        /// conversion from radians.
        /// </summary>
        private float rotation;

        public DwgDxfCadBlockReferenceAttributes(OdGePoint3d position, OdGeScale3d scale3D, GeoColor color, LineWeight lineWeight, float rotation)
        {
            this.position = position;
            this.scale3D = scale3D;
            this.color = color;
            this.lineWeight = lineWeight;
            this.rotation = rotation;
        }

        public OdGePoint3d Position
        {
            get { return position; }
            set { position = value; }
        }

        public OdGeScale3d Scale3D
        {
            get { return scale3D; }
            set { scale3D = value; }
        }

        public GeoColor Color
        {
            get { return color; }
            set { color = value; }
        }

        public LineWeight LineWeight
        {
            get { return lineWeight; }
            set { lineWeight = value; }
        }

        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }
    }
}
