/*
 * Holds the settings that a CSV import or export dialog binds to: the file name and path, the
 * field delimiter, the decimal separator, and four flags for whether rows and columns carry
 * headers and units. Each setter stores the value and then raises a property-changed notification
 * through the base view model, so bound controls refresh. The constructor sets the defaults
 * through those same setters: a semicolon delimiter, a point as decimal separator, row and column
 * headers on, and units off.
 */
using System;
using SIMULTAN.UI;
using ParameterStructure.Values;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    public class CSVExpImpSettingsDialogVM : ViewModelBase
    {
        string filename, filepath, delimiter, decimalseparator;
        bool rowheaders, columnheaders, columnunits, rowunits;

        public string FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                NotifyPropertyChanged(nameof(FileName));
            }
        }
        public string FilePath
        {
            get { return filepath; }
            set
            {
                filepath = value;
                NotifyPropertyChanged(nameof(FilePath));
            }
        }
        public string Delimiter
        {
            get { return delimiter; }
            set
            {
                // Surrounding whitespace is trimmed before storing, so " ; " becomes ";". A null
                // value throws because Trim is called on it.
                delimiter = value.Trim();
                NotifyPropertyChanged(nameof(Delimiter));
            }
        }
        public string DecimalSeparator
        {
            get { return decimalseparator; }
            set
            {
                // Trimmed in the same way as Delimiter, so " , " is stored as ",".
                decimalseparator = value.Trim();
                NotifyPropertyChanged(nameof(DecimalSeparator));
            }
        }
        public bool RowHeaders
        {
            get { return rowheaders; }
            set
            {
                rowheaders = value;
                NotifyPropertyChanged(nameof(RowHeaders));
            }
        }
        public bool ColumnHeaders
        {
            get { return columnheaders; }
            set
            {
                columnheaders = value;
                NotifyPropertyChanged(nameof(ColumnHeaders));
            }
        }
        public bool ColumnUnits
        {
            get { return columnunits; }
            set
            {
                columnunits = value;
                NotifyPropertyChanged(nameof(ColumnUnits));
            }
        }
        public bool RowUnits
        {
            get { return rowunits; }
            set
            {
                rowunits = value;
                NotifyPropertyChanged(nameof(RowUnits));
            }
        }

        public CSVExpImpSettingsDialogVM()
        {
            // The name and the path both start as the same localized no-file text.
            FileName = SIMULTAN.Lang.CM_VALUEFIELDS_CSVIMPORTEXPORT_NOFILE;
            FilePath = SIMULTAN.Lang.CM_VALUEFIELDS_CSVIMPORTEXPORT_NOFILE;
            Delimiter = ";";
            DecimalSeparator = ".";
            RowHeaders = true;
            ColumnHeaders = true;
            ColumnUnits = false;
            RowUnits = false;
        }

    }
}
