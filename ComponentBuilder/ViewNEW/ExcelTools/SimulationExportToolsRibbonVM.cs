using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.NetworkList;
using ComponentBuilder.ViewNEW.ValueFields;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.SpecializedExporters;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    /// <summary>
    /// Ribbon ViewModel for the simulation exports and the ratio transfer. Each command's enabled
    /// state follows the component, value-field and network selections in the main window.
    /// </summary>
    public class SimulationExportToolsRibbonVM : ServiceProviderVM
    {
        #region Construction

        private MainWindowVM mainWindowVM;

        /// <summary>
        /// Returns it the referended ModelInfo of the MainWindow is loaded and ready to be used.
        /// </summary>
        public bool HasProject => mainWindowVM.IsProjectOpen;

        /// <summary>
        /// Creates a new instance of the SimulationExportToolsRibbonVM, the ViewModel of the <see cref="SimulationExportToolsRibbon"/>
        /// </summary>
        /// <param name="mainWindowVM">The reference to the ViewModel of the main window. Mustn't be null</param>
        /// <param name="serviceProvider">The service provider, providing all needed services</param>
        public SimulationExportToolsRibbonVM(MainWindowVM mainWindowVM, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            this.mainWindowVM = mainWindowVM;
            // The same handler listens to all three lists, because the cooling export needs a
            // component, at least one value field and a network selected together.
            this.mainWindowVM.ComponentListVM.SelectionChanged += this.ValueFieldCompListNetworks_SelectionChanged;
            this.mainWindowVM.ValueFieldListVM.SelectionChanged += this.ValueFieldCompListNetworks_SelectionChanged;
            this.mainWindowVM.NetworkListVM.SelectionChanged += this.ValueFieldCompListNetworks_SelectionChanged;
            ExportCoolingForSimulationCommand = new LCommand(x => OnExportCoolingForSimulationCommand(), x => OnExportCoolingForSimulationCommand_CanExecute());
            ExportToIdaIceCommand = new LCommand(x => OnExportToIdaIceCommand(), c => OnExportToIdaIceCommand_CanExecute());
            ApplyRatioCommand = new LCommand(x => OnApplyRatioCommand(), x => OnApplyRatioCommand_CanExecute());
            // Apply-ratio depends only on the network selection, so it has its own handler on the
            // network list.
            this.mainWindowVM.NetworkListVM.SelectionChanged += NetworkListVM_SelectionChanged;

        }
        #endregion

        #region Display Controls

        /// <summary>
        /// The command to export as cooling data
        /// </summary>
        public LCommand ExportCoolingForSimulationCommand { get; private set; }

        /// <summary>
        /// The command to export as Ida ice schedule
        /// </summary>
        public LCommand ExportToIdaIceCommand { get; private set; }

        /// <summary>
        /// The command to apply ratio for valuefield in cooling network
        /// </summary>
        public LCommand ApplyRatioCommand { get; private set; }

        /// <summary>
        /// Updates the can execute status of the export cooling command
        /// </summary>
        /// <param name="sender">The sending object</param>
        /// <param name="e">Parameters</param>
        private void ValueFieldCompListNetworks_SelectionChanged(object sender, System.EventArgs e)
        {
            ExportCoolingForSimulationCommand.RaiseExecuteChanged();
            ExportToIdaIceCommand.RaiseExecuteChanged();
        }

        /// <summary>
        /// Export to cooling
        /// </summary>
        private void OnExportCoolingForSimulationCommand()
        {
            // Only the first selected component and the first selected network are used. Every
            // selected value field is passed on.
            ComponentListComponentVM comp = mainWindowVM.ComponentListVM.SelectedComponents.FirstOrDefault();
            List<ValueFieldListValueFieldVM> explicitVals = mainWindowVM.ValueFieldListVM.SelectedValueFields;
            NetworkListNetworkVM netw = mainWindowVM.NetworkListVM.SelectedNetworks.FirstOrDefault();


            // do nothing if ComponentListComponent has no ValueFields
            if (explicitVals != null && comp != null && netw != null)
            {
                List<MultiValueBigTable> tableValues = new List<MultiValueBigTable>();
                try
                {
                    // Every selected field must be a MultiValueBigTable. One field of another type
                    // makes the cast throw, and the export then stops silently with no message.
                    explicitVals.ForEach(x => tableValues.Add((MultiValueBigTable)x.Field));
                }
                catch (System.Exception)
                {
                    return;
                }
                // The folder is asked for before the network check. The user may pick a folder and
                // then still get an error message.
                var exportPath = this.ServiceProvider.GetService<ISelectFolderService>()?.SelectFolder(Lang.CM_EXPORTERS_SELECTFOLDERTITLE);

                // Export cancelled by used (dialog closed mith no result),
                if (exportPath == null)
                {
                    return;
                }

                //Check if there are no error in the network
                List<string> ErrorCooling = ExportForSimulation.CheckCoolingNetworkErros(netw.Network, comp.Component);
                if (ErrorCooling.Count > 0)
                {
                    this.ServiceProvider.GetService<IMessageService>().ShowMessage(Lang.CM_ERROR + ": " + ErrorCooling.FirstOrDefault(), Lang.CM_ERROR, MessageType.Error);
                    return;
                }

                //Export to cooling
                ExportForSimulation.Export(netw.Network, tableValues, comp.Component, exportPath);
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_EXPORTERS_COOLING_EXPORTERSUCCESS, exportPath.FullName), Lang.CM_SUCCESS, MessageType.Info);
            }
        }

        /// <summary>
        /// Checks if the Export Command can be executed currently
        /// </summary>
        /// <returns>Returns true if it can be executed</returns>
        private bool OnExportCoolingForSimulationCommand_CanExecute()
        {
            ComponentListComponentVM comp = mainWindowVM.ComponentListVM.SelectedComponents.FirstOrDefault<ComponentListComponentVM>();
            List<ValueFieldListValueFieldVM> explicitVals = mainWindowVM.ValueFieldListVM.SelectedValueFields;
            NetworkListNetworkVM netw = mainWindowVM.NetworkListVM.SelectedNetworks.FirstOrDefault();

            // At least one value field, a component and a network must be selected. This matches
            // the null checks in the execute method.
            if (explicitVals.Count > 0 && comp != null && netw != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Export the result of Ida ice
        /// </summary>
        private void OnExportToIdaIceCommand()
        {
            // Get export path
            var exportPath = this.ServiceProvider.GetService<IOpenFileService>()?.OpenFile(Lang.SIM_EXPORTIDAICE_SCHEDULE,
                                                            Lang.SIM_FILTER_IDM_FILES + "|" + Lang.SIM_FILTER_ALL_FILES);

            // Export cancelled by used (dialog closed mith no result),
            if (exportPath == null)
            {
                return;
            }
            // Get the valuefield of the Ida ice schedule in the component "Innere Last"
            var CalendarState = this.mainWindowVM.ComponentListVM.SelectedComponents.FirstOrDefault(c => c.Component.ContainedParameters.Any(p => p.Value.Name == "Innere Last"));
            if (CalendarState == null)
            {
                return;
            }
            // The same lookup is repeated here, so it cannot return null once the component above
            // has been found. Only the pointer chain after it can be empty.
            var multiValue = CalendarState.Component.ContainedParameters.FirstOrDefault(p => p.Value.Name == "Innere Last").Value.MultiValuePointer.ValueField;
            if (multiValue == null)
            {
                return;
            }
            // A value field that is not a big table becomes null here, and it is passed to the
            // error check as null.
            MultiValueBigTable calendarTable = multiValue as MultiValueBigTable;

            //Check if there are error in the Condition
            List<string> ErrorCooling = IdaIceExporter.CheckIdaIceExportForErrors(calendarTable);
            if (ErrorCooling.Count > 0)
            {
                this.ServiceProvider.GetService<IMessageService>()?.ShowMessage(ErrorCooling.FirstOrDefault(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, Lang.CM_ERROR, MessageType.Error);
                return;
            }

            //Export the result
            IdaIceExporter.ExportIdaIceSchedule(calendarTable, exportPath);
            this.ServiceProvider.GetService<IMessageService>()?.ShowMessage(string.Format(Lang.CM_COMP_IDAICEEXPORT_SCHEDULESUCCESS, exportPath.FullName), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, Lang.CM_SUCCESS, MessageType.Info);
        }

        /// <summary>
        /// Checks if the Export Command can be executed currently
        /// </summary>
        /// <returns>Returns true if it can be executed</returns>
        private bool OnExportToIdaIceCommand_CanExecute()
        {
            // The command stays disabled unless the first matching selected component has an
            // "Innere Last" parameter with a value field behind it.
            var CalendarState = this.mainWindowVM.ComponentListVM.SelectedComponents.FirstOrDefault(c => c.Component.ContainedParameters.Any(p => p.Value.Name == "Innere Last"));
            if (CalendarState == null)
            {
                return false;
            }

            if (CalendarState == null || CalendarState.Component.ContainedParameters == null ||
                CalendarState.Component.ContainedParameters.FirstOrDefault(p => p.Value.Name == "Innere Last").Value == null ||
                CalendarState.Component.ContainedParameters.FirstOrDefault(p => p.Value.Name == "Innere Last").Value.MultiValuePointer == null ||
                CalendarState.Component.ContainedParameters.FirstOrDefault(p => p.Value.Name == "Innere Last").Value.MultiValuePointer.ValueField == null)
                return false;
            return true;
        }

        /// <summary>
        /// Apply the repartition of the network, for a specific condition
        /// </summary>
        private void OnApplyRatioCommand()
        {
            // Check if the command can be executed
            if (!OnApplyRatioCommand_CanExecute())
            {
                return;
            }

            try
            {
                //Create a dialog for the user to select the multiValueTable
                SelectValueFieldDialogVM dialog_vm = new SelectValueFieldDialogVM(this.mainWindowVM.ProjectData.ValueManager, this.ServiceProvider);
                SelectValueFieldDialog dialog = new SelectValueFieldDialog(dialog_vm);
                if (dialog.ShowWindowDialog() == true)
                {
                    // Apply the ratio

                    if (dialog_vm.SelectedItem is MultiValueBigTable selectedValue)
                    {
                        // The can-execute check guarantees exactly one selected network, so
                        // First() cannot throw here.
                        var selectedNetwork = this.mainWindowVM.NetworkListVM.SelectedNetworks.First();
                        ApplyRatio(selectedNetwork.Network, selectedValue);
                    }
                }
            }
            catch (System.Exception exc) when (!System.Diagnostics.Debugger.IsAttached)
            {
                var errFile = SIMULTAN.Util.Exceptions.ExceptionToFileWriter.Write(exc);

                this.ServiceProvider.GetService<IMessageService>()?.ShowMessage(string.Format(SIMULTAN.Lang.CM_SIMULATION_RATIO_FAILED, errFile.FullName), SIMULTAN.Lang.CM_SIMULATION_RATIO_FAILED_TITLE, MessageType.Error);
            }
        }

        /// <summary>
        /// Checks if the Apply Ratio Command can be executed currently
        /// </summary>
        /// <returns>Returns true if it can be executed</returns>
        private bool OnApplyRatioCommand_CanExecute()
        {
            //check if only one Node selected
            if (this.mainWindowVM.NetworkListVM.SelectedNetworks.Count == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursively apply ratio of the component in a network, for a specific value
        /// </summary>
        /// <param name="network">The network to be considered</param>
        /// <param name="table">The condition ValueField containing the ratio values</param>
        private void ApplyRatio(FlowNetwork network, MultiValueBigTable table)
        {
            //Get the row of the network
            var condHeader = table.RowHeaders.FirstOrDefault(x => x.Name == network.Name);

            if (condHeader != null)
            {

                int convRow = table.RowHeaders.IndexOf(condHeader);
                //Browse all the outgoing edges of the start node
                foreach (var edge in network.ContainedNodes[network.NodeStart_ID].Edges_Out)
                {
                    var CompEnd = edge.End.Content;
                    var compStart = edge.Content;
                    var instance = edge.GetUpdatedInstance(true);

                    // The edge instance must already have an "Anteil" entry. The value is only
                    // replaced; no new entry is added.
                    if (CompEnd != null && compStart != null && instance != null &&
                        instance.InstanceParameterValuesPersistent.ContainsKey("Anteil"))
                    {
                        // Find the O-Nr for the component

                        var O_Nr = CompEnd.ContainedParameters.Values.FirstOrDefault(x => x.Name == "O-Nr");

                        if (O_Nr != null)
                        {
                            //Get the index of the column
                            var index = table.ColumnHeaders.FirstOrDefault(x => x.Name == O_Nr.TextValue);
                            // A component whose O-Nr matches no column header keeps its current
                            // share.
                            if (index != null)
                            {
                                var valueCol = table.ColumnHeaders.IndexOf(index);
                                instance.InstanceParameterValuesPersistent["Anteil"] = table[convRow, valueCol];
                            }
                        }
                    }
                }
            }
            //Do it for all the sub-networks
            foreach (var subNet in network.ContainedFlowNetworks)
            {
                ApplyRatio(subNet.Value, table);
            }
        }

        /// <summary>
        /// Updates the can execute status of the apply ratio command
        /// </summary>
        /// <param name="sender">The sending object</param>
        /// <param name="e">Parameters</param>
        private void NetworkListVM_SelectionChanged(object sender, System.EventArgs e)
        {
            ApplyRatioCommand.RaiseExecuteChanged();
        }
        #endregion
    }
}
