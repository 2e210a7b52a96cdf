/*
 * Restores the window's saved bounds, keeps them inside the virtual screen and loads every plugin
 * with the ribbon, models and undo manager. Once loaded, it restores the dock layout and maximized
 * state; on closing it asks the view model first and only then stores bounds, layout and settings.
 * Focus changes in the view model move the dock manager's active content. Save, undo and redo
 * shortcuts are handled here, and bare Alt presses are swallowed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Fluent;
using GeometryViewer.Model;
using GeometryViewer.Plugins;
using GeometryViewer.View;
using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.Util;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace GeometryViewer
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        /// <summary>
        /// True only between the Loaded and Closed events.
        /// </summary>
        public bool IsOpen { get; private set; } // = false

        public MainWindow(MainWindowVM vm)
        {
            this.Top = UserSettings.Instance.WindowTop;
            this.Left = UserSettings.Instance.WindowLeft;
            this.Width = UserSettings.Instance.WindowWidth;
            this.Height = UserSettings.Instance.WindowHeight;

            // Width and height are clamped before the right and bottom edges are corrected, so
            // moving the window back can never put it left of or above the screen. Example: screen
            // left 0 and width 1920, Left 1800, Width 400: 1800 + 400 = 2200 > 1920, so Left
            // becomes 1520.
            if (this.Left < SystemParameters.VirtualScreenLeft) this.Left = SystemParameters.VirtualScreenLeft;
            if (this.Top < SystemParameters.VirtualScreenTop) this.Top = SystemParameters.VirtualScreenTop;
            if (this.Width > SystemParameters.VirtualScreenWidth) this.Width = SystemParameters.VirtualScreenWidth;
            if (this.Height > SystemParameters.VirtualScreenHeight) this.Height = SystemParameters.VirtualScreenHeight;
            if (this.Left + this.Width > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth) this.Left = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - this.Width;
            if (this.Top + this.Height > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight) this.Top = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - this.Height;

            // The stored position moves 40 units right and down after it has been read, so a
            // window created later from the same settings opens offset. Closing overwrites these
            // values with the real bounds.
            if (this.WindowState != WindowState.Maximized)
            {
                UserSettings.Instance.WindowLeft += 40;
                UserSettings.Instance.WindowTop += 40;
            }

            //Start window //
            InitializeComponent();

            // Every handler below casts DataContext back to MainWindowVM, so this must stay the
            // view model passed in.
            this.DataContext = vm;

            //load plugin data
            GeneralPluginData generalPluginData = new GeneralPluginData(PART_MainRibbon, vm.Models, vm.UndoManager);
            // All plugins share one GeneralPluginData instance.
            foreach (IGeneralPlugin plugin in PluginManager.Instance.Plugins)
            {
                plugin.Load(generalPluginData);
            }

            vm.FocusChanged += Vm_FocusChanged;
            this.GotFocus += MainWindow_GotFocus;

            vm.MainWindow = this;
        }
        private void MainWindow_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// If no dock container wraps the given view model, FirstOrDefault returns null and the
        /// active content is cleared.
        /// </summary>
        private void Vm_FocusChanged(object sender, BaseDockWidgetVM vm)
        {
            // The docking manager holds each view model wrapped in a LayoutItemDataContainer (see DockLayoutIO).
            MainDockManager.ActiveContent = MainDockManager.Layout.Descendents().OfType<LayoutContent>()
                .Select(x => x.Content).OfType<LayoutItemDataContainer>().FirstOrDefault(x => x.Data == vm);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowVM vm = this.DataContext as MainWindowVM;

            // The maximized state is applied here, not in the constructor, so the bounds set there
            // stay the restored (normal) bounds.
            this.WindowState = UserSettings.Instance.WindowMaximized ? WindowState.Maximized : WindowState.Normal;

            DockLayoutIO.Load(MainDockManager, AppSettings.Instance.LayoutFile, vm.Anchorables, vm.Documents);

            this.IsOpen = true;

            this.BringIntoView();
            // Clearing the active content first makes the second assignment a real change, even
            // though the value is the same as before.
            var active = MainDockManager.ActiveContent;
            MainDockManager.ActiveContent = null;
            MainDockManager.ActiveContent = active;           
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // A false result from the view model cancels the close, and nothing is saved.
            if ((this.DataContext as MainWindowVM).OnClosing())
            {
                UserSettings.Instance.WindowTop = this.Top;
                UserSettings.Instance.WindowLeft = this.Left;
                UserSettings.Instance.WindowWidth = this.Width;
                UserSettings.Instance.WindowHeight = this.Height;
                UserSettings.Instance.WindowMaximized = this.WindowState == WindowState.Maximized;

                // When a layout reset is requested, the layout file is left unwritten.
                if (!AppSettings.Instance.ResetLayout)
                {
                    DockLayoutIO.Save(MainDockManager, AppSettings.Instance.LayoutFile);
                }

                if (!AppSettings.Instance.ResetSettings)
                {
                    IO.UserSettingsIO.Save(AppSettings.Instance, UserSettings.Instance);
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A document whose content is not a LayoutItemDataContainer reaches the view model as
        /// null.
        /// </summary>
        private void DockingManager_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            (this.DataContext as MainWindowVM).DocumentClosed((((LayoutContent)e.Document).Content as LayoutItemDataContainer)?.Data);
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // The configurable save gesture is tested first, so it wins if it is also set to
            // Ctrl+Z or Ctrl+Y.
            if (UserSettings.SaveGesture.Matches(this, e))
            {
                (this.DataContext as MainWindowVM).SaveCommand.Execute(null);
            }
            else if (new KeyGesture(Key.Z, ModifierKeys.Control).Matches(this, e))
                (this.DataContext as MainWindowVM).UndoManager.Undo();
            else if (new KeyGesture(Key.Y, ModifierKeys.Control).Matches(this, e))
                (this.DataContext as MainWindowVM).UndoManager.Redo();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            this.IsOpen = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // A bare Alt press arrives as Key.System with the real key in SystemKey. Only that
            // case is marked handled and kept from the base handler.
            if(e.Key == Key.System)
            {
                if ((e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt))
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewKeyDown(e);
        }
    }
}
