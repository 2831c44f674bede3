using System.Windows;
using Forms = System.Windows.Forms;

namespace QuasaRix
{
    /// <summary>
    /// Starts the management window and keeps the app alive in the notification area; only the
    /// tray's Quit ends it.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set only by Quit, so that ManagementWindow lets its close go through instead of hiding.
        /// </summary>
        public static bool IsQuitting { get; private set; }

        private Forms.NotifyIcon? _trayIcon;
        private ManagementWindow? _window;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            _window = new();
            _window.Show();

            var menu = new Forms.ContextMenuStrip();
            menu.Items.Add("Open", null, (_, _) => ShowWindow());
            menu.Items.Add("Quit", null, (_, _) => Quit());
            _trayIcon = new()
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = "Valvavia",
                ContextMenuStrip = menu,
                Visible = true,
            };
            _trayIcon.DoubleClick += (_, _) => ShowWindow();
        }

        private void ShowWindow()
        {
            _window?.Show();
            _window?.Activate();
        }

        private void Quit()
        {
            IsQuitting = true;
            // Removed before shutting down, or the icon lingers in the tray until hovered.
            _trayIcon?.Dispose();
            Shutdown();
        }
    }
}
