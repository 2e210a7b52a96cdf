namespace ComponentBuilder.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ComponentBuilder.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string LOGGER__PROJ_OUT_CL {
            get {
                return ResourceManager.GetString("LOGGER__PROJ_OUT_CL", resourceCulture);
            }
        }
        
        internal static string LOGGER_CALC_CALC {
            get {
                return ResourceManager.GetString("LOGGER_CALC_CALC", resourceCulture);
            }
        }

        internal static string LOGGER_CALC_COPY_NE {
            get {
                return ResourceManager.GetString("LOGGER_CALC_COPY_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_CALC_COPY_OK {
            get {
                return ResourceManager.GetString("LOGGER_CALC_COPY_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_CALC_DEL_NE {
            get {
                return ResourceManager.GetString("LOGGER_CALC_DEL_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_CALC_DEL_OK {
            get {
                return ResourceManager.GetString("LOGGER_CALC_DEL_OK", resourceCulture);
            }
        }

        internal static string LOGGER_CALC_EDIT {
            get {
                return ResourceManager.GetString("LOGGER_CALC_EDIT", resourceCulture);
            }
        }
        
        internal static string LOGGER_CALC_INP_NE {
            get {
                return ResourceManager.GetString("LOGGER_CALC_INP_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_CALC_INP_OK {
            get {
                return ResourceManager.GetString("LOGGER_CALC_INP_OK", resourceCulture);
            }
        }

        internal static string LOGGER_CALC_OUTP_NE {
            get {
                return ResourceManager.GetString("LOGGER_CALC_OUTP_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_CALC_OUTP_OK {
            get {
                return ResourceManager.GetString("LOGGER_CALC_OUTP_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_ASSIGN_SLOT {
            get {
                return ResourceManager.GetString("LOGGER_COMP_ASSIGN_SLOT", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_CALC_DEL {
            get {
                return ResourceManager.GetString("LOGGER_COMP_CALC_DEL", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_CALC_EDIT {
            get {
                return ResourceManager.GetString("LOGGER_COMP_CALC_EDIT", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_CALC_PI_GET_NE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_CALC_PI_GET_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_CALC_PI_GET_OK {
            get {
                return ResourceManager.GetString("LOGGER_COMP_CALC_PI_GET_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_CALC_PO_GET_NE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_CALC_PO_GET_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_CALC_PO_GET_OK {
            get {
                return ResourceManager.GetString("LOGGER_COMP_CALC_PO_GET_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_COPY_NE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_COPY_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_COPY_OK {
            get {
                return ResourceManager.GetString("LOGGER_COMP_COPY_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_DEL_M {
            get {
                return ResourceManager.GetString("LOGGER_COMP_DEL_M", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_DEL_NE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_DEL_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_DEL_OK {
            get {
                return ResourceManager.GetString("LOGGER_COMP_DEL_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_EDIT {
            get {
                return ResourceManager.GetString("LOGGER_COMP_EDIT", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_P_COPY {
            get {
                return ResourceManager.GetString("LOGGER_COMP_P_COPY", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_P_EDIT {
            get {
                return ResourceManager.GetString("LOGGER_COMP_P_EDIT", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_P_GET_NE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_P_GET_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_P_GET_OK {
            get {
                return ResourceManager.GetString("LOGGER_COMP_P_GET_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_REF_NE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_REF_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_REF_OK {
            get {
                return ResourceManager.GetString("LOGGER_COMP_REF_OK", resourceCulture);
            }
        }

        internal static string LOGGER_COMP_RELEASE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_RELEASE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_SUB_NE {
            get {
                return ResourceManager.GetString("LOGGER_COMP_SUB_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_SUB_OK {
            get {
                return ResourceManager.GetString("LOGGER_COMP_SUB_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_SUPERV {
            get {
                return ResourceManager.GetString("LOGGER_COMP_SUPERV", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP_SYMB {
            get {
                return ResourceManager.GetString("LOGGER_COMP_SYMB", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP2COMP_M_PICK_COMP {
            get {
                return ResourceManager.GetString("LOGGER_COMP2COMP_M_PICK_COMP", resourceCulture);
            }
        }
        
        internal static string LOGGER_COMP2WS_PICK_COMP {
            get {
                return ResourceManager.GetString("LOGGER_COMP2WS_PICK_COMP", resourceCulture);
            }
        }

        internal static string LOGGER_COMPCOMP_PICK_COMP {
            get {
                return ResourceManager.GetString("LOGGER_COMPCOMP_PICK_COMP", resourceCulture);
            }
        }

        internal static string LOGGER_EXCEL_MAPPING_OK {
            get {
                return ResourceManager.GetString("LOGGER_EXCEL_MAPPING_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_EXCEL_TOOL_COPY_OK {
            get {
                return ResourceManager.GetString("LOGGER_EXCEL_TOOL_COPY_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_EXCEL_TOOL_DEL_NE {
            get {
                return ResourceManager.GetString("LOGGER_EXCEL_TOOL_DEL_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_EXCEL_TOOL_DEL_OK {
            get {
                return ResourceManager.GetString("LOGGER_EXCEL_TOOL_DEL_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_EXCEL_TOOL_EDIT_OK {
            get {
                return ResourceManager.GetString("LOGGER_EXCEL_TOOL_EDIT_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_EXCEL_TOOL_NEW_OK {
            get {
                return ResourceManager.GetString("LOGGER_EXCEL_TOOL_NEW_OK", resourceCulture);
            }
        }

        internal static string LOGGER_GIT_PROJ_CLOSE_NE {
            get {
                return ResourceManager.GetString("LOGGER_GIT_PROJ_CLOSE_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_GIT_PROJ_OUT {
            get {
                return ResourceManager.GetString("LOGGER_GIT_PROJ_OUT", resourceCulture);
            }
        }
        
        internal static string LOGGER_GIT_PROJ_OUT_AS {
            get {
                return ResourceManager.GetString("LOGGER_GIT_PROJ_OUT_AS", resourceCulture);
            }
        }
        
        internal static string LOGGER_GIT_PROJ_UNLOCK {
            get {
                return ResourceManager.GetString("LOGGER_GIT_PROJ_UNLOCK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IMG_SET {
            get {
                return ResourceManager.GetString("LOGGER_IMG_SET", resourceCulture);
            }
        }

        internal static string LOGGER_IN_COMP_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_COMP_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_COMP_VIS_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_COMP_VIS_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_COMP_VIS_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_COMP_VIS_OK", resourceCulture);
            }
        }
                
        internal static string LOGGER_IN_COMPS_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_COMPS_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_COMPS_NWS_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_COMPS_NWS_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_COMPS_NWS_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_COMPS_NWS_OK", resourceCulture);
            }
        }

        internal static string LOGGER_IN_COMPS_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_COMPS_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_DPROJ_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_DPROJ_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_DPROJ_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_DPROJ_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_ET_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_ET_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_ET_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_ET_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_EXCELT_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_EXCELT_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_EXCELT_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_EXCELT_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_IMG_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_IMG_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_IMG_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_IMG_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_IMGS_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_IMGS_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_IMGS_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_IMGS_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_MV_EXCEL_TOOL_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_MV_EXCEL_TOOL_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_MV_EXCEL_TOOL_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_MV_EXCEL_TOOL_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_MV_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_MV_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_MV_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_MV_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_P_NE {
            get {
                return ResourceManager.GetString("LOGGER_IN_P_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_IN_P_OK {
            get {
                return ResourceManager.GetString("LOGGER_IN_P_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_NW_COPY_NE {
            get {
                return ResourceManager.GetString("LOGGER_NW_COPY_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_NW_COPY_OK {
            get {
                return ResourceManager.GetString("LOGGER_NW_COPY_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_NW_DEL_M {
            get {
                return ResourceManager.GetString("LOGGER_NW_DEL_M", resourceCulture);
            }
        }
        
        internal static string LOGGER_NW_NEW {
            get {
                return ResourceManager.GetString("LOGGER_NW_NEW", resourceCulture);
            }
        }
        
        internal static string LOGGER_NW_PICK_COMP {
            get {
                return ResourceManager.GetString("LOGGER_NW_PICK_COMP", resourceCulture);
            }
        }

        internal static string LOGGER_OUT_COMP_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_COMP_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_COMP_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_COMP_OK", resourceCulture);
            }
        }

        internal static string LOGGER_OUT_COMP_TO_CSV_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_COMP_TO_CSV_NE", resourceCulture);
            }
        }

        internal static string LOGGER_OUT_COMP_TO_CSV_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_COMP_TO_CSV_OK", resourceCulture);
            }
        }

        internal static string LOGGER_OUT_COMP_VIS_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_COMP_VIS_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_COMP_VIS_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_COMP_VIS_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_ET_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_ET_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_ET_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_ET_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_IMGS_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_IMGS_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_IMGS_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_IMGS_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_MV_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_MV_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_MV_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_MV_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_P_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_P_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_P_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_P_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_TO_SERVER_COMP_NE {
            get {
                return ResourceManager.GetString("LOGGER_OUT_TO_SERVER_COMP_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_OUT_TO_SERVER_COMP_OK {
            get {
                return ResourceManager.GetString("LOGGER_OUT_TO_SERVER_COMP_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_COPY_NE {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_COPY_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_COPY_OK {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_COPY_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_COUPLE {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_COUPLE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_DECOUPLE_OK {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_DECOUPLE_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_DEL_ALL_OK {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_DEL_ALL_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_DEL_NE {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_DEL_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_DEL_OK {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_DEL_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_EDIT {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_EDIT", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_MOVE_NE {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_MOVE_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PARAM_MOVE_OK {
            get {
                return ResourceManager.GetString("LOGGER_PARAM_MOVE_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_CLOSE_NE {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_CLOSE_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_CLOSE_OK {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_CLOSE_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_LOAD_NE {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_LOAD_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_LOAD_OK {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_LOAD_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_NEW_NE {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_NEW_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_NEW_OK {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_NEW_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_OPEN_NE {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_OPEN_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_OPEN_OK {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_OPEN_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_PROJ_SAVE_NE {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_SAVE_NE", resourceCulture);
            }
        }

        internal static string LOGGER_PROJ_SAVE_OK {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_SAVE_OK", resourceCulture);
            }
        }

        internal static string LOGGER_PROJ_UNLOAD_NE {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_UNLOAD_NE", resourceCulture);
            }
        }

        internal static string LOGGER_PROJ_UNLOAD_OK {
            get {
                return ResourceManager.GetString("LOGGER_PROJ_UNLOAD_OK", resourceCulture);
            }
        }

        internal static string LOGGER_VALUE_COPY_NE {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_COPY_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_COPY_OK {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_COPY_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_DEL_ALL {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_DEL_ALL", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_DEL_NE {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_DEL_NE", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_DEL_OK {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_DEL_OK", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_EDIT_F {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_EDIT_F", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_EDIT_T {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_EDIT_T", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_NEW_BT {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_NEW_BT", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_NEW_F {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_NEW_F", resourceCulture);
            }
        }
        
        internal static string LOGGER_VALUE_NEW_T {
            get {
                return ResourceManager.GetString("LOGGER_VALUE_NEW_T", resourceCulture);
            }
        }
    }
}
