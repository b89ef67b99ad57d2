/*
 * Hosts the settings editor tab. EditSettings hands the options and the descriptor to the embedded
 * editor, and the save button writes that same options object to the settings path.
 */
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.SettingsEditor
{
	/// <summary>
	/// Логика взаимодействия для SettingsView.xaml
	/// </summary>
	public partial class SettingsView : UserControl
	{
		private MetaTextLine FData;
		private IIdeController FController;

		public SettingsView()
		{
			InitializeComponent();
		}

		internal void EditSettings(IIdeController controller, MetaTextLine descriptor, MetaTextLine data)
		{
			FData = data;
			FController = controller;
			edEditor.Edit(data, descriptor);
			edEditor.EditorsDistance = 350;
		}

		private void SaveClick(object sender, RoutedEventArgs e)
		{
			// EditSettings must run first, because it sets both FController and FData.
			string path = FController.QueryOption("SettingsPath");
			PlugIn.SaveSettings(path, FData);
		}
	}
}
