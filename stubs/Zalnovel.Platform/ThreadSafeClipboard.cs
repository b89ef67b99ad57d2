// Stand-in for the maker's Zalnovel.Platform clipboard helper: puts text on the clipboard from any thread.
using System.Threading;
using System.Windows.Forms;

namespace Zalnovel.Platform
{
    public static class ThreadSafeClipboard
    {
        /// <summary>
        /// The clipboard needs an STA thread, so the text is set on one and the caller waits for it.
        /// </summary>
        public static void SetText(string text)
        {
            var thread = new Thread(() => Clipboard.SetDataObject(text, true));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
