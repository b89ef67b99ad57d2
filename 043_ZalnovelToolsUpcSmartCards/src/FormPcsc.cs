/*
 * A window lists the card readers and takes an APDU as hex text. Sending transmits it to the
 * selected reader and logs the request and the answer both to the notifier and to the window's own
 * text box. SendApdu may run off the UI thread: it reads the selection through Invoke and appends
 * to the box through BeginInvoke. Errors from the button are only logged, while errors from a
 * direct call reach the caller.
 */
using System;
using System.Windows.Forms;
using PcscReader;
using Zalnovel.Tools.Upc.Common;

namespace Zalnovel.Tools.Upc.SmartCards
{
    /// <summary>
    /// Sends APDUs (hex text) to the chosen card reader and shows each exchange.
    /// </summary>
    public class FormPcsc : Form
    {
        private readonly INotify FNotifier;
        private readonly ComboBox FReaders = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox FApdu = new TextBox { Dock = DockStyle.Top, Text = "00A4040000" };
        private readonly Button FSend = new Button { Dock = DockStyle.Top, Text = "Послать APDU" };
        private readonly TextBox FLog = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public FormPcsc(IActionEndpoint endpoint, INotify notifier)
        {
            FNotifier = notifier;
            Text = "Смарт-карты";
            Width = 500;
            Height = 350;
            // Docked controls are laid out from the last added to the first, so FReaders ends on
            // top and FLog, added first, fills what is left.
            Controls.AddRange(new Control[] { FLog, FSend, FApdu, FReaders });
            FReaders.Items.AddRange(CardReader.ListReaders());
            if (FReaders.Items.Count > 0) FReaders.SelectedIndex = 0;
            FSend.Click += (s, e) =>
            {
                try { SendApdu(FApdu.Text); }
                catch (Exception ex) { Log(ex.Message); }
            };
        }

        /// <summary>
        /// Returns the card's answer as hex text.
        /// </summary>
        public object SendApdu(string apdu)
        {
            var reader = (string)Invoke(new Func<string>(() => FReaders.SelectedItem as string));
            if (reader == null) throw new InvalidOperationException("Нет считывателя");
            Log("> " + apdu);
            // Spaces are removed before Stuff.HexToArray, and the dashes in BitConverter's output
            // are dropped, so the bytes 90 00 come back as "9000".
            var answer = BitConverter.ToString(new CardReader(reader).Transmit(Stuff.HexToArray(apdu.Replace(" ", "")))).Replace("-", "");
            Log("< " + answer);
            return answer;
        }

        private void Log(string msg)
        {
            FNotifier.WriteLog(msg);
            BeginInvoke(new Action(() => FLog.AppendText(msg + Environment.NewLine)));
        }
    }
}
