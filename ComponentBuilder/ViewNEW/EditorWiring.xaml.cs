using System.Windows;

namespace ComponentBuilder.ViewNEW
{
    /// <summary>
    /// The editor templates of the property editor that properties name by key (see the EditorTemplate attribute).
    /// The main window merges this dictionary into its resources, so the property editor finds the templates there.
    /// </summary>
    public partial class EditorWiring : ResourceDictionary
    {
        /// <summary>
        /// Key of the read-only editor that shows a long text wrapped over several lines
        /// </summary>
        public const string EditorTemplate_String_Wrapping = nameof(EditorTemplate_String_Wrapping);

        /// <summary>
        /// Creates the dictionary with its templates
        /// </summary>
        public EditorWiring()
        {
            InitializeComponent();
        }
    }
}
