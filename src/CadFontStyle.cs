/*
 * Holds the font settings read from a text style record (typeface, bold and italic flags, charset,
 * pitch-and-family), which are carried with a text until it is turned into polygons.
 */
namespace CadDumper
{
   internal class CadFontStyle
    {
        #region Public Fields
        public string TypeFace;
        public bool Bold;
        public bool Italic;
        public int Charset;
        public int PitchAndFamily;
        #endregion
       
        #region Constructors
        /// <summary>
        /// The parameterless form gives an empty typeface, no bold or italic, and zero charset and
        /// pitch.
        /// </summary>
        public CadFontStyle():this(string.Empty,false,false,0,0)
        { }
        public CadFontStyle(string typeFace, bool bold, bool italic, int charset, int pitchAndFamily)
        {
            TypeFace = typeFace;
            Bold = bold;
            Italic = italic;
            Charset = charset;
            PitchAndFamily = pitchAndFamily;
            
        }
        #endregion
    }
}
