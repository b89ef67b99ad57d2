/*
 * Code-behind for a WPF view that loads text from the clipboard or a dump file, strips spaces and
 * newlines, and shows the result in a second text box. Text starting with "IM" loses that prefix,
 * and the rest goes to TlvDecoderView.Decompress. Opening a file runs the decode step at once, and
 * copying goes through ThreadSafeClipboard.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Zalnovel.Platform;

namespace Zalnovel.Ide.Plugins.Emv {
    /// <summary>
    /// Логика взаимодействия для DecoderView.xaml
    /// </summary>
    public partial class DecoderView {
        public DecoderView() 
        {
            InitializeComponent();
        }

        private void PasteClick(object sender, RoutedEventArgs e)
        {
            txtData.Text = Clipboard.GetText();
        }

        private void OpenDumpClick(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Файлы дампов карт (*.card)|*.card|Все файлы (*.*)|*.*";
            if (dialog.ShowDialog() == true)
            {
                // The dump is read as code page 1251 rather than the reader's default UTF-8.
                using (StreamReader sr = new StreamReader(File.OpenRead(dialog.FileName), Encoding.GetEncoding(1251)))
                {
                    txtData.Text = sr.ReadToEnd();
                    // DecodeClick uses neither argument, so passing this handler's sender and args
                    // is harmless.
                    DecodeClick(sender, e);
                }
            }
        }

        private void TxtData_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtData.SelectAll();          
        }

        private void TxtData_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A while the key is down selects the whole input.
            if (e.KeyStates == KeyStates.Down && e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                txtData.SelectAll();

        }

        private void txtData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            txtData.SelectAll();
        }

        private void CopyClick(object sender, RoutedEventArgs e) 
        {
            string data = edDecoded.Text;
            ThreadSafeClipboard.SetText(data);
        }

        private void SelectAllClick(object sender, ExecutedRoutedEventArgs e) 
        {
            edDecoded.SelectAll();
        }

        private void DecodeClick(object sender, RoutedEventArgs e) 
        {
            // Only spaces and "\n" are removed, so tabs and "\r" remain; for example "IM ab\ncd"
            // becomes "IMabcd", and "abcd" is decompressed.
            string init = txtData.Text.Replace(" ", "").Replace("\n", "");
            if (init.StartsWith("IM"))
            {
                try
                {
                    init = TlvDecoderView.Decompress(init.Substring(2));
                }
                catch (Exception)
                {
                    // After the error, init still holds the stripped text with its "IM" prefix,
                    // and that is what is shown.
                    MessageBox.Show("Ошибка распаковки!");
                }
            }

            edDecoded.Text = init;
        }
    }
}
