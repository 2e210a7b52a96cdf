/*
 * Tracks editor widgets opened in the main window's document list, keyed by a caller-chosen object
 * so callers can find an open editor instead of opening a second one. Open registers the key, adds
 * the widget to Documents and focuses it. The entry is dropped and the widget disposed either when
 * it leaves Documents or when it raises IsClosed. A project change closes every tracked editor
 * through its CloseCommand.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Services
{
    /// <summary>
    /// Service for opening/finding editors
    /// </summary>
    public class EditorWidgetService : IEditorWidgetService
    {
        /// <summary>
        /// Gets the main window view model
        /// </summary>
        private MainWindowVM mainWindowVM;

        /// <summary>
        /// Holds at most one widget per key, because Open uses Add, which throws on a duplicate
        /// key.
        /// </summary>
        Dictionary<object, BaseDockWidgetVM> editors;

        /// <inheritdoc />
        public EditorWidgetService(MainWindowVM mainWindowVM)
        {
            this.editors = new Dictionary<object, BaseDockWidgetVM>();

            this.mainWindowVM = mainWindowVM;
            this.mainWindowVM.Documents.CollectionChanged += Documents_CollectionChanged;
            this.mainWindowVM.ProjectChanged += this.MainWindowVM_ProjectChanged;
        }

        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            // Close all open editors
            foreach (var doc in this.editors.Values.ToList())
            {
                doc.CloseCommand.Execute(null);
            }
        }

        /// <inheritdoc />
        public BaseDockWidgetVM Find(object key)
        {
            if (this.editors.ContainsKey(key))
                return this.editors[key];
            else
                return null;
        }

        /// <inheritdoc />
        public void Open(object key, BaseDockWidgetVM widget)
        {
            editors.Add(key, widget);

            mainWindowVM.Documents.Add(widget);
            widget.PropertyChanged += this.Widget_PropertyChanged;

            widget.IsFocused = true;
        }

        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is BaseDockWidgetVM widget_vm)
                    {
                        // Reverse lookup by widget reference; a default pair with a null key means
                        // the widget was not opened through this service.
                        var tmp = this.editors.FirstOrDefault(x => x.Value == item);
                        if (tmp.Key != null)
                        {
                            widget_vm.Dispose();

                            editors.Remove(tmp.Key);
                            tmp.Value.PropertyChanged -= this.Widget_PropertyChanged;
                        }
                    }
                }
            }
        }

        private void Widget_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles widgets that report IsClosed without leaving Documents. Whichever handler
            // runs second finds no entry and does nothing.
            if (sender is BaseDockWidgetVM widget && e.PropertyName == nameof(widget.IsClosed))
            {
                var tmp = this.editors.FirstOrDefault(x => x.Value == widget);
                if (tmp.Key != null)
                {
                    tmp.Value.Dispose();
                    editors.Remove(tmp.Key);
                    tmp.Value.PropertyChanged -= this.Widget_PropertyChanged;
                }
            }
        }
    }
}
