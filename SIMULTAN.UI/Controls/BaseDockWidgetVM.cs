using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// Base class for the view models of the widgets in the docking area (documents and tool panes)
    /// </summary>
    public abstract class BaseDockWidgetVM : ServiceProviderVM
    {
        /// <summary>
        /// Identifies the widget in the saved docking layout
        /// </summary>
        public string ContentId { get; }

        /// <summary>
        /// When true, <see cref="PropertyGroups"/> are shown in the property editor (<see cref="IPropertyEditorService"/>)
        /// </summary>
        public bool ShowProperties { get; }

        /// <summary>
        /// Gets or sets the title of the widget
        /// </summary>
        public string Title
        {
            get { return this.title; }
            set { this.title = value; this.NotifyPropertyChanged(nameof(Title)); }
        }
        private string title;

        /// <summary>
        /// Gets or sets whether the widget is closed (hidden)
        /// </summary>
        public bool IsClosed
        {
            get { return this.isClosed; }
            set
            {
                if (this.isClosed != value)
                {
                    this.isClosed = value;
                    this.NotifyPropertyChanged(nameof(IsClosed));
                }
            }
        }
        private bool isClosed = false;

        /// <summary>
        /// Gets or sets whether the widget has the focus. Setting it to true asks the docking area to activate the widget, also when it is true already.
        /// </summary>
        public bool IsFocused
        {
            get { return this.isFocused; }
            set
            {
                if (this.isFocused != value || value)
                {
                    this.isFocused = value;
                    this.NotifyPropertyChanged(nameof(IsFocused));
                }
            }
        }
        private bool isFocused = false;

        /// <summary>
        /// Gets or sets whether the widget is the active content of the docking area. Losing it clears <see cref="IsFocused"/>.
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
            set
            {
                if (this.isActive != value)
                {
                    this.isActive = value;
                    this.NotifyPropertyChanged(nameof(IsActive));
                    if (!value)
                        this.IsFocused = false;
                }
            }
        }
        private bool isActive = false;

        /// <summary>
        /// True when the widget can be opened again after it has been closed. Widgets that do not support this
        /// are disposed when they are closed.
        /// </summary>
        public bool SupportsReopen { get; protected set; } = false;

        /// <summary>
        /// Name of the pane the widget asks to be placed in. The docking areas have one tool pane each, so nothing reads it.
        /// </summary>
        public string PreferredPane { get; set; }

        /// <summary>
        /// When true (default), the property editor disposes the <see cref="PropertyGroups"/> once it shows other groups.
        /// Widgets that keep and dispose their groups themselves set this to false.
        /// </summary>
        public bool DisposePropertyGroups { get; set; } = true;

        /// <summary>
        /// The property groups of the current selection in the widget. Setting them shows them in the property editor
        /// when <see cref="ShowProperties"/> is true.
        /// </summary>
        public IReadOnlyCollection<PropertyItemsGroup> PropertyGroups
        {
            get { return this.propertyGroups; }
            set
            {
                this.propertyGroups = value;
                this.NotifyPropertyChanged(nameof(PropertyGroups));

                if (this.ShowProperties)
                {
                    var editor = this.ServiceProvider?.GetService<IPropertyEditorService>();
                    if (editor != null)
                    {
                        if (value == null)
                            editor.ClearItems();
                        else
                            editor.SetItems(value, this.DisposePropertyGroups);
                    }
                }
            }
        }
        private IReadOnlyCollection<PropertyItemsGroup> propertyGroups = null;

        /// <summary>
        /// Closes the widget: calls <see cref="OnClosing"/> and sets <see cref="IsClosed"/>
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Opens the widget again and gives it the focus
        /// </summary>
        public ICommand OpenCommand { get; }

        /// <param name="contentId">Identifies the widget in the docking layout</param>
        public BaseDockWidgetVM(string contentId, IServicesProvider servicesProvider)
            : this(contentId, true, servicesProvider) { }

        /// <param name="contentId">Identifies the widget in the docking layout</param>
        /// <param name="showProperties">When true, <see cref="PropertyGroups"/> are shown in the property editor</param>
        public BaseDockWidgetVM(string contentId, bool showProperties, IServicesProvider servicesProvider)
            : base(servicesProvider)
        {
            this.ContentId = contentId;
            this.ShowProperties = showProperties;

            this.CloseCommand = new LCommand(x =>
            {
                this.OnClosing();
                this.IsClosed = true;
            });
            this.OpenCommand = new LCommand(x =>
            {
                this.IsClosed = false;
                this.IsFocused = true;
            });
        }

        /// <summary>
        /// Called by <see cref="CloseCommand"/> before the widget is closed
        /// </summary>
        public virtual void OnClosing() { }

        /// <summary>
        /// Called when the tab of the widget becomes the active content of the docking area
        /// </summary>
        public virtual void OnTabSelected() { }
    }
}
