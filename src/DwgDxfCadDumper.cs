/*
 * Reads a DWG or DXF drawing through the Teigha library and turns the visible entities of its
 * model space into map features, each paired with a style. GetFeatureStyles runs Dump, which
 * initialises the library, opens the file and walks model space, dispatching each entity by its
 * class name. Block references recurse into their block definitions, carrying a placement that
 * accumulates offset, scale, rotation, colour and weight. Lines, arcs, polylines and splines
 * become line features, circles become outlined ellipses and hatches become a marker. Texts are
 * first collected in a list and only become filled polygons after the walk. Neither the text list
 * nor the feature dictionary is cleared, so state accumulates across calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using ThinkGeo.MapSuite.Core;
using Teigha.Core;
using Teigha.TD;

namespace CadDumper
{
    internal partial class DwgDxfCadDumper
    {
        #region Private Variables

        /// <summary>
        /// Path handed to the host's readFile in Dump.
        /// </summary>
        private string dwgDxfCadPathFilename;
        /// <summary>
        /// Texts gathered during the entity walk; ConvertTextToGeometry turns them into polygon
        /// features only after the walk has finished.
        /// </summary>
        private Collection<CadText> texts;
        /// <summary>
        /// Every feature produced so far, with its style. Each dump method adds to it, and Dump
        /// replaces it with a new dictionary that also holds the text polygons.
        /// </summary>
        private Dictionary<Feature, Style> featureStyles;

        /// <summary>
        /// Chains to the public constructor with an empty path; because it is private, code outside
        /// the class cannot call it.
        /// </summary>
        private DwgDxfCadDumper()
            : this(string.Empty)
        { }

        #endregion

        /// <summary>
        /// Symbol size of the diamond marker that stands in for a hatch.
        /// </summary>
        private int defaultPointSize = 5;

        #region Constructors

        /// <summary>
        /// DwgDxfCadDumper constructor
        /// </summary>
        public DwgDxfCadDumper(string dwgCadPathFilename)
        {
            dwgDxfCadPathFilename = dwgCadPathFilename;
            featureStyles = new Dictionary<Feature, Style>();
            texts = new Collection<CadText>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get features and styles
        /// </summary>
        public Dictionary<Feature, Style> GetFeatureStyles()
        {
            // Dump fills featureStyles as a side effect and clears nothing first, so a second call
            // adds the drawing's entities again on top of what the first call left.
            Dump();
            return featureStyles;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This method will dump dwg localed at "dwgFilename"
        /// </summary>
        private void Dump()
        {
            // The library must be initialised before any database is read. The finally block
            // uninitialises it, so each Dump call runs one full init, read and uninit cycle.
            TD_Db.odInitialize(new ExSystemServices());

            ExHostAppServices host = new ExHostAppServices();
            try
            {
                // The database is disposed at the end of this using block, before the finally
                // block uninitialises the library.
                using (OdDbDatabase database = host.readFile(dwgDxfCadPathFilename))
                {
                    if (database != null)
                    {
                        // Fields are evaluated before the walk, so every entity read afterwards
                        // sees the database in its evaluated state.
                        TD_Db.oddbEvaluateFields(database, 1);
                        dumpBlocks(database);
                        // Text polygons can only be built once dumpBlocks has filled texts. They
                        // are appended after the geometry features, and the pair sequence is made
                        // into a dictionary again; ToDictionary throws if a key repeats.
                        IEnumerable<KeyValuePair<Feature, Style>> allFeatures = featureStyles.Concat(ConvertTextToGeometry());
                        featureStyles = allFeatures.ToDictionary(x => x.Key, x => x.Value);
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                // Collecting and waiting for finalizers here, before odUninitialize, lets wrapper
                // objects finalise while the library is still initialised.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                TD_Db.odUninitialize();
            }
        }

        /// <summary>
        /// Opens the object by id and dispatches on its upper-cased runtime class name. Objects
        /// that are not entities, that sit on a layer that is off, or that are invisible are
        /// skipped. Classes not listed in the switch fall through and produce nothing. Block
        /// references call back into this method for their contents, so the walk recurses through
        /// nested blocks.
        /// </summary>
        private void dumpEntity(OdDbObjectId id, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            OdDbEntity dbObject = OdDbEntity.cast(id.openObject());
            // The null test must come first, because the layer and visibility checks dereference
            // the entity.
            if (dbObject == null || CheckAssociatedLayerOffOrNot(dbObject) || dbObject.visibility() == Visibility.kInvisible)
            { return; }

            // Upper-casing makes the match independent of the letter case in which the class name
            // is reported.
            string entityType = dbObject.isA().name().ToString().ToUpperInvariant();
            switch (entityType)
            {
                case "ACDBPOLYLINE":
                    // Both flattening callers here pass true, so arc segments of polylines and
                    // standalone arcs are always broken into short lines.
                    dumpPolyLine((OdDbPolyline)dbObject, parentAttributes, true);
                    break;
                case "ACDBCIRCLE":
                    dumpCircle((OdDbCircle)dbObject, parentAttributes);
                    break;
                case "ACDB3DPOLYLINE":
                    dump3DPolyLine((OdDb3dPolyline)dbObject, parentAttributes);
                    break;
                case "ACDB2DPOLYLINE":
                    dump2DPolyLine((OdDb2dPolyline)dbObject, parentAttributes);
                    break;
                case "ACDBLINE":
                    dumpLine((OdDbLine)dbObject, parentAttributes);
                    break;
                case "ACDBTEXT":
                    dumpText((OdDbText)dbObject, parentAttributes);
                    break;
                case "ACDBMTEXT":
                    dumpMText((OdDbMText)dbObject, parentAttributes);
                    break;
                case "ACDBARC":
                    dumpArc((OdDbArc)dbObject, parentAttributes, true);
                    break;
                case "ACDBBLOCKREFERENCE":
                    dumpBlockReference((OdDbBlockReference)dbObject, parentAttributes);
                    break;
                case "ACDBHATCH":
                    dumpHatch((OdDbHatch)dbObject, parentAttributes);
                    break;
                case "ACDBSPLINE":
                    dumpSpline((OdDbSpline)dbObject, parentAttributes);
                    break;
            }
        }

        /// <summary>
        /// A hatch is reduced to a diamond marker at its first seed point. That point is placed by
        /// the parent's scale and offset, then rotated. A hatch with no seed point adds nothing,
        /// and its boundary is never drawn.
        /// </summary>
        private void dumpHatch(OdDbHatch hatch, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            GeoColor color = GetColor(hatch, parentAttributes.Color);
            if (hatch.numSeedPoints() > 0)
            {
                OdGePoint2d seedPoint = hatch.getSeedPointAt(0);
                PointShape pointShape = new PointShape(GetActualPosition(seedPoint.x, seedPoint.y, parentAttributes));
                // The rotation pivot is the parent's insertion point, the same pivot every other
                // dump method uses.
                pointShape.Rotate(new PointShape(parentAttributes.Position.x, parentAttributes.Position.y), parentAttributes.Rotation);
                PointStyle pointStyle = PointStyles.CreateSimplePointStyle(PointSymbolType.Diamond2, color, defaultPointSize);
                featureStyles.Add(new Feature(pointShape), pointStyle);
            }
        }

        /// <summary>
        ///  Dump circle
        /// </summary>
        private void dumpCircle(OdDbCircle circle, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            // The centre is placed by scale and offset and then rotated about the parent's
            // insertion point. Rotating a two-vertex line is how that single point gets rotated,
            // and only the first vertex is kept.
            Vertex center = GetActualPosition(circle.center().x, circle.center().y, parentAttributes);
            // The second vertex is the pivot itself, which the rotation leaves where it is.
            LineShape tmpline = new LineShape(new Collection<Vertex>() { center, new Vertex(parentAttributes.Position.x, parentAttributes.Position.y) });
            tmpline.Rotate(new PointShape(parentAttributes.Position.x, parentAttributes.Position.y), parentAttributes.Rotation);
            // The radius uses only the x scale, taken as an absolute value, so a mirrored block
            // still gives a positive radius and the y scale plays no part. For example, radius 2
            // in a block with sx = -3 gives radius 6.
            EllipseShape ellipseShape = new EllipseShape(new PointShape(tmpline.Vertices[0]), circle.radius() * Math.Abs(parentAttributes.Scale3D.sx));
            float weight = GetLineWeight(circle, parentAttributes.LineWeight);
            // The circle becomes an ellipse area drawn with an outline pen only, in the resolved
            // colour and weight.
            AreaStyle areaStyle = new AreaStyle(new GeoPen(GetColor(circle, parentAttributes.Color), weight));

            featureStyles.Add(new Feature(ellipseShape), areaStyle);
        }

        /// <summary>
        /// Walks the lightweight polyline's vertices in order. Line and point segments add their
        /// start vertex. Arc segments add a run of points between this vertex and the next,
        /// computed from the bulge. An open polyline's last vertex has no following point, so it is
        /// added as it is.
        /// </summary>
        private void dumpPolyLine(OdDbPolyline polyLine, DwgDxfCadBlockReferenceAttributes parentAttributes, bool convertArcToLineSegments)
        {
            Collection<Vertex> vertexs = new Collection<Vertex>();
            for (uint i = 0; i < polyLine.numVerts(); i++)
            {
                OdGePoint3d point = new OdGePoint3d();
                polyLine.getPointAt(i, point);
                if (polyLine.segType(i) == OdDbPolyline.SegType.kLine || polyLine.segType(i) == OdDbPolyline.SegType.kPoint) //Line or Point
                {
                    vertexs.Add(GetActualPosition(point.x, point.y, parentAttributes));
                }
                else if (polyLine.segType(i) == OdDbPolyline.SegType.kArc)//Arc
                {
                    // An arc segment needs a following vertex. In an open polyline the last vertex
                    // has none; in a closed one the modulo wraps to vertex 0. For example, with 4
                    // vertices, segment 3 of a closed polyline ends at vertex 0.
                    if (convertArcToLineSegments && ((i + 1) < polyLine.numVerts() || polyLine.isClosed()))
                    {
                        OdGePoint3d endPoint = new OdGePoint3d();
                        polyLine.getPointAt((i + 1) % polyLine.numVerts(), endPoint);
                        Vertex startPointVertex = GetActualPosition(point.x, point.y, parentAttributes);
                        Vertex endPointVertex = GetActualPosition(endPoint.x, endPoint.y, parentAttributes);
                        // Points along the arc are computed from the endpoints after scaling and
                        // offset, together with the segment's bulge as stored.
                        foreach (Vertex vertex in ArcToLineSegmentsHelper.ArcToLineSegments(startPointVertex, endPointVertex, polyLine.getBulgeAt(i)))
                        { vertexs.Add(vertex); }
                    }
                    else
                    {
                        // Reached for an arc segment with no following vertex, or when flattening
                        // is off; only the segment's start point is kept.
                        vertexs.Add(GetActualPosition(point.x, point.y, parentAttributes));
                    }
                }
            }
            // Closing repeats the first placed vertex at the end, so a ring is emitted as a line
            // that returns to its start.
            if (polyLine.isClosed() && vertexs.Count > 0)
            { vertexs.Add(new Vertex(vertexs[0].X, vertexs[0].Y)); }//Close it
            DumpPolylineCore(vertexs, polyLine, parentAttributes);
        }

        /// <summary>
        /// An arc whose start and end points coincide yields no vertices, so DumpPolylineCore adds
        /// nothing for it. Otherwise the arc is flattened from its placed start, end and centre
        /// plus its angles, or reduced to a chord when flattening is off.
        /// </summary>
        private void dumpArc(OdDbArc arc, DwgDxfCadBlockReferenceAttributes parentAttributes, bool convertArcToLineSegments)
        {
            Collection<Vertex> vertexs = new Collection<Vertex>();
            OdGePoint3d startPoint = new OdGePoint3d();
            arc.getStartPoint(startPoint);
            OdGePoint3d endPoint = new OdGePoint3d();
            arc.getEndPoint(endPoint);
            if (startPoint.x != endPoint.x || startPoint.y != endPoint.y)
            {
                if (convertArcToLineSegments)
                {
                    // The angles are passed as stored, while the three points have already been
                    // scaled and offset.
                    vertexs = ArcToLineSegmentsHelper.ArcToLineSegments(GetActualPosition(startPoint.x, startPoint.y, parentAttributes),
                       GetActualPosition(endPoint.x, endPoint.y, parentAttributes), arc.startAngle(), arc.endAngle(),
                       GetActualPosition(arc.center().x, arc.center().y, parentAttributes));
                }
                else
                {
                    vertexs.Add(GetActualPosition(startPoint.x, startPoint.y, parentAttributes));
                    vertexs.Add(GetActualPosition(endPoint.x, endPoint.y, parentAttributes));
                }
            }
            DumpPolylineCore(vertexs, arc, parentAttributes);
        }

        /// <summary>
        /// Convert the Dwg/Dxf 3DPolyLine to GeoShape
        /// </summary>
        void dump3DPolyLine(OdDb3dPolyline polyline3d, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            // Vertices come from the entity's vertex iterator. Entries that are not 3D polyline
            // vertices are skipped, z is dropped, and each x, y is placed by the parent's scale
            // and offset.
            Collection<Vertex> vertexs = new Collection<Vertex>();
            OdDbObjectIterator iter = polyline3d.vertexIterator();
            while (!iter.done())
            {
                OdDb3dPolylineVertex vertex = iter.entity() as OdDb3dPolylineVertex;
                if (vertex != null)
                {
                    vertexs.Add(GetActualPosition(vertex.position().x, vertex.position().y, parentAttributes));
                }
                // Stepping sits outside the null test, so a skipped entry cannot stall the loop.
                iter.step();
            }
            if (polyline3d.isClosed() && vertexs.Count > 0)
            {
                vertexs.Add(new Vertex(vertexs[0].X, vertexs[0].Y)); //Close it
            }
            DumpPolylineCore(vertexs, polyline3d, parentAttributes);
        }

        /// <summary>
        /// Convert the Dwg/Dxf 2DPolyLine to GeoShape
        /// </summary>
        void dump2DPolyLine(OdDb2dPolyline polyline2d, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            // Same walk as the 3D case, over 2D vertices; only vertex positions are read, so every
            // segment comes out straight.
            Collection<Vertex> vertexs = new Collection<Vertex>();
            OdDbObjectIterator iter = polyline2d.vertexIterator();
            while (!iter.done())
            {
                OdDb2dVertex vertex = iter.entity() as OdDb2dVertex;
                if (vertex != null)
                {
                    vertexs.Add(GetActualPosition(vertex.position().x, vertex.position().y, parentAttributes));
                }
                iter.step();
            }
            if (polyline2d.isClosed() && vertexs.Count > 0)
            {
                vertexs.Add(new Vertex(vertexs[0].X, vertexs[0].Y)); //Close it
            }
            DumpPolylineCore(vertexs, polyline2d, parentAttributes);
        }

        /// <summary>
        /// Convert the Dwg/Dxf Spline to GeoShape
        /// </summary>
        private void dumpSpline(OdDbSpline spline, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            // The spline is emitted as the polyline through its NURBS control points, each placed
            // by the parent's scale and offset, rather than as points evaluated on the curve.
            LineShape lineShape = new LineShape();
            int order;
            bool rational;
            bool closed;
            bool periodic;
            OdGePoint3dArray controlPoints = new OdGePoint3dArray();
            OdGeDoubleArray weights = new OdGeDoubleArray();
            OdGeDoubleArray knotSequence = new OdGeDoubleArray();
            double fitTolerance;
            double controlPointTolerance;
            spline.getNurbsData(out order, out rational, out closed, out periodic, controlPoints, knotSequence, weights, out fitTolerance, out controlPointTolerance);
            for (int i = 0; i < controlPoints.Count; i++)
            {
                Vertex vertex = GetActualPosition(controlPoints[i].x, controlPoints[i].y, parentAttributes);
                lineShape.Vertices.Add(vertex);
            }

            // Fewer than two control points cannot form a line and add nothing. Rotation then goes
            // about the parent's insertion point, as in DumpPolylineCore.
            if (lineShape.Vertices.Count > 1)
            {
                lineShape.Rotate(new PointShape(parentAttributes.Position.x, parentAttributes.Position.y), parentAttributes.Rotation);
                float weight = GetLineWeight(spline, parentAttributes.LineWeight);
                LineStyle lineStyle = LineStyles.CreateSimpleLineStyle(GetColor(spline, parentAttributes.Color), weight, GetLineDashStyle(spline), false);
                featureStyles.Add(new Feature(lineShape), lineStyle);
            }
        }

        /// <summary>
        /// Dump Dwg/Dxf line entity
        /// </summary>
        private void dumpLine(OdDbLine line, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            Collection<Vertex> vertexs = new Collection<Vertex>();
            // Both ends are placed by scale and offset here; DumpPolylineCore applies the rotation
            // afterwards.
            vertexs.Add(GetActualPosition(line.startPoint().x, line.startPoint().y, parentAttributes));
            vertexs.Add(GetActualPosition(line.endPoint().x, line.endPoint().y, parentAttributes));
            DumpPolylineCore(vertexs, line, parentAttributes);
        }

        /// <summary>
        /// Converts vertexs to LineShape and add it to features.
        /// </summary>
        private void DumpPolylineCore(Collection<Vertex> vertexs, OdDbEntity entity, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            // Shared tail of every line-like dump. Vertices arrive scaled and offset but not yet
            // rotated, and this method adds the parent's rotation about its insertion point before
            // styling. Fewer than two vertices, such as from an arc whose ends coincide, add no
            // feature.
            LineShape lineShape = new LineShape(vertexs);
            if (lineShape.Vertices.Count > 1)
            {
                lineShape.Rotate(new PointShape(parentAttributes.Position.x, parentAttributes.Position.y), parentAttributes.Rotation);
                float weight = GetLineWeight(entity, parentAttributes.LineWeight);
                LineStyle lineStyle = LineStyles.CreateSimpleLineStyle(GetColor(entity, parentAttributes.Color), weight, GetLineDashStyle(entity), false);
                featureStyles.Add(new Feature(lineShape), lineStyle);
            }
        }

        /// <summary>
        /// Resolves the entity's weight. The library default becomes kLnWt025, ByBlock takes the
        /// weight handed down by the reference, and ByLayer reads the layer's weight under the same
        /// default rule. The enum value, in hundredths of a millimetre, is divided by 25, so
        /// kLnWt025 gives 1.
        /// </summary>
        private float GetLineWeight(OdDbEntity entity, LineWeight weight)
        {
            LineWeight tempWeight = entity.lineWeight();
            switch (tempWeight)
            {
                case LineWeight.kLnWtByLwDefault:
                    tempWeight = LineWeight.kLnWt025;
                    break;
                case LineWeight.kLnWtByBlock:
                    // A handed-down by-value, such as the top-level kLnWtByLwDefault, is not
                    // remapped here; any result that is not positive is raised to 0.1 below.
                    tempWeight = weight;
                    break;
                case LineWeight.kLnWtByLayer:
                    tempWeight = ((OdDbLayerTableRecord)entity.layerId().safeOpenObject()).lineWeight();
                    if (tempWeight == LineWeight.kLnWtByLwDefault)
                        tempWeight = LineWeight.kLnWt025;
                    break;
            }

            // For example, kLnWt050 gives 50 / 25 = 2, and kLnWt000 gives 0, which is raised to
            // 0.1 so the width is never zero or negative.
            float w = Convert.ToInt32(tempWeight) / 25f;
            return w <= 0 ? 0.1f : w;
        }

        /// <summary>
        /// Maps linetype names by substring, checked in order. DASHDOT comes before DASH so a
        /// dash-dot type is not read as dashed; next come DASH or HIDDEN, then DOT. Everything
        /// else, including CONTINUOUS and BYBLOCK, is solid. For example, HIDDEN2 gives Dash and
        /// DOT2 gives Dot.
        /// </summary>
        private LineDashStyle GetLineDashStyle(OdDbEntity entity)
        {
            string linetype = entity.linetype().ToUpperInvariant();
            // Only ByLayer is looked up on the layer; a ByBlock linetype is not traced to the
            // reference.
            if (linetype.Equals("BYLAYER"))
            { linetype = ((OdDbLayerTableRecord)entity.layerId().safeOpenObject()).linetype().ToUpperInvariant(); }

            if (linetype.Contains("DASHDOT"))
            { return LineDashStyle.DashDot; }
            if (linetype.Contains("DASH") || linetype.Contains("HIDDEN"))
            { return LineDashStyle.Dash; }
            if (linetype.Contains("DOT"))
            { return LineDashStyle.Dot; }
            return LineDashStyle.Solid;
        }

        /// <summary>
        /// Resolves an entity's colour from the colour handed down by its parent, where a default
        /// GeoColor means that no parent colour was given.
        /// </summary>
        private GeoColor GetColor(OdDbEntity entity, GeoColor color)
        {
            // Inside a block reference only ByLayer and ByBlock take the block's colour.
            string colorName = entity.color().ToString().ToUpperInvariant();
            // The handed-down colour is returned unchanged only when one was given and the entity
            // says ByLayer or ByBlock. Otherwise the entity's own RGB is used, or its layer's RGB
            // when it says ByLayer.
            if (color == default(GeoColor) || !colorName.Equals("BYLAYER") && !colorName.Equals("BYBLOCK"))
            {
                if (colorName.Equals("BYLAYER"))
                {
                    OdDbLayerTableRecord layerTable = (OdDbLayerTableRecord)(entity.layerId().safeOpenObject());
                    color = new GeoColor(layerTable.color().red(), layerTable.color().green(), layerTable.color().blue());
                }
                else
                { color = new GeoColor(entity.color().red(), entity.color().green(), entity.color().blue()); }
                //ATTENTION: Because the stylemap's background color is White, color(255,255,255) will display stylemap only and Not display cad. So here let color(255,255,255) --> color(0,0,0)
                if (color.RedComponent == 255 && color.GreenComponent == 255 && color.BlueComponent == 255)
                { color = new GeoColor(0, 0, 0); }
            }
            return color;
        }

        /// <summary>
        /// Replaces the drawing-code escapes case-insensitively and turns %%% into a single %. Text
        /// that is empty after trimming is dropped. The parent's rotation is stored with the text
        /// and applied later to its polygons.
        /// </summary>
        private void dumpText(OdDbText text, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            if (text != null)
            {
                string textString = text.textString().Trim();
                //°
                textString = Regex.Replace(textString, "%%d", "°", RegexOptions.IgnoreCase);
                //±
                textString = Regex.Replace(textString, "%%p", "±", RegexOptions.IgnoreCase);
                //∅
                textString = Regex.Replace(textString, "%%c", "∅", RegexOptions.IgnoreCase);
                //%
                if (textString.Contains("%%%")) { textString = textString.Replace("%%%", "%"); }
                if (!textString.Equals(string.Empty))
                {
                    OdGePoint3d point = text.position();
                    OdDbTextStyleTableRecord textStyleTableRecord = (OdDbTextStyleTableRecord)(text.textStyle().safeOpenObject());
                    string fileName = string.Empty;
                    bool bold, italic;
                    int charset, pitchAndFamily;

                    // The style record fills fileName with the font name and supplies bold,
                    // italic, charset and pitch-and-family. These become the CadFontStyle that is
                    // handed to the text converter.
                    textStyleTableRecord.font(ref fileName, out bold, out italic, out charset, out pitchAndFamily);
                    CadFontStyle fontStyle = new CadFontStyle(fileName, bold, italic, charset, pitchAndFamily);

                    // The position gets only the parent's offset, not its scale, and the height is
                    // taken as stored. The parent's rotation is kept apart from the text's own
                    // rotation.
                    CadText cadText = new CadText(textString, point.x + parentAttributes.Position.x, point.y + parentAttributes.Position.y,
                        text.height(), text.rotation(), GetColor(text, parentAttributes.Color), fontStyle);
                    cadText.ParentX = parentAttributes.Position.x;
                    cadText.ParentY = parentAttributes.Position.y;
                    cadText.ParentRotation = parentAttributes.Rotation;
                    texts.Add(cadText);
                }
            }
        }

        /// <summary>
        /// Multiline text is exploded into pieces, and each piece is dumped as single-line text
        /// with the same parent placement. Every exploded object is cast directly to OdDbText, so
        /// each one must be of that type.
        /// </summary>
        private void dumpMText(OdDbMText text, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            OdRxObjectPtrArray entitySet = new OdRxObjectPtrArray();
            text.explodeGeometry(entitySet);
            for (int i = 0; i < entitySet.Count; i++)
            { dumpText((OdDbText)entitySet[i], parentAttributes); }
        }

        /// <summary>
        /// Converts local to map coordinates without rotation: scale each axis, then add the
        /// parent's insertion point. For example, (2, 3) with scale (2, -1) and position (10, 10)
        /// gives (14, 7). Callers rotate afterwards.
        /// </summary>
        private Vertex GetActualPosition(double x, double y, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            return new Vertex(x * parentAttributes.Scale3D.sx + parentAttributes.Position.x,
                        y * parentAttributes.Scale3D.sy + parentAttributes.Position.y);
        }

        private bool CheckAssociatedLayerOffOrNot(OdDbEntity entity)
        {
            // Opens the entity's layer record and reports its off flag.
            return ((OdDbLayerTableRecord)(entity.layerId().safeOpenObject())).isOff();
        }

        /// <summary>
        /// Builds the placement for the block's contents. The reference's position is placed by the
        /// parent's scale and offset and then rotated about the parent's pivot. Scales multiply,
        /// rotations add after conversion from radians to degrees, and the colour resolved for the
        /// reference is what ByBlock and ByLayer children inherit. Every entity of the block
        /// definition is dumped with this placement, followed by the reference's attributes as
        /// text.
        /// </summary>
        private void dumpBlockReference(OdDbBlockReference blockReference, DwgDxfCadBlockReferenceAttributes parentAttributes)
        {
            OdGePoint3d blockReferencePosition = blockReference.position();
            GeoColor color = GetColor(blockReference, parentAttributes.Color);
            OdDbBlockTableRecord blockTableRecord = (blockReference.blockTableRecord().openObject()) as OdDbBlockTableRecord;
            // A reference lying within 0.00001 of the definition's origin is treated as sitting at
            // 0,0. For example, origin (5, 5) and insertion (5, 5) put the contents at the
            // parent's own placement.
            if (Math.Abs(blockTableRecord.origin().x - blockReferencePosition.x) < 0.00001
                && Math.Abs(blockTableRecord.origin().y - blockReferencePosition.y) < 0.00001)
            { blockReferencePosition = new OdGePoint3d(0, 0, 0); }
            // The block's contents go through this reference's placement, then its parent's.
            PointShape position = new PointShape(GetActualPosition(blockReferencePosition.x, blockReferencePosition.y, parentAttributes));
            // The insertion point is turned by the parent's rotation about the parent's insertion
            // point, so nested placements compound level by level.
            position.Rotate(new PointShape(parentAttributes.Position.x, parentAttributes.Position.y), parentAttributes.Rotation);
            OdGeScale3d scale = blockReference.scaleFactors();
            OdDbObjectIterator iter = blockTableRecord.newIterator();
            while (!iter.done())
            {
                // Each child gets a new attributes object. For example, parent rotation 30 plus a
                // block rotation of π/2 radians gives 120 degrees. The reference's stored line
                // weight is passed down as it is.
                dumpEntity(iter.objectId(), new DwgDxfCadBlockReferenceAttributes(new OdGePoint3d(position.X, position.Y, 0),
                    new OdGeScale3d(scale.sx * parentAttributes.Scale3D.sx, scale.sy * parentAttributes.Scale3D.sy, scale.sz * parentAttributes.Scale3D.sz), color,
                    blockReference.lineWeight(), parentAttributes.Rotation + ArcToLineSegmentsHelper.RadianToDegree(blockReference.rotation())));
                iter.step();
            }

            // Attributes are iterated separately from the definition's entities, and entries that
            // are not OdDbAttribute are skipped.
            OdDbObjectIterator iter2 = blockReference.attributeIterator();
            while (!iter2.done())
            {
                // Attributes are given a default GeoColor, so their colour is resolved from the
                // attribute itself rather than from the reference.
                OdDbAttribute attrib = iter2.entity() as OdDbAttribute;
                if (attrib != null)
                {
                    // Attributes are already placed where the reference stands, so only the parent's placement applies.
                    dumpText(attrib, new DwgDxfCadBlockReferenceAttributes(parentAttributes.Position, blockReference.scaleFactors(), new GeoColor(),
                        blockReference.lineWeight(), parentAttributes.Rotation));
                }
                iter2.step();
            }
        }
        private void dump(OdDbDatabase pDb)
        { dumpBlocks(pDb); }

        /// <summary>
        /// Dumps every entity of the model space, passing over the block references that Display rejects.
        /// </summary>
        private void dumpBlocks(OdDbDatabase database)
        {
            // Only model space is read; layout blocks are visited only when model space references
            // them.
            OdDbBlockTableRecord modelSpace = (OdDbBlockTableRecord)database.getModelSpaceId().safeOpenObject();
            OdDbObjectIterator iter = modelSpace.newIterator();
            while (!iter.done())
            {
                OdDbBlockReference blockReference = iter.entity() as OdDbBlockReference;
                // Entities that are not block references always pass; block references pass unless
                // Display finds the HATCH marker in their extended data.
                if (blockReference == null || Display(blockReference))
                {
                    // The top-level placement is the identity: origin, unit scale, no colour,
                    // default weight and zero rotation, so GetActualPosition leaves coordinates
                    // unchanged.
                    dumpEntity(iter.objectId(), new DwgDxfCadBlockReferenceAttributes(new OdGePoint3d(0, 0, 0), new OdGeScale3d(1, 1, 1),
                        new GeoColor(), LineWeight.kLnWtByLwDefault, 0));
                }
                iter.step();
            }
        }

        /// <summary>
        /// Walks the reference's extended-data chain, turning each value into a string according to
        /// its DXF type. It returns false if any value equals HATCH; with no extended data, or with
        /// no match, it returns true.
        /// </summary>
        private bool Display(OdDbBlockReference blockReference)
        {
            bool result = true;
            OdResBuf rb = blockReference.xData();
            if (rb != null)
            {
                while (rb != null)
                {
                    string str;
                    switch (OdDxfCode._getType(rb.restype()))
                    {
                        case OdDxfCode.Type.Name:
                        case OdDxfCode.Type.String:
                        case OdDxfCode.Type.LayerName:
                            str = rb.getString();
                            break;
                        case OdDxfCode.Type.Bool:
                            str = rb.getBool().ToString();
                            break;
                        case OdDxfCode.Type.Integer8:
                            str = rb.getInt8().ToString();
                            break;
                        case OdDxfCode.Type.Integer16:
                            str = rb.getInt16().ToString();
                            break;
                        case OdDxfCode.Type.Integer32:
                            str = rb.getInt32().ToString();
                            break;
                        case OdDxfCode.Type.Double:
                            str = rb.getDouble().ToString();
                            break;
                        case OdDxfCode.Type.Point:
                            str = rb.getPoint3d().ToString();
                            break;
                        case OdDxfCode.Type.BinaryChunk:
                            str = "<Binary Data>";
                            break;
                        case OdDxfCode.Type.Handle:
                        case OdDxfCode.Type.ObjectId:
                        case OdDxfCode.Type.SoftPointerId:
                        case OdDxfCode.Type.HardPointerId:
                        case OdDxfCode.Type.SoftOwnershipId:
                        case OdDxfCode.Type.HardOwnershipId:
                            str = rb.getHandle().ToString();
                            break;
                        default:
                            str = "Unknown";
                            break;
                    }
                    // The match is exact and case-sensitive, and the walk goes on to the end of
                    // the chain even after a match.
                    if (str == "HATCH")
                    {
                        result = false;
                    }
                    rb = rb.next();
                }
            }
            return result;
        }

        /// <summary>
        /// Turns each collected text into filled polygons through DwgDxfCadTextToGeometryConverter,
        /// then rotates them by the parent's rotation about the parent's insertion point, the step
        /// that dumpText deferred. Texts that yield no polygon are dropped. Each kept text is
        /// filled with its colour, with no outline.
        /// </summary>
        private Dictionary<Feature, Style> ConvertTextToGeometry()
        {
            Dictionary<Feature, Style> result = new Dictionary<Feature, Style>();
            foreach (CadText text in texts)
            {
                // Point is the System.Windows point, built from the text position after the
                // parent's offset has been applied.
                DwgDxfCadTextToGeometryConverter converter = new DwgDxfCadTextToGeometryConverter(new Point(text.X, text.Y),
                    text.TextString, text.FontStyle, text.Height, text.Rotation);
                MultipolygonShape multipolygon = converter.BuildMultiPolygonShape();
                if (multipolygon.Polygons.Count > 0)
                {
                    multipolygon.Rotate(new PointShape(text.ParentX, text.ParentY), Convert.ToSingle(text.ParentRotation));
                    AreaStyle areaStyle = new AreaStyle(new GeoSolidBrush(text.Color));
                    result.Add(new Feature(multipolygon), areaStyle);
                }
            }
            return result;
        }
        #endregion
    }
}
