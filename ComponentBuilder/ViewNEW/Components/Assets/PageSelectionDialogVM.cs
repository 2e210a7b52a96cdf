using ComponentBuilder.ViewNEW.ProjectExplorer;
using ParameterStructure.Assets;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System.Windows.Media;

namespace ComponentBuilder.ViewNEW.Components.Assets
{
    /// <summary>
    /// VM for the page selection dialog
    /// </summary>
    public class PageSelectionDialogVM : ViewModelBase
    {
        private ResourceFileEntry resource;

        /// <summary>
        /// Remains -1 until Validate succeeds, so callers only see a real page after the dialog was
        /// accepted.
        /// </summary>
        private int page = -1;
        /// <summary>
        /// Selected page
        /// </summary>
        public int Page
        {
            get => page;
            set
            {
                page = value;
                NotifyPropertyChanged(nameof(Page));
            }
        }

        private string pageString = "";
        /// <summary>
        /// Page as string
        /// </summary>
        public string PageString
        {
            get => this.pageString;
            set
            {
                this.pageString = value;
                NotifyPropertyChanged(nameof(PageString));
            }
        }

        /// <summary>
        /// Starts as true so that no error text is shown before the first validation attempt.
        /// </summary>
        private bool isPageValid = true;
        /// <summary>
        /// Indicates if page is valid
        /// </summary>
        public bool IsPageValid
        {
            get => this.isPageValid;
            set
            {
                this.isPageValid = value;
                NotifyPropertyChanged(nameof(IsPageValid));
            }
        }

        private string errorText = "";
        /// <summary>
        /// Error Text
        /// </summary>
        public string ErrorText
        {
            get => this.errorText;
            set
            {
                this.errorText = value;
                NotifyPropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Icon for current file
        /// </summary>
        public ImageSource Icon { get => FileIconProvider.GetFileIcon(resource.CurrentFullPath, resource.Extension, IconSize.Large); }

        /// <summary>
        /// Creates a new VM
        /// </summary>
        /// <param name="resource"></param>
        public PageSelectionDialogVM(ResourceFileEntry resource)
        {
            this.resource = resource;
        }

        /// <summary>
        /// Validates the input
        /// </summary>
        /// <returns>True, if the input is valid</returns>
        public bool Validate()
        {
            //Parse page as uint
            int page = -1;
            // Non-numeric text, an empty string and negative numbers are all rejected; "0" is
            // accepted, "-1" and "abc" are not.
            if (int.TryParse(this.pageString, out page) && page >= 0)
            {
                // Page is written only on success, so a failed attempt keeps the previous value.
                this.Page = page;
                this.IsPageValid = true;
                ErrorText = "";
                return true;
            }
            else
            {
                this.IsPageValid = false;
                ErrorText = Lang.CM_SELECT_PAGE_NOT_A_NUMBER_ERROR;
                return false;
            }
        }
    }
}
