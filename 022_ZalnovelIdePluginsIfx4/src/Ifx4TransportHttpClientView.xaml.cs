/*
 * A WPF view like the product simulator, except each request is prefixed with a header carrying a
 * terminal id, a fresh random terminal key and a check code. The check code comes from the key
 * through MD5 and DES with a 16-byte key split in two. SendClick builds the header on the UI
 * thread. It then starts SendRequest on a worker thread, whose result comes back through
 * SetResponse or SetResponseText on the dispatcher.
 */
using Zalnovel.Core;
using Zalnovel.Ide.Plugins.Emv;
using Zalnovel.Platform;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zalnovel.Ide.Plugins.Ifx4
{
    /// <summary>
    /// Interaction logic for Ifx4TransportHttpClientView.xaml
    /// </summary>
    public partial class Ifx4TransportHttpClientView : UserControl
	{
		public Ifx4TransportHttpClientView()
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
				// Left-pads to 12 characters, so "123" becomes "000000000123". Longer ids are not
				// cut.
				string terminalId = edInstallationId.Text.PadLeft(12, '0');
				// A new random key is made on every send: a GUID as 32 digits without dashes.
				string terminalKey = Guid.NewGuid().ToString("N");
				// The key needs at least 16 bytes. Bytes 0–7 become key A and bytes 8–15 key B. A
				// shorter key makes Array.Copy throw, which is caught below.
				byte[] key = HexString.ToByteArray(edKey.Text);
				byte[] keya = new byte[8]; Array.Copy(key, 0, keya, 0, 8);
				byte[] keyb = new byte[8]; Array.Copy(key, 8, keyb, 0, 8);

				// Both ciphers use CBC with a zero IV and no padding, so every input must be a
				// whole number of 8-byte blocks.
				DES desEncoder = DES.Create();
				desEncoder.Key = keya;
				desEncoder.Mode = CipherMode.CBC;
				desEncoder.Padding = PaddingMode.None;
				desEncoder.IV = new byte[8];
				DES desDecoder = DES.Create();
				desDecoder.Key = keyb;
				desDecoder.Mode = CipherMode.CBC;
				desDecoder.Padding = PaddingMode.None;
				desDecoder.IV = new byte[8];
				byte[] ba = Encoding.GetEncoding(1251).GetBytes(terminalKey);
				MD5 md5 = MD5.Create();
				// The hash is written as lowercase hex text, and that text, not the raw hash, is
				// what gets encrypted.
				string md5key = HexString.FromByteArray(md5.ComputeHash(ba)).ToLowerInvariant();
				ba = Encoding.GetEncoding(1251).GetBytes(md5key);
				// Only the last 8-byte CBC block of this result is used further on.
				byte[] k1 = desEncoder.CreateEncryptor().TransformFinalBlock(ba, 0, ba.Length);
				// The last block is decrypted with key B and then re-encrypted with key A. This
				// encrypt-decrypt-encrypt chain yields the 8-byte check code.
				byte[] k2 = desDecoder.CreateDecryptor().TransformFinalBlock(k1, k1.Length - 8, 8);
				byte[] kn = desEncoder.CreateEncryptor().TransformFinalBlock(k2, 0, 8);
				string checkCode = HexString.FromByteArray(kn);

				ba = Encoding.GetEncoding(1251).GetBytes(terminalKey);
				// The fixed hex prefix is followed by the padded terminal id, the terminal key's
				// code-page 1251 bytes in hex, and finally the check code.
				string header =
					"1FB002051FFF80F0009FFA0106" + terminalId + "1FA00220" + HexString.FromByteArray(ba);
				header = header + "1FA00308" + checkCode;

				// The wire body is the header followed directly by the user's hex request.
				Thread t = new Thread(() => SendRequest(url, header + data));
				t.Start();
			}
			catch (Exception ex)
			{
				// Bad key hex or cipher setup errors land here before any thread starts.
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
			// This marshals worker-thread calls back onto the UI thread.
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
					// Tree items are built from the hex shown in the response box.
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
			foreach (Node n in trTags.GetSelectedItems<Node>())
				text += n + Environment.NewLine;
			ThreadSafeClipboard.SetText(text);
		}
    }
}
