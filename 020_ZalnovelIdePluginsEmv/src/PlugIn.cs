/*
 * Adds three tool views (EMV decoding, DOL decoding and TLV comparison), each reachable both as a
 * plug-in command and as an item under the Tools menu. Load stores the controller, which OpenView
 * uses to add a view as a new document. Every click or command run builds a fresh view, so several
 * copies of one tool can be open at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// Opens the three EMV views; Ifx3 and Ifx4 depend on this plug-in for the decoder and the tree.
    /// </summary>
    public class PlugIn : IIdePlugIn
    {
        /// <summary>
        /// Set in Load and cleared in Unload; OpenView needs it set when a command or menu item
        /// fires.
        /// </summary>
        private IIdeController FController;

        public void Load(IIdeController controller, ILoggingStream log)
        {
            FController = controller;
            FController.RegisterPluginCommand(new PluginCommand("Декодер EMV", "emv", () => OpenView("Декодер EMV", new DecoderView())));
            FController.RegisterPluginCommand(new PluginCommand("Декодер DOL", "emv", () => OpenView("Декодер DOL", new DolDecoderView())));
            FController.RegisterPluginCommand(new PluginCommand("Сравнение TLV", "emv", () => OpenView("Сравнение TLV", new TlvComparerView())));
            // The three entries are appended to the Items of the menu item the controller returns
            // for "Tools".
            var tools = FController.QueryNamedMenuItem("Tools");
            CreateMenuItem(tools.Items, "Декодер EMV", (s, e) => OpenView("Декодер EMV", new DecoderView()));
            CreateMenuItem(tools.Items, "Декодер DOL", (s, e) => OpenView("Декодер DOL", new DolDecoderView()));
            CreateMenuItem(tools.Items, "Сравнение TLV", (s, e) => OpenView("Сравнение TLV", new TlvComparerView()));
        }

        public void Unload()
        {
            FController = null;
        }

        private void OpenView(string title, object view)
        {
            // Only the title and content are set, and each call adds a separate document.
            FController.AddDocument(new LayoutDocument {Title = title, Content = view});
        }

        private static void CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler)
        {
            var item = new MenuItem {Header = name};
            // Each menu item builds its own image of the plug-in's emv.png from its assembly
            // resources through a pack URI.
            item.Icon = new Image {Source = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.Emv;component/emv.png")), Height = 16};
            item.Click += handler;
            parent.Add(item);
        }

        public string QuerySplashImage()
        {
            return String.Empty;
        }

        public string Name
        {
            get { return "EMV"; }
        }

        public string Copyright
        {
            get { return "® Петров С.В., 1998-2017"; }
        }

        public string Version
        {
            // The version comes from BuildInfo.BuildId, not from the assembly's version attribute.
            get { return BuildInfo.BuildId; }
        }

        public IEnumerable<string> Dependencies
        {
            get { return new List<string>(); }
        }

        public MetaTextLine QueryChangesLog()
        {
            return null;
        }

        public MetaTextLine QuerySettingsDescriptor()
        {
            return null;
        }
    }
}
