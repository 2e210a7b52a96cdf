/*
 * Runs an Excel tool against a set of components and writes the results back into the project as
 * big tables. ExecuteAsync first checks the workbook file and the tool's output rules. It then
 * maps the components onto the tool's input and hands the data to RunExcel, which connects to
 * Excel, writes every input range, runs the macro and reads back every output range. The values
 * read back go into multi-value big tables, which replace tables from an earlier run when
 * overrideData is set and are created new otherwise; unmapping rules then copy them onto component
 * parameters. Every data replacement or table creation goes to the UI thread through the stored
 * dispatcher.
 */
using EXCELImportExport;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN.Util.Files;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using ComponentBuilder.ViewNEW.MainWindowContent;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    /// <summary>
    /// The only state kept between runs is the Excel connection, which is created on demand and
    /// then reused.
    /// </summary>
    public class ExcelToolExecutor
    {
        private MainWindowVM window;
        private ExcelTool tool;
        private MultiValueFactory multiValueFactory;
        private ComponentFactory componentFactory;
        private SIMULTAN.UI.Services.IServicesProvider serviceProvider;
        private System.Windows.Threading.Dispatcher dispatcher;

        /// <summary>
        /// May be null after construction; RunExcel then creates one and also hands it to the main
        /// window.
        /// </summary>
        private ExcelConnector excelConnector;

        public ExcelToolExecutor(ExcelTool tool, ComponentFactory componentFactory, MultiValueFactory multiValueFactory,
            SIMULTAN.UI.Services.IServicesProvider serviceProvider, MainWindowVM mainWindow, System.Windows.Threading.Dispatcher dispatcher,
            ExcelConnector connector)
        {
            this.window = mainWindow;
            this.tool = tool;
            this.serviceProvider = serviceProvider;
            this.componentFactory = componentFactory;
            this.multiValueFactory = multiValueFactory;
            this.dispatcher = dispatcher;
            this.excelConnector = connector;
        }

        /// <summary>
        /// Runs synchronously on the calling thread. Each failed check shows a message and returns
        /// before Excel is touched. Results are imported in two independent phases, range tables
        /// and then unmapping rules, each with its own catch, so a failure in the first still lets
        /// the second run.
        /// </summary>
        public void ExecuteAsync(FileInfo excelFile, List<Component> components, bool overrideData = false)
        {
            //check if excel file is free
            if (FileSystemNavigation.IsFileLocked(excelFile))
            {
                serviceProvider.GetService<IMessageService>()?.ShowMessage(SIMULTAN.Lang.CM_EXCEL_FILE_IN_USE,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, SIMULTAN.Lang.CM_EXCEL_FILE_IN_USE_TITLE);
                return;
            }

            // Output range rules come in pairs: the even index holds the text rule and the
            // following odd index the numeric rule, so an odd count cannot be paired.
            if (tool.OutputRangeRules.Count % 2 != 0)
            {
                serviceProvider.GetService<IMessageService>()?.ShowMessage(
                        string.Format(SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED, SIMULTAN.Lang.CM_EXCELTOOL_ERROR_OUTPUT_RULE_WRONG_NUMBER), SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED_TITLE);
                return;
            }
            //Check if the output rules fit together
            for (int i = 0; i < tool.OutputRangeRules.Count; i += 2)
            {
                var data = tool.OutputRangeRules[i];
                // Both rules of a pair must have the same Z value in their ranges; the first
                // mismatching pair aborts the run.
                if (data.Key.Range.Z != tool.OutputRangeRules[i + 1].Key.Range.Z)
                {
                    serviceProvider.GetService<IMessageService>()?.ShowMessage(
                        string.Format(SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED, SIMULTAN.Lang.CM_EXCELTOOL_ERROR_OUTPUT_RULE_NOT_MATCHING_COLUMNS), SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED_TITLE);
                    return;
                }
            }

            //check the types of the output rules
            Type[] requiredTypes = new Type[]
            {
                typeof(string),
                typeof(double)
            };
            // Collects one message per wrong rule instead of stopping at the first. Example: with
            // four rules where the rule at index 2 is double, i % 2 is 0, so string is required
            // and the message reports rule 3 (one-based).
            string ruleError = "";
            for (int i = 0; i < tool.OutputRangeRules.Count; i++)
            {
                var data = tool.OutputRangeRules[i];
                if ((data.Value) != requiredTypes[i % 2])
                {
                    ruleError += string.Format(SIMULTAN.Lang.CM_EXCELTOOL_ERROR_WRONG_OUTPUT_RULE_TYPE, i + 1, requiredTypes[i % 2]);
                }
            }
            if (!string.IsNullOrEmpty(ruleError))
            {
                serviceProvider.GetService<IMessageService>()?.ShowMessage(
                    string.Format(SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED, ruleError), SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED_TITLE);
                return;
            }

            //Check if all output rules have a mapping target
            var unmappingMissingTarget = tool.OutputRules.Where(x => !x.UnmapByFilter && x.TargetParameter == null).ToList();
            // Rules flagged UnmapByFilter may lack a target parameter; every other rule needs one,
            // and all offenders are listed by node name in a single message.
            if (unmappingMissingTarget.Count > 0)
            {
                string msg = string.Format(SIMULTAN.Lang.CM_EXCELTOOL_MISSING_TARGET_ERROR, string.Join(",", unmappingMissingTarget.Select(x => x.NodeName)));
                serviceProvider.GetService<IMessageService>()?.ShowMessage(
                    string.Format(SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED, msg), SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED_TITLE);
                return;
            }

            //Get Mappings
            var mapping = GetMappings(components);
            ExcelMappingTrace exportInfo = null;
            //Map Onto Tool
            var mappings = tool.MapToInput(mapping, out exportInfo);

            //Call excel
            var excelRun = RunExcel(excelFile, mappings);
            // RunExcel catches its own exceptions, so any failure arrives here as IsSuccess false
            // with the error text.
            if (!excelRun.IsSuccess)
            {
                serviceProvider.GetService<IMessageService>()?.ShowMessage(
                    string.Format(SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED, excelRun.ErrorText), SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED_TITLE);
                return;
            }

            //Import Results back into the project
            //rangeResults
            try
            {
                // Each entry holds the text rule, the numeric rule, the text rows and the numeric
                // rows of one output pair, in the order of tool.OutputRangeRules.
                foreach (var data in excelRun.DataToExcelResults)
                {
                    bool usingExistingMV = false;

                    //Get index of the "active" table
                    int fromIndex = tool.OutputRangeRules.IndexOf(tool.OutputRangeRules.First(x => x.Key == data.Item2));

                    // fromIndex is the position of the pair's numeric rule (Item2), so the first
                    // pair gives 1 and the second 3. Nothing is imported for a pair when either
                    // its text rows or its numeric rows came back empty.
                    if (data.Item3.Count > 0 && data.Item4.Count > 0)
                    {
                        //First create the new MultiValue, then check if it was created earlier
                        List<MultiValueBigTableHeader> columnHeaders = new List<MultiValueBigTableHeader>(data.Item3.Count);
                        for (int i = 0; i < data.Item3[0].Count; i++)
                        {
                            // Text row 0 gives the column names, and text row 1, if present, gives
                            // their units; otherwise a default unit is used. The column count
                            // follows row 0, so a shorter unit row throws and ends this phase in
                            // the catch below.
                            string unit = data.Item3.Count >= 2 ? data.Item3[1][i] : SIMULTAN.Lang.CM_MBT_NEW_COLUMN_UNIT;
                            columnHeaders.Add(new MultiValueBigTableHeader(data.Item3[0][i], unit));
                        }

                        //check if the mv exists
                        if (overrideData)
                        {
                            //Get name of the "active" table
                            string dynamicName = string.Format(SIMULTAN.Lang.CM_EXCELTOOLS_GENERATED_RANGE_TABLE_FORMAT, fromIndex, "");
                            // The name built with an empty second argument serves as a StartsWith
                            // prefix. It matches a big table generated earlier for the same rule
                            // index, whatever was formatted after it, and the first match in the
                            // value record wins.
                            var existingMV = multiValueFactory.ValueRecord.FirstOrDefault(x => x is MultiValueBigTable && x.Name.StartsWith(dynamicName)) as MultiValueBigTable;
                            if (existingMV != null)
                            {
                                //If the updated excel file already has a new range, then modify the general table and dynamic name
                                dynamicName = string.Format(SIMULTAN.Lang.CM_EXCELTOOLS_GENERATED_RANGE_TABLE_FORMAT, fromIndex, DateTime.Now);
                                // The table is renamed with the current time to show it was
                                // updated; the rename runs on the calling thread, and only
                                // ReplaceData goes through the dispatcher.
                                existingMV.Name = dynamicName;

                                // Rows get default names numbered from 0 by their position in the
                                // numeric rows.
                                var rowHeaders = data.Item4.Select((x, xi) => new MultiValueBigTableHeader(string.Format(SIMULTAN.Lang.CM_MBT_DEFAULT_ROW_FORMAT, xi), SIMULTAN.Lang.CM_MV_DEFAULT_UNIT))
                                    .ToList();
                                // Invoke blocks until the UI thread has replaced the data, so the
                                // next result is handled only after this one is stored.
                                dispatcher.Invoke(() => existingMV.ReplaceData(columnHeaders, rowHeaders, data.Item4));

                                usingExistingMV = true;
                            }
                        }

                        //Create new MV if none existed or if we do not want to overwrite them
                        if (!usingExistingMV)
                        {
                            if (data.Item3.Count > 0 && data.Item4.Count > 0)
                            {
                                string dynamicName = string.Format(SIMULTAN.Lang.CM_EXCELTOOLS_GENERATED_RANGE_TABLE_FORMAT, fromIndex, DateTime.Now);

                                // A new table always gets a timestamped name, so with overrideData
                                // false each run adds another table for the same rule.
                                dispatcher.Invoke(() => multiValueFactory.CreateBigTable(window.CurrentProject, dynamicName, 
                                    SIMULTAN.Lang.CM_MV_DEFAULT_UNIT, SIMULTAN.Lang.CM_MV_DEFAULT_UNIT, columnHeaders,
                                    columnValues: data.Item4));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception to a file and reports a read failure, but the method then
                // goes on with the unmapping phase.
                SIMULTAN.Util.Exceptions.ExceptionToFileWriter.Write(ex);

                serviceProvider.GetService<IMessageService>()?.ShowMessage(
                    string.Format(SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED, SIMULTAN.Lang.CM_EXCELTOOL_RANGE_READ_FAILED), SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED_TITLE);
            }

            //unmapping Rules
            try
            {
                // Maps each Excel range to the table built from it, so rules that read the same
                // ExcelData share one table and only the first of them builds or replaces it.
                Dictionary<DataToExcelMapping, MultiValueBigTable> createdExcelData = new Dictionary<DataToExcelMapping, MultiValueBigTable>();
                foreach (var data in excelRun.UnmappingResults)
                {
                    MultiValueBigTable table = null;
                    //Create the mv's or reuse if already created
                    if (!createdExcelData.TryGetValue(data.Item1.ExcelData, out table))
                    {
                        //Create new data
                        List<MultiValueBigTableHeader> columnHeaders = new List<MultiValueBigTableHeader>(data.Item2.Count);
                        // A range in the first two rows has no header rows above it, so its
                        // columns are counted in the values and get default names.
                        for (int i = 0; i < (data.Item2.Count > 0 ? data.Item2[0].Count : data.Item3.FirstOrDefault()?.Count ?? 0); i++)
                        {
                            // Example: text rows [[a, b]] give columns a and b with the default
                            // unit. With no text rows and numeric rows two wide, the two columns
                            // get the default header format filled with 1 and 2.
                            string unit = data.Item2.Count >= 2 ? data.Item2[1][i] : SIMULTAN.Lang.CM_MBT_NEW_COLUMN_UNIT;
                            columnHeaders.Add(new MultiValueBigTableHeader(data.Item2.Count > 0 ? data.Item2[0][i] : string.Format(SIMULTAN.Lang.CM_MV_NEW_MVBT_COLUMN_HEADER_FORMAT, i + 1), unit));
                        }

                        //Check if we can write into existing data
                        bool usingExistingMV = false;
                        // When overriding, the table to reuse is the big table already pointed to
                        // by the first unmapping target that has one; it is not searched by name.
                        if (overrideData)
                        {
                            // search in components to see if there already is a value
                            var firstTarget = data.Item1.UnmappingTargets(componentFactory).FirstOrDefault(x => x.MultiValuePointer != null && x.MultiValuePointer.ValueField is MultiValueBigTable);
                            if (firstTarget != null)
                            {
                                var existingMV = firstTarget.MultiValuePointer.ValueField as MultiValueBigTable;

                                //Change the generated to indicate that update happend
                                string dynamicName = string.Format(SIMULTAN.Lang.CM_EXCELTOOLS_GENERATED_UNMAPPING_TABLE_FORMAT, tool.Name, data.Item1.NodeName, DateTime.Now);
                                // The new name is built from the tool name, the node name and the
                                // current time.
                                existingMV.Name = dynamicName;

                                var rowHeaders = data.Item3.Select((x, xi) => new MultiValueBigTableHeader(string.Format(SIMULTAN.Lang.CM_MBT_DEFAULT_ROW_FORMAT, xi), SIMULTAN.Lang.CM_MV_DEFAULT_UNIT))
                                    .ToList();
                                dispatcher.Invoke(() => existingMV.ReplaceData(columnHeaders, rowHeaders, data.Item3));

                                // Recorded so that later rules on the same ExcelData reuse this
                                // table without replacing its data again.
                                createdExcelData.Add(data.Item1.ExcelData, existingMV);
                                table = existingMV;

                                usingExistingMV = true;
                            }
                        }

                        //Create new MV if none existed or if we do not want to overwrite them
                        if (!usingExistingMV && data.Item3.Count > 0)
                        {
                            string dynamicName = string.Format(SIMULTAN.Lang.CM_EXCELTOOLS_GENERATED_UNMAPPING_TABLE_FORMAT, tool.Name, data.Item1.NodeName, DateTime.Now);
                            // table is assigned inside the lambda; Invoke is synchronous, so it
                            // holds the new table when it is added to the dictionary. With no
                            // numeric rows nothing is created, and table stays null when passed to
                            // ApplyUnmapping.
                            dispatcher.Invoke(() => table = multiValueFactory.CreateBigTable(window.CurrentProject,
                                dynamicName, SIMULTAN.Lang.CM_MV_DEFAULT_UNIT, SIMULTAN.Lang.CM_MV_DEFAULT_UNIT,
                                columnHeaders,
                                columnValues: data.Item3));
                            createdExcelData.Add(data.Item1.ExcelData, table);
                        }
                    }
                    //Do the actual unmapping
                    data.Item1.ApplyUnmapping(table, componentFactory);
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining unmapping rules, while rules already applied
                // keep their effect.
                SIMULTAN.Util.Exceptions.ExceptionToFileWriter.Write(e);

                serviceProvider.GetService<IMessageService>()?.ShowMessage(
                    string.Format(SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED, SIMULTAN.Lang.CM_EXCELTOOL_UNMAPPING_FAILED), SIMULTAN.Lang.CM_EXCEL_TOOL_FAILED_TITLE);
            }

            // BeginInvoke queues the activation of the main window without waiting for it.
            dispatcher.BeginInvoke(new Action(() =>
            {
                window.Window.Activate();
            }));

        }

        /// <summary>
        /// Gets the mapping target for each component based on its system type
        /// </summary>
        private List<KeyValuePair<Component, ExcelMappingNode>> GetMappings(List<Component> components)
        {
            List<KeyValuePair<Component, ExcelMappingNode>> mapping = new List<KeyValuePair<Component, ExcelMappingNode>>();

            // Only the first item of the tool's result is used; each display pairs a component
            // with the rule selected for it, kept in the order the tool returns them.
            var maps = tool.GetMappings(components, tool.MaxLevel, tool.MaxRefLevel, long.MaxValue).Item1;
            foreach (Component2ExcelMappingDisplay display in maps)
            {
                mapping.Add(new KeyValuePair<Component, ExcelMappingNode>(display.MappedComponent, display.SelectedRule));
            }

            return mapping;
        }

        /// <summary>
        /// The result of RunExcel: the two result lists are filled only on success, where ErrorText
        /// is null, while a failure carries the message shown to the user.
        /// </summary>
        private class RunTaskResult
        {
            public string ErrorText { get; set; } = "";

            public RunTaskResult(bool success, string errorText)
            {
                IsSuccess = success;
                ErrorText = errorText;
            }
            public bool IsSuccess { get; set; }

            /// <summary>
            /// One entry per output pair: text rule, numeric rule, text rows, numeric rows.
            /// </summary>
            public List<(DataToExcelMapping, DataToExcelMapping, List<List<string>>, List<List<double>>)> DataToExcelResults;

            /// <summary>
            /// One entry per output rule: the rule, its text rows and its numeric rows.
            /// </summary>
            public List<(ExcelUnmappingRule, List<List<string>>, List<List<double>>)> UnmappingResults;
        }
        /// <summary>
        /// Connects to the workbook, sends every input range, runs the tool's macro and reads all
        /// outputs, in that order, because the reads need the macro to have run. Every failure,
        /// including any exception, comes back as a failed result and is not thrown.
        /// </summary>
        private RunTaskResult RunExcel(FileInfo file, List<DataToExcelMapping> mappings)
        {
            try
            {
                //Check if there is a connection
                if (excelConnector is null)
                {
                    // Created on first use and also stored on the main window, so the window holds
                    // the same connection.
                    excelConnector = new ExcelConnector();
                    window.ExcelHandle = excelConnector;
                }
                //Check the connection setup and give the macro correct work book
                var workSheets = mappings.Select(x => x.SheetName).Distinct().ToList();

                // Only the distinct sheets named by the input mappings are requested. Missing ones
                // are listed one per line in the error, and a failure with none missing gets a
                // generic message.
                var (success, missingSheets) = excelConnector.EstablishConnectionTo(file, workSheets);
                if (!success)
                {
                    string error;
                    if (missingSheets.Count > 0)
                    {
                        error = SIMULTAN.Lang.CM_EXCELTOOLS_ERROR_MISSING_SHEETS;
                        missingSheets.ForEach(x => error += "\n" + x);
                        return new RunTaskResult(false, error);
                    }
                    else
                    {
                        return new RunTaskResult(false, SIMULTAN.Lang.CM_EXCELTOOLS_ERROR_UNKNOWN_CONNECT);
                    }
                }

                //check if macro exists
                if (!excelConnector.MacroExists(tool.MacroName))
                {
                    // The macro must exist in the connected workbook before any data is written.
                    return new RunTaskResult(false, SIMULTAN.Lang.CM_EXCELTOOLS_ERROR_MACRO_NOT_FOUND);
                }

                //Load data into excel
                foreach (var m in mappings)
                {

                    string result = null;
                    // Text data is sent when both kinds are set, and a mapping with neither is
                    // skipped. A non-empty result string from a send counts as an error and stops
                    // before the macro runs.
                    if (m.TextData != null)
                        excelConnector.SendRangeToExcel(m.SheetName, m.TextData, true,
                            out result, (int)m.Range.X, (int)m.Range.Y);
                    else if (m.NumericData != null)
                        excelConnector.SendRangeToExcel(m.SheetName, m.NumericData, true,
                            out result, (int)m.Range.X, (int)m.Range.Y);

                    if (!string.IsNullOrEmpty(result))
                    {
                        return new RunTaskResult(false, string.Format(SIMULTAN.Lang.CM_EXCELTOOL_ERROR_WHILE_SENDING, result));
                    }
                }

                //Execute macro
                excelConnector.ExecuteMacro(tool.MacroName);

                //Read back output
                var missingWorkSheets = new List<string>();
                // Output sheets are checked after the macro has run, so a sheet named by several
                // rules is listed once per rule.
                foreach (var o in tool.OutputRangeRules)
                    if (!excelConnector.HasWorkSheet(o.Key.SheetName))
                        missingWorkSheets.Add(o.Key.SheetName);
                foreach (var o in tool.OutputRules)
                    if (!excelConnector.HasWorkSheet(o.ExcelData.SheetName))
                        missingWorkSheets.Add(o.ExcelData.SheetName);
                if (missingWorkSheets.Count > 0)
                {
                    string error = SIMULTAN.Lang.CM_EXCELTOOLS_ERROR_MISSING_OUTPUT_SHEETS;
                    missingWorkSheets.ForEach(x => error += "\n" + x);
                    return new RunTaskResult(false, error);
                }

                var dataToExcelResults = new List<(DataToExcelMapping, DataToExcelMapping, List<List<string>>, List<List<double>>)>();
                for (int i = 0; i < tool.OutputRangeRules.Count; i += 2)
                {
                    var textRule = tool.OutputRangeRules[i];
                    var numericRule = tool.OutputRangeRules[i + 1];

                    // The numeric rule is passed first and the text rule second; Item1 of the
                    // result holds the text rows and Item2 the numeric rows.
                    var resultPair = ExcelCalls.RetrieveTableValues(excelConnector, numericRule.Key, textRule.Key);

                    dataToExcelResults.Add((textRule.Key, numericRule.Key, resultPair.Item1, resultPair.Item2));
                }

                var unmappingResults = new List<(ExcelUnmappingRule, List<List<string>>, List<List<double>>)>();
                for (int i = 0; i < tool.OutputRules.Count; i++)
                {
                    var outputRule = tool.OutputRules[i];
                    // Output rules read a single range and pass no separate text rule.
                    var resultPair = ExcelCalls.RetrieveTableValues(excelConnector, outputRule.ExcelData, null);
                    unmappingResults.Add((outputRule, resultPair.Item1, resultPair.Item2));
                }


                return new RunTaskResult(true, null)
                {
                    DataToExcelResults = dataToExcelResults,
                    UnmappingResults = unmappingResults
                };
            }
            catch (Exception e)
            {
                // Only the exception message is returned; the exception itself is not logged here.
                return new RunTaskResult(false, e.Message);
            }
        }
    }
}
