/*
 * Chooses a reader by file extension, compared case-insensitively, and returns features and styles
 * from the DWG/DXF reader; every other extension, including the empty one from the parameterless
 * constructor, ends in an ArgumentException carrying the path as parameter name.
 */
namespace CadDumper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ThinkGeo.MapSuite.Core;
    
    public class CadDumper
    {
        private string cadPathFilename;

        public CadDumper()
            : this(string.Empty)
        {
        }

        public CadDumper(string cadPathFilename)
        {
            this.cadPathFilename = cadPathFilename;
        }

        public Dictionary<Feature, Style> GetCadFeatures()
        {
            switch (Path.GetExtension(cadPathFilename).ToUpperInvariant())
            {
                case ".DWG":
                case ".DXF":
                    DwgDxfCadDumper dwgDxfCadDumper = new DwgDxfCadDumper(cadPathFilename);
                    return dwgDxfCadDumper.GetFeatureStyles();

                case ".DGN":
                case ".DWF":
                    // DGN and DWF are recognised but get their own rejection message.
                    throw new ArgumentException("NotSupport", cadPathFilename);
                default:
                    throw new ArgumentException("CadFileNameIsInvalid", cadPathFilename);
            }
        }
    }
}
