using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// View Model for <see cref="ParameterStructure.Values.MultiValueBigTable"/> Resizing
    /// </summary>
    public class MultiValueBigTableSizeDialogVM : ServiceProviderVM
    {
        int rows;
        int columns;

        int initRows;
        int initColumns;

        string errorText;

        /// <summary>
        /// The row count
        /// </summary>
        public int Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                NotifyPropertyChanged(nameof(Rows));
            }
        }

        /// <summary>
        /// The column count
        /// </summary>
        public int Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                NotifyPropertyChanged(nameof(Columns));
            }
        }

        /// <summary>
        /// The error message
        /// </summary>
        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                NotifyPropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Creates a new View Model
        /// </summary>
        /// <param name="columns">The initial column count</param>
        /// <param name="rows">The initial row count</param>
        /// <param name="serviceProvider">The service provider</param>
        public MultiValueBigTableSizeDialogVM(int columns, int rows, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            // Initial sizes are kept to detect shrinking, which loses data and needs confirmation.
            this.rows = rows;
            this.columns = columns;
            initRows = rows;
            initColumns = columns;
        }

        /// <summary>
        /// Validates this View Model
        /// </summary>
        /// <returns>True, if the view model valid</returns>
        public bool Validate()
        {
            ErrorText = null;

            // A table needs at least one row and one column.
            if (Rows <= 0 || Columns <= 0)
            {
                ErrorText = Lang.CM_TABLE_SIZE_GREATER_0;
                return false;
            }

            // Shrinking either dimension asks for confirmation; answering anything but Yes keeps
            // the dialog open.
            if (Rows < initRows || Columns < initColumns)
            {
                if (this.ServiceProvider.GetService<IMessageService>().ShowMessage(Lang.CM_TABLE_RESIZE_SMALLER_WARNING, MessageBoxButton.YesNo, MessageBoxResult.Yes, Lang.CM_TABLE_RESIZE_SMALLER_WARNING_TITLE, MessageType.Information) != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
