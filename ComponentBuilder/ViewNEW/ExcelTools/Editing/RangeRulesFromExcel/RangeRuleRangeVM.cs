/*
 * Wraps one Excel mapping for a tree view and splits its Point4D range into start column (X),
 * start row (Y), column count (Z) and row count (W), so each can be bound on its own. Each setter
 * rebuilds the whole Point4D with one component replaced and clamped to at least 1. The mapping's
 * change events are relayed under these property names until Dispose removes the handler.
 */
using ParameterStructure.EXCEL;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.RangeRulesFromExcel
{
    /// <summary>
    /// VM wrapper for <see cref="DataToExcelMapping"/>
    /// </summary>
    public class RangeRuleRangeVM : BaseTreeViewItemVM, IDisposable
    {
        /// <summary>
        /// A Range change could alter any of the four components, so all four are refreshed
        /// together.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { "Range", new List<string>(){ nameof(RangeRuleRangeVM.StartRow), nameof(RangeRuleRangeVM.StartColumn), nameof(RangeRuleRangeVM.ColumnCount), nameof(RangeRuleRangeVM.RowCount) } },
            { "SheetName", new List<string>(){ nameof(RangeRuleRangeVM.SheetName) } },
        };
        private bool isDisposed = false;

        /// <summary>
        /// The wrapped range mapping
        /// </summary>
        public DataToExcelMapping Mapping { get; }

        /// <summary>
        /// The name of the excel sheet
        /// </summary>
        public string SheetName
        {
            // When Mapping is null the getters return fixed values: an empty name, -1 for start
            // column, start row and row count, and 0 for column count.
            get { return this.Mapping == null ? string.Empty : this.Mapping.SheetName; }
            set { if (this.Mapping != null) this.Mapping.SheetName = value; }
        }

        public int StartColumn
        {
            get { return this.Mapping == null ? -1 : (int)this.Mapping.Range.X; }
            // E.g. setting 0 over range (4, 2, 3, 5) gives (1, 2, 3, 5); the other three
            // components are copied as they are.
            set { if (this.Mapping != null) this.Mapping.Range = new System.Windows.Media.Media3D.Point4D(Math.Max(1, value), this.Mapping.Range.Y, this.Mapping.Range.Z, this.Mapping.Range.W); }
        }

        public int StartRow
        {
            get { return this.Mapping == null ? -1 : (int)this.Mapping.Range.Y; }
            set { if (this.Mapping != null) this.Mapping.Range = new System.Windows.Media.Media3D.Point4D(this.Mapping.Range.X, Math.Max(1, value), this.Mapping.Range.Z, this.Mapping.Range.W); }
        }

        public int ColumnCount
        {
            get { return this.Mapping == null ? 0 : (int)this.Mapping.Range.Z; }
            set { if (this.Mapping != null) this.Mapping.Range = new System.Windows.Media.Media3D.Point4D(this.Mapping.Range.X, this.Mapping.Range.Y, Math.Max(1, value), this.Mapping.Range.W); }
        }

        public int RowCount
        {
            get { return this.Mapping == null ? -1 : (int)this.Mapping.Range.W; }
            set { if (this.Mapping != null) this.Mapping.Range = new System.Windows.Media.Media3D.Point4D(this.Mapping.Range.X, this.Mapping.Range.Y, this.Mapping.Range.Z, Math.Max(1, value)); }
        }

        /// <summary>
        /// Caption for the type filter. Is either bool or string.
        /// </summary>
        public string TypeCaption { get; }

        public RangeRuleRangeVM(DataToExcelMapping mapping, string typeCaption)
        {
            this.Mapping = mapping;
            this.TypeCaption = typeCaption;
            // The mapping's event holds this VM through the handler until Dispose unsubscribes.
            this.Mapping.PropertyChanged += this.Mapping_PropertyChanged;
        }

        private void Mapping_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Model names outside the table cause no notification.
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }

        #region Dispose
        public void Dispose()
        {
            // The flag makes repeated Dispose calls a no-op, so the handler is removed once.
            if (!this.isDisposed)
            {
                this.Mapping.PropertyChanged -= this.Mapping_PropertyChanged;
                this.isDisposed = true;
            }
        }
        #endregion
    }
}
