/*
 * Wraps an ExcelTool for the ribbon's tool list, exposing its name and re-raising the tool's
 * property changes under the view model's own property names. A static translation table maps each
 * tool property to the view model properties to notify. Changes to properties not in the table are
 * ignored. Dispose detaches the handler while the object is not yet disposed.
 */
using ParameterStructure.EXCEL;
using SIMULTAN.UI;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    public class ExcelToolVM : ViewModelBase
    {
        public ExcelTool Tool { get; private set; }

        public string Name
        {
            get { return Tool.Name; }
        }

        public ExcelToolVM(ExcelTool tool) : base()
        {
            this.Tool = tool;
            Tool.PropertyChanged += Tool_PropertyChanged;
        }

        private void Tool_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> targets))
            {
                targets.ForEach(x => NotifyPropertyChanged(x));
            }
        }

        /// <summary>
        /// Key is the tool's property name and value lists the view model properties to raise; only
        /// Name is forwarded, which keeps the name-sorted tool list current.
        /// </summary>
        static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>
        {
            { nameof(ExcelTool.Name), new List<string> { nameof(ExcelToolVM.Name) } }
        };

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                Tool.PropertyChanged -= Tool_PropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
