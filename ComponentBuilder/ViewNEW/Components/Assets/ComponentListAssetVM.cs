using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ComponentBuilder.ViewNEW.ProjectExplorer;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Asset = ParameterStructure.Assets.Asset;

namespace ComponentBuilder.ViewNEW.Components.Assets
{
    /// <summary>
    /// A item in the component list acting as container for a asset
    /// </summary>
    public class ComponentListAssetVM : BaseComponentListVM
    {
        /// <summary>
        /// Kept so the handler attached to the resource's PropertyChanged can be detached again in
        /// Dispose.
        /// </summary>
        private Asset asset;
        private AssetManager assetManager;
        private ComponentListComponentVM componentVM;
        private ImageSource icon;

        /// <summary>
        /// The asset resource whose view this container holds. Shortcut overriding the DataContext to expose it
        /// </summary>
        public ResourceEntry Resource { get { return asset.Resource; } }

        /// <summary>
        /// The asset whose view this container holds
        /// </summary>
        public Asset Asset { get { return asset; } }

        /// <summary>
        /// An icon for this asset
        /// </summary>
        public ImageSource Icon { get { return icon; } private set { icon = value; NotifyPropertyChanged(nameof(Icon)); } }

        /// <summary>
        /// displayed Text in the List
        /// </summary>
        public string Text
        {
            get
            {
                // A missing resource yields an empty label rather than an exception, so the list
                // can still render the item.
                if (Resource == null) return string.Empty;
                // Only pdf assets with a contained object id get the page-aware format; any other
                // extension, or a pdf with an empty id, falls back to the plain name.
                if (assetManager.GetFileExtension(Resource.Key) == "pdf" &&
                    !(string.IsNullOrEmpty(asset.ContainedObjectId)))
                {
                    return string.Format(Lang.CM_ASSET_PDF_FORMAT,
                        Resource.Name, asset.ContainedObjectId);
                }
                else
                {
                    return string.Format(Lang.CM_ASSET_DEFAULT_FORMAT, Resource.Name);
                }
            }
        }

        /// <summary>
        /// Tool Tip displayed on Mouse Over
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (Resource == null) return string.Empty;
                return Resource.CurrentFullPath;
            }
        }

        /// <summary>
        /// Command opening the asset
        /// </summary>
        public ICommand OpenCommand { get; private set; }

        /// <summary>
        /// Command deleting this item
        /// </summary>
        public ICommand DeleteCommand => this.ComponentListVM.DeleteCommand;   //We can use the componentlist command directly, because our parent is always the container VM

        /// <summary>
        /// Parent of this VM
        /// </summary>
        public override BaseComponentListVM Parent
        {
            // The parent is always the wrapping component VM, which is why drops and deletion
            // rights are delegated to it.
            get { return componentVM; }
        }

        /// <summary>
        /// Creates a new VM
        /// </summary>
        /// <param name="asset">The asset of which to create a view for</param>
        /// <param name="componentVM">The component wrapping this asset</param>
        /// <param name="componentListVM">The component list of this asset</param>
        /// <param name="assetManager">The current asset manager</param>
        /// <param name="serviceProvider">The current service provider</param>
        public ComponentListAssetVM(Asset asset, ComponentListComponentVM componentVM, ComponentListVM componentListVM, AssetManager assetManager, IServicesProvider serviceProvider)
            : base(componentListVM, serviceProvider)
        {
            this.asset = asset;
            this.assetManager = assetManager;
            this.componentVM = componentVM;

            // The open command is only enabled while the resource exists on disk.
            this.OpenCommand = new LCommand(x => OnOpenCommand(), x => OnOpenCommand_CanExecute());

            // The icon is only looked up for existing resources; otherwise Icon stays null until a
            // rename makes the file reachable.
            if (Resource.Exists)
            {
                var ext = assetManager.GetFileExtension(Resource.Key);
                Icon = FileIconProvider.GetFileIcon(Resource.CurrentFullPath, ext, IconSize.Small);
            }

            // This subscription must be matched by the removal in Dispose, or the resource keeps
            // this VM alive.
            this.asset.Resource.PropertyChanged += Resource_PropertyChanged;
        }

        private void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a rename changes the label, tooltip and file path, so every other property
            // change is ignored.
            if (e.PropertyName == "Name")
            {
                NotifyPropertyChanged(nameof(Text));
                NotifyPropertyChanged(nameof(ToolTip));

                //Update icon
                if (Resource != null && Resource.Exists)
                {
                    var ext = assetManager.GetFileExtension(Resource.Key);
                    Icon = FileIconProvider.GetFileIcon(Resource.CurrentFullPath, ext, IconSize.Small);
                }
            }
        }

        /// <summary>
        /// Handles command opening the asset
        /// </summary>
        private void OnOpenCommand()
        {
            // The condition is checked again because the command can be invoked without asking
            // CanExecute first.
            if (OnOpenCommand_CanExecute())
            {
                //Open resource
                ProjectExplorer.ProjectExplorerVM.Open(asset, this.ComponentListVM.MainWindowVM.CurrentProject, this.ComponentListVM.MainWindowVM, this.ComponentListVM.ServiceProvider);
            }
        }
        private bool OnOpenCommand_CanExecute()
        {
            return Resource != null && Resource.Exists;
        }

        /// <summary>
        /// Gets the key used for sorting this item
        /// </summary>
        public override string SortKey => Text;

        /// <summary>
        /// Gets all selected children, including this VM
        /// </summary>
        /// <param name="resultList">The list that should be filled with the child objects</param>
        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            // An asset has no children, so at most this item itself is added.
            if(IsSelected) resultList.Add(this);
        }

        #region Drag and Drop

        /// <summary>
        /// Drops are forwarded to the component, because models have to be attached to a component
        /// and not to an asset.
        /// </summary>
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            //Our parent may handle this, because it might be able to hande it better (Models need to be added to a component, not a asset)
            return componentVM.AcceptsDrop(data);
        }

        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            // Never reached in practice, since AcceptsDrop defers to the component, which receives
            // the drop instead.
            throw new NotImplementedException("Nothing can be dropped on a asset");
        }

        #endregion

        #region Deletion

        /// <summary>
        /// Deleting an asset only needs edit access on the owning component.
        /// </summary>
        public override bool CanDelete(User user)
        {
            //We defer to the component
            return componentVM.Component.HasAccess(user, ComponentAccessType.edit);
        }

        /// <summary>
        /// Removes the asset from the component; the list VM is expected to react to that change,
        /// so nothing is removed here directly.
        /// </summary>
        public override void Delete(User user)
        {
            //Actual work is handled in the component
            ComponentMapping.RemoveAsset(componentVM.Component, asset);
        }

        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            //Nothing to do
            yield break;
        }

        #endregion

        protected override void OnErrorsChanged(bool notifyParent)
        {
            //Nothing
        }

        /// <summary>
        /// The IsDisposed guard makes sure the handler is detached only once when Dispose is called
        /// repeatedly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.asset.Resource.PropertyChanged -= Resource_PropertyChanged;
            }

            base.Dispose(disposing);
        }
    }
}
