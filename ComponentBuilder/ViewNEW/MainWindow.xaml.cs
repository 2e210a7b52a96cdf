/*
 * Hosts the main ribbon window. Its saved position and size come from app settings and are clamped
 * to the virtual screen. On close they are saved again, together with the docking layout, unless
 * the view model cancels. On load it restores the dock layout, moves the current-user panel into
 * the ribbon's tab header, and either loads the startup file or, if the user accepts available
 * updates, opens the plugin manager after the first render. Changes of active dock content decide
 * which contextual ribbon group shows and what it binds to, while focus requests from the view
 * model flow back by activating the matching dock item.
 */
using Fluent;
using ComponentBuilder.Settings;
using static SIMULTAN.Lang;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ComponentBuilder.ViewNEW.MainWindowContent;
using SIMULTAN.Util;
using System.Diagnostics;
using Xceed.Wpf.AvalonDock.Layout;
using System.ComponentModel;
using Xceed.Wpf.AvalonDock;

namespace ComponentBuilder.ViewNEW
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, IAnchorablesService
    {
        /// <summary>
        /// View model shared by every handler here; the constructor gives it a back reference to
        /// this window.
        /// </summary>
        MainWindowVM vm;
        /// <summary>
        /// Set in the Loaded handler when the user accepts the update prompt, and read once on the
        /// first ContentRendered.
        /// </summary>
        bool showUpdates = false;

        public event ActiveDocumentChangedEventHandler ActiveDocumentChanged;

        public MainWindow(MainWindowVM vm)
        {


            this.Left = AppSettings.Instance.MainWindowPositionSize.Left;
            this.Top = AppSettings.Instance.MainWindowPositionSize.Top;
            this.Width = AppSettings.Instance.MainWindowPositionSize.Width;
            this.Height = AppSettings.Instance.MainWindowPositionSize.Height;

            // Clamping runs in this order: left and top edges first, then the size, then the right
            // and bottom edges, so a shift cannot push the window past the left or top of the
            // screen again.
            if (this.Left < SystemParameters.VirtualScreenLeft) { this.Left = SystemParameters.VirtualScreenLeft; }
            if (this.Top < SystemParameters.VirtualScreenTop) { this.Top = SystemParameters.VirtualScreenTop; }
            if (this.Width > SystemParameters.VirtualScreenWidth) { this.Width = SystemParameters.VirtualScreenWidth; }
            if (this.Height > SystemParameters.VirtualScreenHeight) { this.Height = SystemParameters.VirtualScreenHeight; }

            // Example on a 0 to 1920 virtual screen: Left 1500 with Width 800 ends at 2300, so
            // Left becomes 1920 - 800 = 1120.
            if ((this.Left + this.Width) > (SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth))
            {
                this.Left = (SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth) - this.Width;
            }
            if ((this.Top + this.Height) > (SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight))
            {
                this.Top = (SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight) - this.Height;
            }

            if (this.WindowState != WindowState.Maximized)
            {
                // The value stored in settings is offset 40 pixels right and down from the
                // position just applied; a normal close overwrites it with the real bounds.
                AppSettings.Instance.MainWindowPositionSize = new Rect(this.Left + 40, this.Top + 40, this.Width, this.Height);
            }

            this.vm = vm;
            this.vm.Window = this;
            InitializeComponent();
            this.vm.FocusChanged += Vm_FocusChanged;

            this.DataContext = vm;
        }

        public void CloseBackstage()
        {
            (this.PART_Ribbon.Menu as Backstage).IsOpen = false;
        }

        /// <summary>
        /// The view model can veto closing through e.Cancel; bounds and layout are persisted, and
        /// the app shut down, only when it does not.
        /// </summary>
        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.vm.OnClosing(e);
            if (!e.Cancel)
            {
                AppSettings.Instance.MainWindowPositionSize = new Rect(this.Left, this.Top, this.Width, this.Height);
                AppSettings.Instance.MainWindowIsMaximized = this.WindowState == WindowState.Maximized;

                // With ResetLayout the saved layout file is deleted instead of written, so the
                // next start has no stored layout to load.
                if (AppSettings.Instance.ResetLayout)
                {
                    DockLayoutIO.Delete(AppSettings.Instance.DockingLayoutFile);
                }
                else
                {
                    DockLayoutIO.Save(this.PART_DockingManager, AppSettings.Instance.DockingLayoutFile);
                }

                // Shutdown ends the application even while other windows are still open.
                App.Current.Shutdown();
            }
        }
        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Maximizing here, after the constructor applied the normal bounds, means leaving the
            // maximized state returns to those restored bounds.
            if (AppSettings.Instance.MainWindowIsMaximized) { this.WindowState = WindowState.Maximized; }

            // The layout is matched to the view model's Anchorables and Documents, which supply
            // the content of the restored panes.
            DockLayoutIO.Load(this.PART_DockingManager, AppSettings.Instance.DockingLayoutFile, this.vm.Anchorables, this.vm.Documents);

            // The panel is removed from its current parent first, because a WPF element can have
            // only one parent. If no TabsInjectionPanel is found, the panel stays removed and is
            // not shown.
            this.PART_MainGrid.Children.Remove(this.PART_CurrentUserPanel);
            Grid tab_HeaderPanel = RecursiveVisualChildFinder(this.PART_Ribbon, "TabsInjectionPanel") as Grid;
            if (tab_HeaderPanel != null)
            {
                Grid.SetColumn(this.PART_CurrentUserPanel, 1);
                tab_HeaderPanel.Children.Add(this.PART_CurrentUserPanel);
            }

            // Setting ActiveContent to null and back raises ActiveContentChanged, so the ribbon's
            // contextual groups get set up for the restored active item.
            object activeContent = this.PART_DockingManager.ActiveContent;
            this.PART_DockingManager.ActiveContent = null;
            this.PART_DockingManager.ActiveContent = activeContent;

            bool directlyLoadLastFile = true;
            // The update prompt is skipped while a debugger is attached; accepting it postpones
            // the startup file and opens the plugin manager on first render.
            if (vm.UpdatesAvailable && !Debugger.IsAttached)
            {
                if (vm.ServiceProvider.GetService<IMessageService>()
                    .ShowMessage(CM_UPDATER_UPDATESAVAILABLE, MessageBoxButton.YesNo, MessageBoxResult.Yes, CM_UPDATER_UPDATESAVAILABLE_TITLE, MessageType.YesNo) == MessageBoxResult.Yes)
                {
                    directlyLoadLastFile = false;
                    showUpdates = true;
                }
            }
            if (directlyLoadLastFile) { vm.LoadStartupFile(); }
        }

        bool firstRender = true;
        private void RibbonWindow_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered can be raised more than once, so this flag limits the update
            // handling to the first render.
            if (firstRender)
            {
                firstRender = false;

                if (showUpdates) { vm.OpenPluginManagerCommand.Execute(null); }
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }


        private void DockingManager_ActiveContentChanged(object sender, EventArgs e)
        {
            // Captured before any visibility changes; the deferred action below uses it to tell
            // whether the target group was already the visible one.
            var visibleGroup = PART_Ribbon.ContextualGroups.FirstOrDefault(x => x.Visibility == Visibility.Visible);

            if (PART_DockingManager.ActiveContent is LayoutItemDataContainer container && container.Data is BaseDockWidgetVM ctx)
            {
                Action<RibbonTabItem> setContext = x => x.DataContext = ctx;

                // The attribute is read from the container's DataContext type, not from the widget
                // view model stored in its Data.
                ContextRibbonGroupAttribute attr = container.DataContext.GetType().GetCustomAttribute<ContextRibbonGroupAttribute>();

                RibbonTabItem activeRibbon = PART_Ribbon.SelectedTabItem;
                bool anyContextualVisible = PART_Ribbon.ContextualGroups.Any(x => x.Visibility == Visibility.Visible);

                // Content without the attribute shows no contextual group at all.
                if (attr == null)
                {
                    PART_Ribbon.ContextualGroups.ForEach(x => x.Visibility = Visibility.Collapsed);
                }
                else
                {
                    // Only groups other than the named one are collapsed; the named group's state
                    // is left to the code below.
                    if (attr.HideOtherGroups)
                    {
                        PART_Ribbon.ContextualGroups.Where(x => x.Name != attr.GroupName)
                                                    .ForEach(x => x.Visibility = Visibility.Collapsed);
                    }

                    if(attr.GroupName != null)
                    {
                        var newGroup = PART_Ribbon.ContextualGroups.FirstOrDefault(x => x.Name == attr.GroupName);
                        // Showing the group and selecting its tab are queued on the dispatcher and
                        // run after this handler. activeRibbon and anyContextualVisible still hold
                        // the state from before the change.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // If the group was already the visible one, only its tabs are re-bound
                            // to the new view model.
                            if(newGroup != visibleGroup)
                            {
                                newGroup.Visibility = Visibility.Visible;

                                //only autoselect if
                                //  there is no (valid) group tab selected
                                //  or we didn't just close another group
                                if (newGroup.FirstVisibleAndEnabledItem != null && (activeRibbon == null
                                    || activeRibbon.Group != null || !anyContextualVisible))
                                {
                                    newGroup.FirstVisibleAndEnabledItem.IsSelected = true;
                                }
                            }

                            // Every tab of the group gets the active widget's view model as
                            // DataContext.
                            newGroup.Items.ForEach(setContext);
                        }));
                    }
                }

                ctx.OnTabSelected();
                // OnTabSelected runs for documents and anchorables alike, but
                // ActiveDocumentChanged is raised only for items in the Documents list.
                if (this.vm.Documents.Contains(ctx)) { ActiveDocumentChanged?.Invoke(this, ctx); }
            }
            else
            {
                // Content that is not a widget container collapses every contextual group.
                PART_Ribbon.ContextualGroups.ForEach(x => x.Visibility = Visibility.Collapsed);
            }
        }



        /// <summary>
        /// Depth-first search that checks the root itself first and returns the first
        /// FrameworkElement with the given Name, or null if none matches.
        /// </summary>
        private static DependencyObject RecursiveVisualChildFinder(DependencyObject rootObject, string searchName)
        {
            if (rootObject is FrameworkElement && (rootObject as FrameworkElement).Name == searchName) { return rootObject; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rootObject); i++)
            {
                DependencyObject returnObject = RecursiveVisualChildFinder(VisualTreeHelper.GetChild(rootObject, i), searchName);
                if (returnObject != null) return returnObject;
            }

            return null;
        }


        private void RibbonWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                var fe = FocusManager.GetFocusedElement(this);
            }
        }

        private void RibbonWindow_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        private void Vm_FocusChanged(object sender, BaseDockWidgetVM vm)
        {
            // Looks for the document or anchorable whose container holds this view model as Data.
            var dock = PART_DockingManager.Layout.Descendents().Where(x => (x is LayoutDocument || x is LayoutAnchorable) && (x as LayoutContent).Content is LayoutItemDataContainer && (x as LayoutContent).Content is LayoutItemDataContainer container && container.Data == vm).FirstOrDefault();
            if (dock != null)
            {
                object content = (dock as LayoutContent).Content;
                // Activation is skipped when the item is already active, so ActiveContentChanged
                // is not raised again for it.
                if (PART_DockingManager != null && PART_DockingManager.ActiveContent != content) PART_DockingManager.ActiveContent = content;
            }
            else
            {
                // No matching pane clears the active content, which in turn collapses the
                // contextual groups through the ActiveContentChanged handler.
                PART_DockingManager.ActiveContent = null;
            }
        }

        private void PART_DockingManager_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            if ((e.Document as LayoutDocument).Content is LayoutItemDataContainer container)
            {
                // Closing a document tab runs the view model's own close command.
                if (container.Data is BaseDockWidgetVM vm) { vm.CloseCommand.Execute(null); }
            }
        }


        public List<T> GetAnchorablesByType<T>() where T : BaseDockWidgetVM
        {
            // Filters by runtime type, so subclasses of T are included; the result is a new list
            // each call.
            return vm.Anchorables.Where(x => x is T).Select(x => (T)x).ToList();
        }
    }
}
