/*
 * Shows a splash screen on its own STA background thread, which runs its own dispatcher loop,
 * while the UI thread loads the composite application and then closes the splash. The UI thread
 * waits on FEvent until the splash has been created and shown, so FSplash is never read before it
 * is assigned.
 */
using System.Threading;
using System.Windows.Threading;

namespace Zalnovel.Ide
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        readonly ManualResetEvent FEvent = new ManualResetEvent(false);
        private SplashScreen FSplash;

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);

            System.Threading.Thread thread = new System.Threading.Thread(ThreadStartingPoint);
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            // Blocks startup until ThreadStartingPoint has set FSplash.
            FEvent.WaitOne();
            CompositeApplication.Instance.Load(FSplash.Splash);
            FSplash.CloseThreadSafe();
        }

        void ThreadStartingPoint()
        {
            FSplash = new SplashScreen();
            FSplash.Show();
            FEvent.Set();
            System.Windows.Threading.Dispatcher.Run();
        }
    }
}
