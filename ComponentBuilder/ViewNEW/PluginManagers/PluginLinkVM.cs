/*
 * Pairs a display title with a URI and exposes a command that hands the URI string to
 * Process.Start when executed. The command ignores its parameter and has no can-execute condition.
 */
using SIMULTAN.Util;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.PluginManagers
{
    public class PluginLinkVM
    {
        public string Title { get; }
        public string Uri { get; }
        public ICommand OpenLinkCommand { get; }

        public PluginLinkVM(string title, string uri)
        {
            Title = title;
            Uri = uri;
            OpenLinkCommand = new LCommand((x) =>
            {
                OnOpenLinkCommand();
            });
        }

        private void OnOpenLinkCommand()
        {
            Process.Start(Uri);
        }
    }
}
