/*
 * Turns a site planner project or a geo map into plain text and back. The text is a list of
 * code/value line pairs grouped into entities. The save methods build the text with Add and
 * AddReference, and the load methods read it through DXFEntity.Parse. Each load method fills an
 * object that the caller passes in. Saved resources and value tables come back only if the given
 * asset manager or value factory still knows their key or id. Value mapping state is stored as
 * indices into fixed lists of color maps and prefilters, which LoadProject rebuilds in the same
 * order.
 */
using ParameterStructure.Assets;
using ParameterStructure.DXF;
using ParameterStructure.SitePlanner.ValueMapping;
using ParameterStructure.SitePlanner.ValueMapping.Maps;
using ParameterStructure.SitePlanner.ValueMapping.Prefilters;
using ParameterStructure.Values;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// Writes and reads site planner projects and geo maps as text in code/value line pairs: each entry is a line with
    /// an integer code followed by a line with the value; code 0 starts an entity. Resources are stored by project id and
    /// resource key, tables by their id.
    /// </summary>
    internal static class SitePlannerFileIO
    {
        /// <summary>
        /// Entity kinds, written as the value of a C_ENTITY pair; the loaders compare them by exact
        /// string.
        /// </summary>
        private const string SITEPLANNER = "SITEPLANNER", GEOMAP = "GEOMAP", BUILDING = "BUILDING", MAP = "MAP",
            VALUEMAP = "VALUEMAP", ASSOCIATION = "VALUEMAPPING", GEOREFERENCE = "GEOREFERENCE", EOF = "EOF";

        /// <summary>
        /// Group codes. The marker codes 20 to 22 are always written as a consecutive triple, and
        /// ReadMarkers relies on that order.
        /// </summary>
        private const int C_ENTITY = 0, C_ID = 1, C_PROJECT = 2, C_RESOURCE = 3, C_COLOR = 4, C_COMPONENT = 5,
            C_PROVIDER = 6, C_GRID = 7, C_ENABLED = 8, C_ACTIVE = 9,
            C_NAME = 10, C_TABLE = 11, C_USAGE = 12, C_COLORMAP = 13, C_PREFILTER = 14, C_CURRENT = 15,
            C_MARKER_MAP = 20, C_MARKER_VALUE = 21, C_MARKER_COLOR = 22,
            C_X = 30, C_Y = 31, C_REF_X = 32, C_REF_Y = 33, C_REF_Z = 34;

        #region Site planner projects

        /// <summary>
        /// Writes one SITEPLANNER header, then all BUILDING and MAP entities, one VALUEMAP entity,
        /// one ASSOCIATION entity per association, and a closing EOF entity.
        /// </summary>
        internal static string SaveProject(SitePlannerProject project)
        {
            var sb = new StringBuilder();
            Add(sb, C_ENTITY, SITEPLANNER);
            foreach (var building in project.Buildings)
            {
                Add(sb, C_ENTITY, BUILDING);
                Add(sb, C_ID, building.ID.ToString(CultureInfo.InvariantCulture));
                AddReference(sb, building.GeometryModelRes);
                Add(sb, C_COLOR, ColorToText(building.CustomColor));
                // -1 is stored as is and means that no component is linked.
                Add(sb, C_COMPONENT, building.AssociatedComponentId.ToString(CultureInfo.InvariantCulture));
            }
            foreach (var map in project.Maps)
            {
                Add(sb, C_ENTITY, MAP);
                AddReference(sb, map.GeoMapRes);
                Add(sb, C_PROVIDER, map.ElevationProviderTypeName);
                Add(sb, C_GRID, map.GridCellSize.ToString(CultureInfo.InvariantCulture));
            }

            // The VALUEMAP entity holds only the enabled flag and the active index; the
            // associations follow as their own entities.
            Add(sb, C_ENTITY, VALUEMAP);
            Add(sb, C_ENABLED, project.ValueMap.IsEnabled ? "1" : "0");
            Add(sb, C_ACTIVE, project.ValueMap.ActiveParametersAssociationIndex.ToString(CultureInfo.InvariantCulture));
            foreach (var association in project.ValueMap.ParametersAssociations)
            {
                var parameters = association.Parameters;
                Add(sb, C_ENTITY, ASSOCIATION);
                Add(sb, C_NAME, association.Name);
                // The table is stored only by its id; LoadProject looks it up again in the value
                // factory.
                Add(sb, C_TABLE, parameters.ValueTable.ID.ToString(CultureInfo.InvariantCulture));
                Add(sb, C_USAGE, parameters.ComponentIndexUsage.ToString());
                // Stores the position of the selected map in the registered list; -1 when it is
                // not registered, which Clamp later turns into 0.
                Add(sb, C_COLORMAP, parameters.RegisteredColorMaps.IndexOf(parameters.ValueToColorMap).ToString(CultureInfo.InvariantCulture));
                Add(sb, C_PREFILTER, parameters.RegisteredValuePrefilters.IndexOf(parameters.ValuePreFilter).ToString(CultureInfo.InvariantCulture));
                // Only the Current value of the first timeline prefilter is kept; all other
                // prefilter state is rebuilt with defaults on load.
                var timeline = parameters.RegisteredValuePrefilters.OfType<TimelinePrefilter>().FirstOrDefault();
                if (timeline != null)
                    Add(sb, C_CURRENT, timeline.DerivedParameters.Current.ToString(CultureInfo.InvariantCulture));
                // The loop index i is stored with each marker, so the markers can be matched back
                // to the map at the same position.
                for (int i = 0; i < parameters.RegisteredColorMaps.Count; i++)
                {
                    if (parameters.RegisteredColorMaps[i] is BaseColorMap<MarkerColorMapParameters> markerMap)
                    {
                        foreach (var marker in markerMap.DerivedParameters.Markers)
                        {
                            Add(sb, C_MARKER_MAP, i.ToString(CultureInfo.InvariantCulture));
                            // "R" formats the double so that double.Parse gives back the same
                            // value.
                            Add(sb, C_MARKER_VALUE, marker.Value.ToString("R", CultureInfo.InvariantCulture));
                            Add(sb, C_MARKER_COLOR, marker.ColorArgb.ToString("X8", CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            Add(sb, C_ENTITY, EOF);
            return sb.ToString();
        }

        /// <summary>
        /// Adds the loaded buildings, maps and associations to the given project. Empty text leaves
        /// the project unchanged. Wrong header kinds and unknown entity kinds throw
        /// FormatException.
        /// </summary>
        internal static void LoadProject(SitePlannerProject project, string text, AssetManager assetManager, MultiValueFactory valueFactory)
        {
            var entities = DXFEntity.Parse(text, x => x);
            if (entities.Count == 0)
                return;
            if (entities[0].Kind != SITEPLANNER)
                throw new FormatException("The file is no site planner project");

            int activeIndex = -1;
            bool enabled = false;
            foreach (var entity in entities.Skip(1))
            {
                switch (entity.Kind)
                {
                    case BUILDING:
                        {
                            var building = new SitePlannerBuilding(ulong.Parse(entity.Get(C_ID), CultureInfo.InvariantCulture),
                                ReadReference(entity, assetManager));
                            building.CustomColor = TextToColor(entity.Get(C_COLOR));
                            // A missing component code gives -1, the value for no linked
                            // component.
                            building.AssociatedComponentId = long.Parse(entity.Get(C_COMPONENT, "-1"), CultureInfo.InvariantCulture);
                            project.Buildings.Add(building);
                            break;
                        }
                    case MAP:
                        {
                            var map = new SitePlannerMap(ReadReference(entity, assetManager));
                            map.ElevationProviderTypeName = entity.Get(C_PROVIDER);
                            // A missing grid code gives a cell size of 100.
                            map.GridCellSize = int.Parse(entity.Get(C_GRID, "100"), CultureInfo.InvariantCulture);
                            project.Maps.Add(map);
                            break;
                        }
                    case VALUEMAP:
                        // Only the text "1" counts as enabled. These values are applied after the
                        // loop because the index has to be checked against the number of
                        // associations actually loaded.
                        enabled = entity.Get(C_ENABLED) == "1";
                        activeIndex = int.Parse(entity.Get(C_ACTIVE, "-1"), CultureInfo.InvariantCulture);
                        break;
                    case ASSOCIATION:
                        {
                            // With no value factory, a missing table or a table of another type,
                            // the whole association is skipped.
                            var table = valueFactory?.GetByID(long.Parse(entity.Get(C_TABLE), CultureInfo.InvariantCulture)) as MultiValueBigTable;
                            if (table == null)
                                break; // the table was deleted, the association is dropped

                            // This order must match the registered lists at save time: the markers
                            // saved with map index 0 go to the threshold map and those with index
                            // 1 go to the gradient map.
                            var colorMaps = new List<IValueToColorMap> { new MultiThresholdColorMap(ReadMarkers(entity, 0)), new MultiLinearGradientColorMap(ReadMarkers(entity, 1)) };
                            var prefilters = new List<IValuePrefilter> { new TimelinePrefilter(), new MinimumPrefilter(), new MaximumPrefilter(), new AveragePrefilter() };
                            ((TimelinePrefilter)prefilters[0]).DerivedParameters.Current = int.Parse(entity.Get(C_CURRENT, "0"), CultureInfo.InvariantCulture);

                            // Without a stored index the gradient map (1) is selected. For
                            // example, a stored -1 with two maps becomes 0.
                            int colorMapIndex = Clamp(int.Parse(entity.Get(C_COLORMAP, "1"), CultureInfo.InvariantCulture), colorMaps.Count);
                            int prefilterIndex = Clamp(int.Parse(entity.Get(C_PREFILTER, "0"), CultureInfo.InvariantCulture), prefilters.Count);
                            var parameters = new ValueMappingParameters(table, colorMaps, prefilters, colorMapIndex, prefilterIndex);
                            // The usage is stored by enum name; a missing code gives LinkedColumn,
                            // and an unknown name makes Enum.Parse throw.
                            parameters.ComponentIndexUsage = (ComponentIndexUsage)Enum.Parse(typeof(ComponentIndexUsage), entity.Get(C_USAGE, nameof(ComponentIndexUsage.LinkedColumn)));
                            project.ValueMap.ParametersAssociations.Add(new ValueMappingAssociation(entity.Get(C_NAME), parameters));
                            break;
                        }
                    case EOF:
                        break;
                    default:
                        throw new FormatException("Unknown entity " + entity.Kind);
                }
            }

            // An index past the end is set to the last association. For example, a saved 3 with
            // two loaded associations gives 1, and with none loaded it gives -1.
            if (activeIndex >= project.ValueMap.ParametersAssociations.Count)
                activeIndex = project.ValueMap.ParametersAssociations.Count - 1;
            project.ValueMap.ActiveParametersAssociationIndex = activeIndex;
            project.ValueMap.IsEnabled = enabled;
        }

        /// <summary>
        /// Collects every triple of consecutive entries (map, value, color) whose map index equals
        /// mapIndex. If none match, the default marker parameters are used instead of an empty
        /// list.
        /// </summary>
        private static MarkerColorMapParameters ReadMarkers(DXFEntity entity, int mapIndex)
        {
            var markers = new List<ColorMapMarker>();
            // The loop stops at i + 2 < Count, so a triple cut off at the end of the entity is
            // ignored.
            for (int i = 0; i + 2 < entity.Entries.Count; i++)
            {
                if (entity.Entries[i].code == C_MARKER_MAP && entity.Entries[i + 1].code == C_MARKER_VALUE && entity.Entries[i + 2].code == C_MARKER_COLOR
                    && int.Parse(entity.Entries[i].value, CultureInfo.InvariantCulture) == mapIndex)
                {
                    markers.Add(new ColorMapMarker(double.Parse(entity.Entries[i + 1].value, CultureInfo.InvariantCulture),
                        uint.Parse(entity.Entries[i + 2].value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
                }
            }
            return markers.Count > 0 ? new MarkerColorMapParameters(markers) : new MarkerColorMapParameters();
        }

        /// <summary>
        /// Any index outside 0 to count-1 falls back to 0 instead of throwing. For example, (-1, 4)
        /// gives 0, (4, 4) gives 0 and (2, 4) gives 2.
        /// </summary>
        private static int Clamp(int index, int count)
        {
            return index < 0 || index >= count ? 0 : index;
        }

        #endregion

        #region Geo maps

        /// <summary>
        /// Writes the image reference into the GEOMAP header entity, before any GEOREFERENCE
        /// entity. LoadGeoMap looks for it only there.
        /// </summary>
        internal static string SaveGeoMap(GeoMap map)
        {
            var sb = new StringBuilder();
            Add(sb, C_ENTITY, GEOMAP);
            if (map.MapImageRes != null)
                AddReference(sb, map.MapImageRes);
            foreach (var reference in map.GeoReferences)
            {
                Add(sb, C_ENTITY, GEOREFERENCE);
                Add(sb, C_X, reference.ImageX.ToString("R", CultureInfo.InvariantCulture));
                Add(sb, C_Y, reference.ImageY.ToString("R", CultureInfo.InvariantCulture));
                Add(sb, C_REF_X, reference.ReferenceX.ToString("R", CultureInfo.InvariantCulture));
                Add(sb, C_REF_Y, reference.ReferenceY.ToString("R", CultureInfo.InvariantCulture));
                Add(sb, C_REF_Z, reference.ReferenceZ.ToString("R", CultureInfo.InvariantCulture));
            }
            Add(sb, C_ENTITY, EOF);
            return sb.ToString();
        }

        /// <summary>
        /// Empty text leaves the map unchanged. Entities other than GEOREFERENCE and EOF after the
        /// header throw FormatException.
        /// </summary>
        internal static void LoadGeoMap(GeoMap map, string text, AssetManager assetManager)
        {
            var entities = DXFEntity.Parse(text, x => x);
            if (entities.Count == 0)
                return;
            if (entities[0].Kind != GEOMAP)
                throw new FormatException("The file is no geo map");

            // The image is restored only when the header has a resource code; otherwise
            // MapImageRes is left unchanged.
            if (entities[0].Get(C_RESOURCE, null) != null)
                map.MapImageRes = ReadReference(entities[0], assetManager);

            foreach (var entity in entities.Skip(1))
            {
                if (entity.Kind == GEOREFERENCE)
                {
                    // Uses the internal constructor with the raw coordinates; a coordinate that is
                    // missing from the entity reads as 0 through D.
                    map.GeoReferences.Add(new ImageGeoReference(D(entity, C_X), D(entity, C_Y), D(entity, C_REF_X), D(entity, C_REF_Y), D(entity, C_REF_Z)));
                }
                else if (entity.Kind != EOF)
                    throw new FormatException("Unknown entity " + entity.Kind);
            }
        }

        private static double D(DXFEntity entity, int code)
        {
            return double.Parse(entity.Get(code, "0"), CultureInfo.InvariantCulture);
        }

        #endregion

        #region Text

        /// <summary>
        /// Every value takes exactly one line: null becomes empty, and CR and LF become spaces so
        /// that one value cannot shift the pairs after it.
        /// </summary>
        private static void Add(StringBuilder sb, int code, string value)
        {
            sb.Append(code.ToString(CultureInfo.InvariantCulture)).Append('\n');
            sb.Append((value ?? string.Empty).Replace("\r", " ").Replace("\n", " ")).Append('\n');
        }

        private static void AddReference(StringBuilder sb, ResourceReference reference)
        {
            Add(sb, C_PROJECT, reference.ProjectId.ToString());
            Add(sb, C_RESOURCE, reference.ResourceIndex.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A missing project code gives Guid.Empty and a missing resource code gives -1. The
        /// ResourceReference constructor then sets ResourceFile to null when the asset manager has
        /// no resource with that key.
        /// </summary>
        private static ResourceReference ReadReference(DXFEntity entity, AssetManager assetManager)
        {
            return new ResourceReference(Guid.Parse(entity.Get(C_PROJECT, Guid.Empty.ToString())),
                int.Parse(entity.Get(C_RESOURCE, "-1"), CultureInfo.InvariantCulture), assetManager);
        }

        /// <summary>
        /// Written as eight hexadecimal digits, which TextToColor reads back with ArgbToColor.
        /// </summary>
        private static string ColorToText(Color color)
        {
            return color.ToArgb().ToString("X8", CultureInfo.InvariantCulture);
        }

        private static Color TextToColor(string text)
        {
            // Text of any other length, including empty text, gives white, which is also the
            // building's default color.
            if (text.Length != 8)
                return Colors.White;
            return uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture).ArgbToColor();
        }

        #endregion
    }
}
