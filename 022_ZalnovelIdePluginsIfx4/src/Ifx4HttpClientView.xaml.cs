/*
 * A WPF view that POSTs a hex-typed request body to a URL and shows the reply both as hex and as a
 * decoded TLV tree. SendClick normalizes the request text on the UI thread, disables Send, and
 * starts a background thread running SendRequest. The result returns through SetResponse or
 * SetResponseText, which marshal to the dispatcher and re-enable Send. CopyClick copies the
 * selected tree nodes.
 */
using Zalnovel.Core;
using Zalnovel.Ide.Plugins.Emv;
using Zalnovel.Platform;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Ide.Plugins.Ifx4
{
    /// <summary>
    /// Interaction logic for Ifx4HttpClientView.xaml
    /// </summary>
    public partial class Ifx4HttpClientView : UserControl
	{
		public Ifx4HttpClientView()
		{
			InitializeComponent();
		}

		private void SendClick(object sender, RoutedEventArgs e)
		{
			try
			{
				btnSend.IsEnabled = false;
				string data = MetaText.ConvertArrayToHexString(edRequest.Text);
				edRequest.Text = data;
				string url = edUrl.Text;
				// The URL and data are read into locals first because the worker thread cannot
				// touch WPF controls.
				Thread t = new Thread(() => SendRequest(url, data));
				t.Start();
			}
			catch (Exception ex)
			{
				// Reached only if preparation fails before the thread starts, so the button has to
				// be re-enabled here.
				edResponse.Text = ex.ToString();
				btnSend.IsEnabled = true;
			}
		}

		void SendRequest(string url, string data)
		{
			Encoding cp1251 = Encoding.GetEncoding(1251);
			try
			{
				byte[] bytes = HexString.ToByteArray(data.Trim());
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Proxy = null;
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				Stream stream = request.GetRequestStream();
				stream.Write(bytes, 0, bytes.Length);
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				Stream rs = response.GetResponseStream();
				if (rs != null)
				{
					using (StreamReader reader = new StreamReader(rs, cp1251))
					{
						// The reply is read as code-page 1251 text, then turned back into bytes
						// with the same code page for hex display.
						byte[] content = cp1251.GetBytes(reader.ReadToEnd());
						SetResponse(content);
					}
				}
				else
					SetResponse(new byte[0]);
			}
			catch (Exception ex)
			{
				SetResponseText(ex.ToString());
			}
		}

		void SetResponseText(string response)
		{
			// When called from the worker thread, this re-invokes itself on the UI thread,
			// blocking until it runs.
			if (!Dispatcher.CheckAccess())
				Dispatcher.Invoke(new Action<string>(SetResponseText), response);
			else
			{
				edResponse.Text = response;
				btnSend.IsEnabled = true;
			}
		}

		void SetResponse(byte[] response)
		{
			if (!Dispatcher.CheckAccess())
				Dispatcher.Invoke(new Action<byte[]>(SetResponse), response);
			else
			{
				if (response.Length > 0)
				{
					edResponse.Text = HexString.FromByteArray(response);
					TlvDecoderView.DecodeTlv(edResponse.Text, trTags.Items);
				}
				else
				{
					edResponse.Text = "Нет ответа";
					trTags.Items.Clear();
				}
				btnSend.IsEnabled = true;
			}
		}

		private void CopyClick(object sender, RoutedEventArgs e)
		{
			string text = "";
			// Each selected node's string form is put on its own line.
			foreach (Node n in trTags.GetSelectedItems<Node>())
				text += n + Environment.NewLine;
			ThreadSafeClipboard.SetText(text);
		}
    }
}
