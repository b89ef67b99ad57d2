/*
 * A colored text box that shows a time-stamped log of protocol traffic and notifications, and
 * copies each entry as plain text to an optional file. Both WriteLog overloads re-run themselves
 * on the UI thread when called from another thread. Each then appends a gray time stamp and the
 * styled text, writes the file line, and scrolls to the end. Parsed responses are colored segment
 * by segment by format type, while raw response strings are split at fixed offsets.
 */
using System;
using System.Drawing;
using System.IO;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Tools.Upc.Common.Log;
using Zalnovel.Tools.Upc.Common.Protocol;
using UPC2.Controls;

namespace Zalnovel.Ide.Plugins.Upc.Controls
{
	public class MessageLog : FastColoredTextBox
	{
		public StreamWriter LogFile { get; set; }

		private readonly Style FStyleNotify = new TextStyle(Brushes.Green, null, FontStyle.Italic);
		private readonly Style FStyleText = new TextStyle(Brushes.Black, null, FontStyle.Regular);
		private readonly Style FStyleCommand = new TextStyle(Brushes.MediumSlateBlue, null, FontStyle.Regular);
		private readonly Style FStyleClass = new TextStyle(Brushes.Red, null, FontStyle.Bold);
		private readonly Style FStyleCode = new TextStyle(Brushes.Red, null, FontStyle.Bold);
		private readonly Style FStyleLen = new TextStyle(Brushes.ForestGreen, null, FontStyle.Bold);
		private readonly Style FStyleTime = new TextStyle(Brushes.DarkGray, null, FontStyle.Italic);

		/// <summary>
		/// At 14:05:09.042 this gives "[14:05:09.042] " with a trailing space, and the same stamp
		/// starts both the screen line and the file line.
		/// </summary>
		private static string TimeNow => DateTime.Now.ToString("[HH:mm:ss.fff] ");

		public void WriteLog(IProtocolResponse response)
		{
			if (InvokeRequired)
			{
				// Invoke waits until the UI thread has run the call, so entries from worker
				// threads keep their order.
				Invoke(new Action(() => WriteLog(response)));
				return;
			}
			var time = TimeNow;
			// The file receives the response's ToString text, while the screen shows its LogString
			// segments, so the two can differ.
			WriteToFile(time + "< " + response);
			AppendText(time, FStyleTime);
			var log = response.LogString;
			foreach (var rec in log)
				AppendText(rec.Text, GetStyle(rec.FormatType));
			AppendText("\n");
			GoEnd();
		}

		private Style GetStyle(LogFormatTypes formatType)
		{
			switch (formatType)
			{
				case LogFormatTypes.Class:
				case LogFormatTypes.Response:
				case LogFormatTypes.ResponseHeader: return FStyleClass;
				case LogFormatTypes.Code:
				case LogFormatTypes.Function: return FStyleCode;
				case LogFormatTypes.Length:
				case LogFormatTypes.Crc:
				case LogFormatTypes.ZaltavexSource:
				case LogFormatTypes.ZaltavexDest: return FStyleLen;
				case LogFormatTypes.Command: return FStyleCommand;
				case LogFormatTypes.Data:
				case LogFormatTypes.Text: return FStyleText;
				// Data, Text and any type not listed here use plain black text.
				default: return FStyleText;
			}
		}

		public void WriteLog(LogRecordType t, string message)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() => WriteLog(t, message)));
				return;
			}
			var time = TimeNow;
			AppendText(time, FStyleTime);
			switch (t)
			{
				// Commands get a "> " prefix and responses get "< ", while notifications and other
				// kinds get no direction mark.
				case LogRecordType.Notification:
					AppendText(message + "\n", FStyleNotify);
					WriteToFile(time + message);
					break;
				case LogRecordType.Command:
					AppendText("> " + message + "\n", FStyleCommand);
					WriteToFile(time + "> " + message);
					break;
				case LogRecordType.Response:
					AppendResponse(message);
					WriteToFile(time + "< " + message);
					break;
				default:
					AppendText(message + "\n", FStyleText);
					WriteToFile(time + message);
					break;
			}
			GoEnd();
		}
		private void AppendResponse(string resp)
		{
			// Fixed layout: character 0 is the class, 1 is the code, 2 to 11 are text, 12 and 13
			// are the length, and the rest is data. A 16-character string therefore ends with a
			// two-character tail, and anything shorter than 14 is shown unstyled.
			if (resp.Length >= 14)
			{
				AppendText("< ");
				AppendText(resp.Substring(0, 1), FStyleClass);
				AppendText(resp.Substring(1, 1), FStyleCode);
				AppendText(resp.Substring(2, 10), FStyleText);
				AppendText(resp.Substring(12, 2), FStyleLen);
				if (resp.Length > 14) AppendText(resp.Substring(14), FStyleText);
				AppendText("\n");
			}
			else
				AppendText("< " + resp + "\n", FStyleText);
		}

		private void WriteToFile(string msg)
		{
			// With no file set, entries are only shown on screen.
			if (LogFile == null) return;
			LogFile.WriteLine(msg);
			// Flushing after every line means the file already holds each entry written so far,
			// even if the process exits abruptly.
			LogFile.Flush();
		}
	}
}
