/*
 * Shows an exception or a text message in a modal NotificationWindow; each call blocks until the
 * window is closed.
 */
using System;
using Zalnovel.Dialogs;

namespace Zalnovel.Ide.Core
{
	public static class IdeIntrospection
	{
		public static void Check(Exception ex)
		{
			var LDlg = new NotificationWindow();
			LDlg.SetMessage(ex);
			LDlg.ShowDialog();
		}

		public static void Warning(string p)
		{
			var LDlg = new NotificationWindow();
			LDlg.SetMessage(p);
			LDlg.ShowDialog();
		}
	}
}
