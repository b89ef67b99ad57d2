/*
 * WPF user control whose constructor just loads the layout from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Ide
{
	public partial class BackgroundActionPresenter : UserControl
	{
		public BackgroundActionPresenter()
		{
			InitializeComponent();
		}
	}
}
