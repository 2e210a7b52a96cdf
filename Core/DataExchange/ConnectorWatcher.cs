using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.Geometry;
using ParameterStructure.Parameter;
using System;
using System.Collections.Generic;

namespace SIMULTAN.DataExchange.ConnectorInteraction
{
    /// <summary>
    /// Watches SimGeometry-Elements and provides simple to use structures containing current
    /// geometry- &amp; SpaceManagement-information
    /// </summary>
    public static class ConnectorWatcher
    {
        /// <summary>
        /// allways checks state of all geometry
        /// </summary>
        public static List<BaseGeometryChangeInfo> ExtractGeometryChangeInfo(Dictionary<UInt64, BaseGeometry> _geometry, List<BaseGeometryChangeInfo> _previous = null)
        {
            var result = new List<BaseGeometryChangeInfo>();

            // A null dictionary gives an empty list instead of throwing, so callers can always
            // iterate the result.
            if (_geometry == null)
                return result;

            foreach (var geometry in _geometry)
            {
                // Geometry of any other type keeps this empty string as its watched value.
                var value = "";
                if (geometry.Value is Volume)
                {
                    // Values are formatted with four decimals, so changes smaller than 0.00005 do
                    // not show in the text.
                    value = (geometry.Value as Volume).Volume().ValueToString("F4");
                }
                else if (geometry.Value is Face)
                {
                    value = (geometry.Value as Face).Area().ValueToString("F4");
                }
                else if (geometry.Value is Edge)
                {
                    // This reads the first two vertices, so an edge with fewer than two throws. It
                    // uses vertex names, so renaming a vertex changes this value.
                    value = (geometry.Value as Edge).Vertices[0].Name + " -> " + (geometry.Value as Edge).Vertices[1].Name;
                }
                else if (geometry.Value is Vertex)
                {
                    var point = (geometry.Value as Vertex).Position;
                    // A vertex at (1, 2.5, 0) gives "{1.0000;2.5000;0.0000}". The separator is ';'
                    // so that the three coordinates stay apart.
                    value = "{" + point.X.ValueToString("F4") + ";" + point.Y.ValueToString("F4") + ";" + point.Z.ValueToString("F4") + "}";
                }

                var changed = false;
                result.Add(new BaseGeometryChangeInfo(geometry.Key, geometry.Value.Name, value, changed));
            }

            return result;
        }
    }

    /// <summary>
    /// Data container for watching Geometry in ConnectorWatcher
    /// </summary>
    public class BaseGeometryChangeInfo
    {
        /// <summary>
        /// Geometry ID
        /// </summary>
        public UInt64 Id { get; private set; }
        /// <summary>
        /// Geometry name
        /// </summary>
        public String Name { get; private set; }
        /// <summary>
        /// Actual value to watch (example: Area or Volume of Face or Space)
        /// </summary>
        public String WatchedValue { get; private set; }
        /// <summary>
        /// Has the Geometry changed (position, area, volume)
        /// </summary>
        public bool Changed { get; set; }
        /// <summary>
        /// Total changes since start of watching this instance
        /// </summary>
        public int NrChanges { get; set; }

        /// <summary>
        /// Constructor for container class
        /// </summary>
        public BaseGeometryChangeInfo(UInt64 _id, String _name, String _value, bool _changed)
        {
            Id = _id;
            Name = _name;
            WatchedValue = _value;
            Changed = _changed;
            // Every new instance starts counting at zero.
            NrChanges = 0;
        }
    }
}
