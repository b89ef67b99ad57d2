/*
 * Registers a settings-editor plugin with the IDE. On load it stores the controller, adds an entry
 * under the Tools menu and reads the Workspace option. Choosing that entry opens a new document
 * tab with a SettingsView. The view is filled with the environment's current options and a
 * descriptor parsed from an embedded resource, and it later calls the static SaveSettings to write
 * the options back to disk. A static instance field lets the static click handler reach the loaded
 * plugin.
 */
using System;
using System.Collections.Generic;
using Zalnovel.Ide.Core;
using Zalnovel.Diagnostics;
using System.Reflection;
using Zalnovel.Model;
using Zalnovel.Parsing;
using System.Windows.Controls;
using Zalnovel.Dialogs;
using System.Windows;
using Zalnovel.Docking.Layout;



namespace Zalnovel.Ide.Plugins.SettingsEditor
{
	public class PlugIn : IIdePlugIn
	{
		/// <summary>
		/// Connect sets this field and Disconnect clears it. The static menu handler reaches the
		/// plugin only through it.
		/// </summary>
		private static PlugIn FInstance;
		private IIdeController FController;
		private string FRoot;

		public void Load(IIdeController controller, ILoggingStream log)
		{
			Connect(controller, log);
		}

		public void EditSettings()
		{
			// The description comes from Zalnovel.Ide.Core's resource, not from this plugin's own
			// settings resource, because the tab edits the environment's options.
			MetaTextLine descriptor = MetaTextParser.Parse(Assembly.Load("Zalnovel.Ide.Core"), "Zalnovel.Ide.Core.MetaText.settings", Zalnovel.Diagnostics.Terminator.Instance);
			SettingsView view = new SettingsView();
			LayoutDocument doc = new LayoutDocument();
			doc.Title = "Настройки";
			doc.Content = view;
			// The view keeps the controller and the options object so that its save button can
			// write them later. The tab is added to the IDE only after the view is filled.
			view.EditSettings(FController, descriptor, FController.QueryOptions());
			FController.AddDocument(doc);
		}

		public static void SaveSettings(string path, MetaTextLine data)
		{
			// The first character of Serialize("") is dropped. If the output were empty,
			// Substring(1) would throw. Written as code page 1251, the encoding the IDE reads its
			// options with.
			System.IO.File.WriteAllText(path, data.Serialize("").Substring(1), System.Text.Encoding.GetEncoding(1251));
		}

		public string QuerySplashImage()
		{
			return String.Empty;
		}

		public string Name
		{
			get { return "Редактор настроек"; }
		}

		public string Copyright
		{
			get { return "® Иванов А.А., 2008-2017"; }
		}

		public string Version
		{
			get { return BuildInfo.BuildId; }
		}

		public IEnumerable<string> Dependencies
		{
			get { return new List<string>(); }
		}

		private void Connect(IIdeController controller, ILoggingStream log)
		{
			FInstance = this;
			// The controller must be stored before InitializeMenu runs, because InitializeMenu
			// asks it for the Tools menu.
			FController = controller;
			InitializeMenu();
			FRoot = controller.QueryOption("Workspace");
		}

		private void Disconnect()
		{
			FInstance = null;
			FController = null;
		}

		private static void CreateMenuItem(ItemCollection parent, string name, System.Windows.RoutedEventHandler handler, string icon)
		{
			MenuItem item = new MenuItem();
			item.Header = name;
			// The icon name selects a PNG embedded in this assembly through a WPF pack URI. The
			// image is shown 16 units high.
			item.Icon = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.SettingsEditor;component/" + icon + ".png")), Height = 16 };
			item.Click += handler;
			parent.Add(item);
		}

		private void InitializeMenu()
		{
			MenuItem item = FController.QueryNamedMenuItem("Tools");
			item.Items.Add(new Separator());
			// Only the static two-argument EditSettings overload matches the RoutedEventHandler
			// signature, so that is the method bound here.
			CreateMenuItem(item.Items, "Настройки", new RoutedEventHandler(EditSettings), "settings");
		}

		private static void EditSettings(object sender, RoutedEventArgs e)
		{
			// Forwards to whichever plugin instance Connect stored last.
			FInstance.EditSettings();
		}


		public void Unload()
		{
			Disconnect();
		}

		public Zalnovel.Model.MetaTextLine QueryChangesLog()
		{
			return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.SettingsEditor.MetaText.changelog", Zalnovel.Diagnostics.Terminator.Instance);
		}

		public Zalnovel.Model.MetaTextLine QuerySettingsDescriptor()
		{
			return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.SettingsEditor.MetaText.settings", Zalnovel.Diagnostics.Terminator.Instance);
		}
	}
}
