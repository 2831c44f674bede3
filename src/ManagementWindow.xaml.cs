using System.Windows;
using System.Windows.Controls;
using QuasaRix.Models;
using QuasaRix.Services;

namespace QuasaRix
{
    public partial class ManagementWindow : Window
    {
        /// <summary>
        /// One WslService per window; every list, status, start, stop and uninstall call goes
        /// through it.
        /// </summary>
        private readonly WslService _wsl = new();
        /// <summary>
        /// Bound once as DeviceList.ItemsSource, so refreshes clear and refill this same instance
        /// instead of replacing it.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<DeviceInfo> _devices = new();

        public ManagementWindow()
        {
            InitializeComponent();

            // Show the build stamp so we know which version of the app is
            // actually running. Version comes from the assembly version and
            // BuildDate from the assembly metadata.
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var version = asm.GetName().Version?.ToString(3) ?? "?";
            var buildDate = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                .OfType<System.Reflection.AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "BuildDate")?.Value;
            // With no BuildDate metadata the stamp is just the version, with no "released" part.
            var suffix = string.IsNullOrEmpty(buildDate) ? "" : $" · released {buildDate}";
            BuildStamp.Text = $"v{version}{suffix}";
            DeviceList.ItemsSource = _devices;
            // Scanning waits for Loaded so the overlay and list exist before the first refresh.
            Loaded += async (_, _) => await RefreshAsync();
        }

        private async System.Threading.Tasks.Task RefreshAsync()
        {
            ShowWorking("Scanning for Valvavia devices...");
            try
            {
                var devices = await _wsl.ListDistrosWithValvaviaAsync();
                // Clear then refill rather than merge, so devices that vanished since the last
                // scan drop out of the list.
                _devices.Clear();
                foreach (var d in devices) _devices.Add(d);
                EmptyState.Visibility = _devices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                // Add device is only offered while no device is listed.
                AddDeviceButton.Visibility = _devices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            finally
            {
                // The overlay is hidden even when the scan throws, so the window never stays
                // blocked.
                HideWorking();
            }
        }

        private async void Toggle_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not DeviceInfo device) return;
            // Captured before the await so the log line and the chosen action agree even if Status
            // changes meanwhile.
            var isOnline = device.IsOnline;
            ShowWorking(isOnline
                ? $"Turning off valvavia on {device.DistroName}..."
                : $"Turning on valvavia on {device.DistroName}...");

            // Open the log section so the user can see the systemctl output
            // (success OR failure). Same pattern the wizard's install step uses.
            LogContainer.Visibility = Visibility.Visible;
            // Logged before the call so the command line precedes its own output in the log.
            AppendLog($"[wizard] systemctl {(isOnline ? "stop" : "start")} valvavia (on {device.DistroName})");

            if (isOnline)
                await _wsl.StopValvaviaAsync(device.DistroName, AppendLog);
            else
                await _wsl.StartValvaviaAsync(device.DistroName, AppendLog);

            // Status is reread from the distro rather than assumed from which action ran, so a
            // failed start or stop shows its real state.
            device.Status = await _wsl.GetValvaviaStatusAsync(device.DistroName);
            HideWorking();
        }

        private async void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not DeviceInfo device) return;

            // Two-step confirm because uninstall is destructive — the user
            // loses remote access until they re-install. Use the standard
            // Windows MessageBox so the dialog matches the OS chrome.
            var result = MessageBox.Show(
                $"Uninstall Valvavia from {device.DistroName}?\n\n" +
                "This removes the valvavia agent, systemd unit, and tunnel credentials. " +
                "The Linux distribution itself stays installed so you can still use it for other things.\n\n" +
                "This can't be undone. To reinstall you'll need a fresh install URL from my.device-portal.example.",
                "Uninstall Valvavia",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Warning);
            // Anything but OK, including closing the dialog, leaves the device untouched.
            if (result != MessageBoxResult.OK) return;

            // Open the log section so the user sees the uninstall progress.
            LogContainer.Visibility = Visibility.Visible;
            ShowWorking($"Uninstalling Valvavia from {device.DistroName}...");
            AppendLog($"[wizard] curl -fsSL https://install.device-portal.example/uninstall | bash (on {device.DistroName})");
            var ok = await _wsl.UninstallValvaviaAsync(device.DistroName, AppendLog);
            HideWorking();

            // On failure the list is not refreshed, so the device stays listed and the log keeps
            // the error.
            if (!ok)
            {
                AppendLog("[wizard] Uninstall failed. See details above.");
                return;
            }
            await RefreshAsync();
        }

        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            var wizard = new MainWindow { Owner = this };
            // Rescans when the wizard closes, whether or not it finished an install.
            wizard.Closed += async (_, _) => await RefreshAsync();
            wizard.Show();
        }

        private async void Refresh_Click(object sender, RoutedEventArgs e) => await RefreshAsync();

        /// <summary>
        /// Intercepts the close and hides the window instead, so the app keeps
        /// running. When App.IsQuitting is set the close goes through.
        /// </summary>
        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a quit sets IsQuitting; every other close just hides the window.
            if (App.IsQuitting) return;
            e.Cancel = true;
            Hide();
        }

        private void ShowWorking(string message)
        {
            WorkingText.Text = message;
            WorkingOverlay.Visibility = Visibility.Visible;
        }

        private void HideWorking() => WorkingOverlay.Visibility = Visibility.Collapsed;

        private void AppendLog(string line)
        {
            // Invoke blocks the calling worker until the line is written, so output stays in
            // order.
            Dispatcher.Invoke(() =>
            {
                LogOutput.AppendText(line + Environment.NewLine);
                LogOutput.ScrollToEnd();
            });
        }
    }
}
