/*
 * Backs the debug ribbon with four commands: force a garbage collection, export component info of
 * the current project, export value info of it, and open a XAML image preview window. Both export
 * commands ask for a target file through the save-file service and do nothing when no project is
 * open or no file is returned.
 */
using ComponentBuilder.ViewNEW.XamlImageViewer;
using SIMULTAN;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.MainWindowContent
{
    public class DebugRibbonVM
    {
        private MainWindowVM mainWindowVM;
        private IServicesProvider serviceProvider;

        public ICommand GCCleanupCommand { get; private set; }
        public ICommand ExportListOfAllComponentsCommand { get; private set; }
        public ICommand ExportListOfAllValuesCommand { get; private set; }
        public ICommand PreviewXamlCommand { get; private set; }

        public DebugRibbonVM(MainWindowVM mainWindowVM, IServicesProvider serviceProvider)
        {
            this.mainWindowVM = mainWindowVM;
            this.serviceProvider = serviceProvider;

            this.GCCleanupCommand = new LCommand(x => OnGCCleanupCommand());
            this.ExportListOfAllComponentsCommand = new LCommand(x => OnExportListOfAllComponentsCommand());
            this.ExportListOfAllValuesCommand = new LCommand(x => OnExportListOfAllValuesCommand());
            this.PreviewXamlCommand = new LCommand(x => OnPreviewXamlCommand());
        }


        private void OnGCCleanupCommand()
        {
            // Waiting for pending finalizers after collecting means the console message is written
            // only once the queued finalizers have run.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Console.WriteLine("Garbage collector finished");
        }

        private void OnExportListOfAllComponentsCommand()
        {
            if (mainWindowVM.CurrentProject != null)
            {
                // The save-file service may be absent; the null-conditional call then yields null
                // and the export is skipped.
                var file = serviceProvider.GetService<ISaveFileService>()?.SaveFile(Lang.CM_OLDUI_IMPORT_REFS_TITLE, Lang.CM_OLDUI_IMPORT_REFS_FILTER);
                if (file != null)
                {
                    ProjectExportImport.ExportListOfComponentInfo(mainWindowVM.CurrentProject, file);
                }
            }
        }

        private void OnExportListOfAllValuesCommand()
        {
            if (mainWindowVM.CurrentProject != null)
            {
                // Uses the same dialog title and filter as the component export.
                var file = serviceProvider.GetService<ISaveFileService>()?.SaveFile(Lang.CM_OLDUI_IMPORT_REFS_TITLE, Lang.CM_OLDUI_IMPORT_REFS_FILTER);
                if (file != null)
                {
                    ProjectExportImport.ExportListOfValueInfo(mainWindowVM.CurrentProject, file);
                }
            }
        }

        private void OnPreviewXamlCommand()
        {
            // Each invocation creates a new viewer window, shown non-modally so the main window
            // stays usable.
            XamlImageViewerWindow dlg = new XamlImageViewerWindow(new XamlImageViewerVM(serviceProvider));
            dlg.Show();
        }
    }
}
