using System;
using Zalnovel.Diagnostics;
using Zalnovel.Meta;

namespace Zalnovel.Ide
{
    /// <summary>
    /// The window shown on its own thread while the IDE loads. It is also the logging stream the
    /// plug-ins write to while they load; the last message is shown.
    /// </summary>
    public partial class SplashScreen : ILoggingStream
    {
        public SplashScreen()
        {
            InitializeComponent();
        }

        public ILoggingStream Splash
        {
            get { return this; }
        }

        public void RegisterMessage(Severity s, string message)
        {
            // Called from the loading thread, so the text is set on the splash thread.
            Dispatcher.BeginInvoke(new Action(() => edMessage.Text = message));
        }

        public void CloseThreadSafe()
        {
            Dispatcher.Invoke(new Action(Close));
        }
    }
}
