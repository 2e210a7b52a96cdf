using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using ParameterStructure.Parameter;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.Parameters
{
    class ReservedParametersDialogVM : BaseDockWidgetVM
    {
        #region Properties

        /// <summary>
        /// Data of the Reserved Parameters
        /// </summary>
        public List<ParameterReservedNameRecordVM> ReservedParameters { get; set; }

        /// <summary>
        /// A view on the reserved parameters
        /// </summary>
        public ICollectionView ReservedParametersView { get; private set; }

        #endregion

        public ReservedParametersDialogVM(List<ParameterReservedNameRecord> reservedParameters, IServicesProvider serviceProvider) : base("SelectValueFieldDialogNow", serviceProvider)
        {
            this.Title = "Reserved Parrrrrameters";

            // Prepare the Data of the reserved parameter
            this.ReservedParameters = new List<ParameterReservedNameRecordVM>();
            foreach (var item in reservedParameters)
            {
                // A null name is replaced with an empty string, so the grid and the clipboard
                // command never receive null.
                if (item.Name != null)
                {
                    this.ReservedParameters.Add(new ParameterReservedNameRecordVM(item.Name, item.Definition, item.PColor));
                }
                else
                {
                    this.ReservedParameters.Add(new ParameterReservedNameRecordVM("", item.Definition, item.PColor));
                }
            }

            // The grid binds to this default view and shows the Name and Definition of each
            // ParameterReservedNameRecordVM.
            this.ReservedParametersView = CollectionViewSource.GetDefaultView(this.ReservedParameters);

        }


    }

}
