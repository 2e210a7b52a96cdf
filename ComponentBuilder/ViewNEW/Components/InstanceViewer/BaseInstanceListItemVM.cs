using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    /// <summary>
    /// Base View Model for the Components view model and corresponging geometric relations shown in the Instance viewer
    /// </summary>
    public abstract class BaseInstanceListItemVM : BaseTreeViewItemVM
    {
        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <param name="resultList">The result list.</param>
        public abstract void GetSelectedItems(List<BaseInstanceListItemVM> resultList);
        /// <summary>
        /// Gets the services provider.
        /// </summary>
        /// <value>
        /// The services provider.
        /// </value>
        public IServicesProvider ServiceProvider { get; }
        /// <summary>
        /// Gets or sets the instance viewer widget vm.
        /// </summary>
        /// <value>
        /// The instance viewer widget vm.
        /// </value>
        public InstanceViewerWidgetVM InstanceViewerWidgetVM {
            get;set;
         }
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseInstanceListItemVM" /> class.
        /// </summary>
        /// <param name="instanceViewerWidgetVM">The instance viewer widget vm.</param>
        /// <param name="serviceProvider">The service provider.</param>
        public BaseInstanceListItemVM(InstanceViewerWidgetVM instanceViewerWidgetVM,IServicesProvider serviceProvider)
        {
            // Only the services provider is required. The widget view model may be null and can be
            // set later.
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));

            this.ServiceProvider = serviceProvider;
            this.InstanceViewerWidgetVM = instanceViewerWidgetVM;
        }
    }
}
