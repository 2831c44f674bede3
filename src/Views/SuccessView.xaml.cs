/*
 * Final wizard step that shows the serial number saved in the shell's shared state and can open
 * the portal in the default browser. Next hands control back to the shell through AdvanceStep.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRix.Views
{
    public partial class SuccessView : UserControl, IWizardStep
    {
        private readonly MainWindow _shell;

        public SuccessView(MainWindow shell)
        {
            InitializeComponent();
            _shell = shell;

            // A serial that is null, empty or only whitespace hides the whole box instead of
            // showing a blank value.
            if (!string.IsNullOrWhiteSpace(_shell.State.SerialNumber))
            {
                SerialText.Text = _shell.State.SerialNumber;
            }
            else
            {
                SerialBox.Visibility = Visibility.Collapsed;
            }
        }

        public void OnNextRequested()
        {
            _shell.AdvanceStep();
        }

        private void OpenPortal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://my.device-portal.example") { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
