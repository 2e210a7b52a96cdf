/*
 * Lists the reserved parameter keys that component and instance representations look up: their
 * parameter getters each take one member, and ParameterChangedEventHandler reports which member
 * changed. No values are assigned, so each member's underlying int is its position, starting at 0.
 */
namespace GeometryViewer.Util.Components
{
    /// <summary>
    /// Reserved names for creole parameters, that do not change between tools
    /// </summary>
    public enum ReservedNames
    {
        /// <summary>
        /// Values follow declaration order, so inserting or reordering members shifts the number of
        /// every later member; append new names at the end if the values may be stored as integers.
        /// </summary>
        POINTER_X_NAME_TAG,
        POINTER_Y_NAME_TAG,
        POINTER_Z_NAME_TAG,
        POINTER_STRING_NAME_TAG,
        RP_COST_POSITION,
        RP_COST_NET,
        RP_COST_TOTAL,
        RP_COUNT,
        RP_AREA,
        RP_WIDTH,
        RP_HEIGHT,
        RP_DIAMETER,
        RP_LENGTH,
        RP_AREA_MAX,
        RP_WIDTH_MAX,
        RP_HEIGHT_MAX,
        RP_DIAMETER_MAX,
        RP_LENGTH_MAX,
        RP_AREA_MIN,
        RP_WIDTH_MIN,
        RP_HEIGHT_MIN,
        RP_DIAMETER_MIN,
        RP_LENGTH_MIN,
        RP_LENGTH_MIN_TOTAL,
        RP_AREA_MIN_TOTAL,
        RP_VOLUME_MIN_TOTAL,
        RP_LENGTH_MAX_TOTAL,
        RP_AREA_MAX_TOTAL,
        RP_VOLUME_MAX_TOTAL,
        RP_AREA_IN,
        RP_AREA_OUT_MAIN,
        RP_AREA_OUT_BRANCH,
        RP_AREA_SUGGESTION,
        RP_FLOW,
        RP_SPEED,
        RP_SPEED_IN,
        RP_SPEED_OUT_MAIN,
        RP_SPEED_OUT_BRANCH,
        RP_PRESS_IN,
        RP_PRESS_IN_MAIN,
        RP_PRESS_IN_BRANCH,
        RP_PRESS_OUT,
        RP_PRESS_OUT_MAIN,
        RP_PRESS_OUT_BRANCH,
        RP_RES_CORRECTION,
        RP_K_FOK,
        RP_K_FOK_ROH,
        RP_K_F_AXES,
        RP_K_DUK,
        RP_K_DUK_ROH,
        RP_K_D_AXES,
        RP_H_NET,
        RP_H_GROSS,
        RP_H_AXES,
        RP_L_PERIMETER,
        RP_AREA_BGF,
        RP_AREA_NGF,
        RP_AREA_NF,
        RP_AREA_AXES,
        RP_VOLUME_BRI,
        RP_VOLUME_NRI,
        RP_VOLUME_NRI_NF,
        RP_VOLUME_AXES,
        RP_MATERIAL_COMPOSITE_D_OUT,
        RP_MATERIAL_COMPOSITE_D_IN,
        RP_ORIENTATION_HRZ,
        /// <summary>
        /// C# allows this trailing comma, so a new name can be appended below without editing this
        /// line.
        /// </summary>
        RP_TABLE_POINTER,
    }
}
