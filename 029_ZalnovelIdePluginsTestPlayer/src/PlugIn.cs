/*
 * Registers one IDE command, "player". Its handler opens a new document page holding a Player and
 * starts a run with the current user name and the Workspace option. The controller kept at Load is
 * cleared at Unload, so the command works only between the two calls.
 */
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using System;
using System.Collections.Generic;

namespace Zalnovel.Ide.Plugins.TestPlayer
{
    public class PlugIn : IIdePlugIn
	{
		private IIdeController FController;

		#region IIdePlugIn
		public void Load(IIdeController controller, ILoggingStream log)
		{
			FController = controller;
			FController.RegisterPluginCommand(new PluginCommand(
				"Пройти ПМИ",
				"player",
				OpenPlayer
				));
		}

		public void Unload()
		{
			FController = null;
		}

		public void OpenPlayer()
		{
			LayoutDocument doc = new LayoutDocument();
			doc.Title = "Проход ПМИ";
			var player = new Player();
			doc.Content = player;
			FController.AddDocument(doc);
			// The page is added to the IDE before RunPmi starts, and RunPmi receives that same
			// page as its first argument.
			player.RunPmi(doc, Environment.UserName, FController.QueryOption("Workspace"));
		}

		public string QuerySplashImage()
		{
			return null;
		}

		public string Name
		{
			get
			{
				return "Проход ПМИ";
			}
		}
		public string Copyright
		{
			get
			{
				return string.Empty;
			}
		}
		public string Version
		{
			get
			{
				return BuildInfo.BuildId;
			}
		}
		public IEnumerable<string> Dependencies
		{
			get 
			{
				return new List<string>
				{
					"Zalnovel.Ide.Plugins.ProjectMetaData"
				};
			}
		}
		#endregion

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
