using SIMULTAN.Util;
using System.Collections.Generic;
using System.Windows.Media;

namespace ParameterStructure.Parameter
{
    /// <summary>
    /// A parameter name with a fixed meaning (or, without name, the heading of a group of such names), with the color in
    /// which the group is shown. The names are the identifiers of <see cref="GeometryViewer.Util.Components.ReservedNames"/>.
    /// </summary>
    public class ParameterReservedNameRecord
    {
        /// <summary>
        /// The reserved name; null for the heading of a group
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// What a parameter of this name means (for a heading: the name of the group)
        /// </summary>
        public string Definition { get; }

        /// <summary>
        /// The group color as 0xAARRGGBB. Kept as a number so that the record needs no WPF type until
        /// <see cref="PColor"/> is read.
        /// </summary>
        public uint ColorArgb { get; }

        /// <summary>
        /// The color of the group
        /// </summary>
        public Color PColor
        {
            get { return this.ColorArgb.ArgbToColor(); }
        }

        /// <summary>
        /// Creates a record
        /// </summary>
        /// <param name="name">The reserved name, null for a group heading</param>
        /// <param name="definition">The meaning</param>
        /// <param name="colorArgb">The group color as 0xAARRGGBB</param>
        public ParameterReservedNameRecord(string name, string definition, uint colorArgb)
        {
            this.Name = name;
            this.Definition = definition;
            this.ColorArgb = colorArgb;
        }

        /// <summary>
        /// Builds the list of reserved names: each group starts with a heading record without name.
        /// </summary>
        internal static List<ParameterReservedNameRecord> CreateReservedNames()
        {
            var groups = new (string heading, uint color, (string name, string definition)[] names)[]
            {
                ("Value field pointers", 0xFF7F7F7F, new[]
                {
                    ("POINTER_X_NAME_TAG", "Offset of a value field pointer along the X axis"),
                    ("POINTER_Y_NAME_TAG", "Offset of a value field pointer along the Y axis"),
                    ("POINTER_Z_NAME_TAG", "Offset of a value field pointer along the Z axis"),
                    ("POINTER_STRING_NAME_TAG", "Name of the value a value field pointer refers to"),
                }),
                ("Costs and counts", 0xFFC08000, new[]
                {
                    ("RP_COST_POSITION", "Cost of one item"),
                    ("RP_COST_NET", "Net cost"),
                    ("RP_COST_TOTAL", "Total cost"),
                    ("RP_COUNT", "Number of items"),
                }),
                ("Dimensions", 0xFF0060C0, new[]
                {
                    ("RP_AREA", "Area"),
                    ("RP_WIDTH", "Width"),
                    ("RP_HEIGHT", "Height"),
                    ("RP_DIAMETER", "Diameter"),
                    ("RP_LENGTH", "Length"),
                    ("RP_AREA_MAX", "Largest area"),
                    ("RP_WIDTH_MAX", "Largest width"),
                    ("RP_HEIGHT_MAX", "Largest height"),
                    ("RP_DIAMETER_MAX", "Largest diameter"),
                    ("RP_LENGTH_MAX", "Largest length"),
                    ("RP_AREA_MIN", "Smallest area"),
                    ("RP_WIDTH_MIN", "Smallest width"),
                    ("RP_HEIGHT_MIN", "Smallest height"),
                    ("RP_DIAMETER_MIN", "Smallest diameter"),
                    ("RP_LENGTH_MIN", "Smallest length"),
                    ("RP_LENGTH_MIN_TOTAL", "Sum of the smallest lengths"),
                    ("RP_AREA_MIN_TOTAL", "Sum of the smallest areas"),
                    ("RP_VOLUME_MIN_TOTAL", "Sum of the smallest volumes"),
                    ("RP_LENGTH_MAX_TOTAL", "Sum of the largest lengths"),
                    ("RP_AREA_MAX_TOTAL", "Sum of the largest areas"),
                    ("RP_VOLUME_MAX_TOTAL", "Sum of the largest volumes"),
                }),
                ("Flow networks", 0xFF008060, new[]
                {
                    ("RP_AREA_IN", "Cross section at the inflow"),
                    ("RP_AREA_OUT_MAIN", "Cross section at the main outflow"),
                    ("RP_AREA_OUT_BRANCH", "Cross section at the branch outflow"),
                    ("RP_AREA_SUGGESTION", "Suggested cross section"),
                    ("RP_FLOW", "Flow"),
                    ("RP_SPEED", "Flow speed"),
                    ("RP_SPEED_IN", "Flow speed at the inflow"),
                    ("RP_SPEED_OUT_MAIN", "Flow speed at the main outflow"),
                    ("RP_SPEED_OUT_BRANCH", "Flow speed at the branch outflow"),
                    ("RP_PRESS_IN", "Pressure at the inflow"),
                    ("RP_PRESS_IN_MAIN", "Pressure at the main inflow"),
                    ("RP_PRESS_IN_BRANCH", "Pressure at the branch inflow"),
                    ("RP_PRESS_OUT", "Pressure at the outflow"),
                    ("RP_PRESS_OUT_MAIN", "Pressure at the main outflow"),
                    ("RP_PRESS_OUT_BRANCH", "Pressure at the branch outflow"),
                    ("RP_RES_CORRECTION", "Correction of the flow resistance"),
                }),
                ("Building elements", 0xFF9040A0, new[]
                {
                    ("RP_K_FOK", "Height of the upper edge of the finished floor"),
                    ("RP_K_FOK_ROH", "Height of the upper edge of the raw floor"),
                    ("RP_K_F_AXES", "Height of the floor axis"),
                    ("RP_K_DUK", "Height of the lower edge of the finished ceiling"),
                    ("RP_K_DUK_ROH", "Height of the lower edge of the raw ceiling"),
                    ("RP_K_D_AXES", "Height of the ceiling axis"),
                    ("RP_H_NET", "Net room height"),
                    ("RP_H_GROSS", "Gross room height"),
                    ("RP_H_AXES", "Room height between the axes"),
                    ("RP_L_PERIMETER", "Perimeter"),
                    ("RP_AREA_BGF", "Gross floor area"),
                    ("RP_AREA_NGF", "Net floor area"),
                    ("RP_AREA_NF", "Usable floor area"),
                    ("RP_AREA_AXES", "Floor area between the axes"),
                    ("RP_VOLUME_BRI", "Gross volume"),
                    ("RP_VOLUME_NRI", "Net volume"),
                    ("RP_VOLUME_NRI_NF", "Net volume of the usable floor area"),
                    ("RP_VOLUME_AXES", "Volume between the axes"),
                    ("RP_MATERIAL_COMPOSITE_D_OUT", "Thickness of a layered material on the outside"),
                    ("RP_MATERIAL_COMPOSITE_D_IN", "Thickness of a layered material on the inside"),
                    ("RP_ORIENTATION_HRZ", "Horizontal orientation"),
                }),
                ("Value tables", 0xFF408040, new[]
                {
                    ("RP_TABLE_POINTER", "Pointer into a value table"),
                }),
            };

            var result = new List<ParameterReservedNameRecord>();
            foreach (var group in groups)
            {
                result.Add(new ParameterReservedNameRecord(null, group.heading, group.color));
                foreach (var entry in group.names)
                    result.Add(new ParameterReservedNameRecord(entry.name, entry.definition, group.color));
            }
            return result;
        }
    }
}
