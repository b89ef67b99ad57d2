/*
 * An IDE plugin that exposes two simulator views, both as registered commands and as items under
 * the Tools menu. Each one opens a new document tab. Load first stores the controller and a static
 * self-reference, then registers the commands. The static menu handlers reach the plugin through
 * that reference, so they only work between Load and Unload. The class also reports metadata and
 * parses its changelog and settings from embedded resources.
 */
using Zalnovel.Core;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using Zalnovel.Parsing;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Zalnovel.Ide.Plugins.Ifx4
{
    public class PlugIn : IIdePlugIn
	{
		/// <summary>
		/// Static so the static menu click handlers can reach the loaded instance. Unload sets it
		/// to null.
		/// </summary>
		private static PlugIn FInstance;
		private IIdeController FController;

		#region IIdePlugIn
		public void Load(IIdeController controller, ILoggingStream log)
		{
			// Must run first, because registration below uses FController.
			Connect(controller, log);
			FController.RegisterPluginCommand(new PluginCommand(
				"Открыть симулятор продукта IFX4",
				"simulator",
				OpenProductSimulator
				));
			FController.RegisterPluginCommand(new PluginCommand(
				"Открыть клиент транспортного уровня",
				"simulatortransport",
				OpenTransportSimulator
				));
		}

		public void Unload()
		{
			Disconnect();
		}

		public void OpenProductSimulator()
		{
			FController.AddDocument(OpenProductSimulatorView());
		}

		public void OpenTransportSimulator()
		{
			FController.AddDocument(OpenTransportSimulatorView());
		}

		/// <summary>
		/// Every call creates a new document and view, so repeated opens give independent tabs.
		/// </summary>
		public LayoutDocument OpenProductSimulatorView()
		{
			LayoutDocument doc = new LayoutDocument();
			doc.Title = "Симулятор клиентского продукта IFX4";
			doc.Content = new Ifx4HttpClientView();
			return doc;
		}

		public LayoutDocument OpenTransportSimulatorView()
		{
			LayoutDocument doc = new LayoutDocument();
			doc.Title = "Симулятор транспортного уровня IFX4";
			doc.Content = new Ifx4TransportHttpClientView();
			return doc;
		}

		public string QuerySplashImage()
		{
			return @"pack://application:,,,/Zalnovel.Ide.Plugins.Ifx4;component/simulatorsplash.png";
		}

		public string Name
		{
			get
			{
				return "Консоль Ifx4";
			}
		}
		public string Copyright
		{
			get
			{
				return "® Петров П.П., 1998-2017";
			}
		}
		public string Version
		{
			get
			{
				return BuildInfo.BuildId;
			}
		}
		/// <summary>
		/// The views use TlvDecoderView from this dependency.
		/// </summary>
		public IEnumerable<string> Dependencies
		{
			get 
			{
				return new List<string>
				{
					"Zalnovel.Ide.Plugins.Emv"
				};
			}
		}
		#endregion

		void Connect(IIdeController controller, ILoggingStream log)
		{
			FInstance = this;
			FController = controller;
			InitializeMenu();
		}

		void Disconnect()
		{
			FInstance = null;
			FController = null;
		}

		/// <summary>
		/// The icon name maps to a PNG resource in this assembly, so "simulator" gives
		/// component/simulator.png, drawn 16 pixels high.
		/// </summary>
		static void CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler, string icon)
		{
			MenuItem mi = new MenuItem();
			mi.Header = name;
			mi.Icon = new Image
			{
				Source = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.Ifx4;component/" + icon + ".png")),
				Height = 16
			};
			mi.Click += handler;
			parent.Add(mi);
		}

		void InitializeMenu()
		{
			// Assumes the controller finds a menu item named "Tools". A null result would throw on
			// tools.Items.
			MenuItem tools = FController.QueryNamedMenuItem("Tools");
			CreateMenuItem(tools.Items, "Открыть симулятор продукта", OpenProductSimulator, "simulator");
			CreateMenuItem(tools.Items, "Открыть клиент транспортного уровня", OpenTransportSimulator, "simulatortransport");
		}

		static void OpenProductSimulator(object sender, RoutedEventArgs e)
		{
			FInstance.OpenProductSimulator();
		}

		static void OpenTransportSimulator(object sender, RoutedEventArgs e)
		{
			FInstance.OpenTransportSimulator();
		}

		public MetaTextLine QueryChangesLog()
		{
			// Parses the embedded resource named here from this assembly.
			return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.Ifx4.MetaText.changelog", Terminator.Instance);
		}

		public MetaTextLine QuerySettingsDescriptor()
		{
			return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.Ifx4.MetaText.settings", Terminator.Instance);
		}
	}
}
