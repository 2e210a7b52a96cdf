using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace ParameterStructure.EXCEL
{
    using ComponentFactory = ParameterStructure.Component.ComponentFactory;

    /// <summary>
    /// Manages the Excel tools of a project: creating, copying and removing them, and writing them to and reading them
    /// from the text of an Excel tool library file.
    /// </summary>
    public class ExcelToolFactory
    {
        /// <summary>
        /// The name given to new tools
        /// </summary>
        public const string DEFAULT_TOOL_NAME = "Excel Tool";

        /// <summary>
        /// The tools of the project
        /// </summary>
        public ObservableCollection<ExcelTool> RegisteredTools { get; } = new ObservableCollection<ExcelTool>();

        #region Tools

        /// <summary>
        /// Creates and registers a tool without rules
        /// </summary>
        public ExcelTool CreateEmpty()
        {
            var tool = new ExcelTool(DEFAULT_TOOL_NAME, string.Empty);
            this.RegisteredTools.Add(tool);
            return tool;
        }

        /// <summary>
        /// Creates and registers a copy of a tool (with copies of all its rules)
        /// </summary>
        /// <param name="original">The tool to copy</param>
        public ExcelTool CreateCopyOf(ExcelTool original)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));
            var tool = new ExcelTool(original);
            this.RegisteredTools.Add(tool);
            return tool;
        }

        /// <summary>
        /// Registers a tool, e.g. one that was read from a file
        /// </summary>
        public void RegisterTool(ExcelTool tool)
        {
            if (tool == null)
                throw new ArgumentNullException(nameof(tool));
            if (!this.RegisteredTools.Contains(tool))
                this.RegisteredTools.Add(tool);
        }

        /// <summary>
        /// Removes a tool from the project
        /// </summary>
        /// <returns>True when the tool was registered</returns>
        public bool RemoveExcelTool(ExcelTool tool)
        {
            return this.RegisteredTools.Remove(tool);
        }

        /// <summary>
        /// Removes all tools
        /// </summary>
        public void ClearRecord()
        {
            this.RegisteredTools.Clear();
        }

        /// <summary>
        /// Connects the output rules of all tools with their target parameters (after loading)
        /// </summary>
        /// <param name="componentFactory">The component factory of the project</param>
        public void RestoreDependencies(ComponentFactory componentFactory)
        {
            foreach (var tool in this.RegisteredTools)
                tool.RestoreDependencies(componentFactory);
        }

        #endregion

        #region Library files

        /// <summary>
        /// Writes all tools into the text of an Excel tool library file
        /// </summary>
        public StringBuilder Export()
        {
            var sb = new StringBuilder();
            ExcelToolSerializer.Write(this.RegisteredTools, sb);
            return sb;
        }

        /// <summary>
        /// Reads the tools from the text of an Excel tool library file (as written by <see cref="Export"/>) and
        /// registers them. Output rules keep the ids of their target parameters until <see cref="RestoreDependencies"/>
        /// is called.
        /// </summary>
        /// <param name="text">The file text</param>
        /// <exception cref="FormatException">When the text is no Excel tool library</exception>
        public List<ExcelTool> Import(string text)
        {
            var tools = ExcelToolSerializer.Read(text);
            foreach (var tool in tools)
                this.RegisterTool(tool);
            return tools;
        }

        #endregion
    }
}
