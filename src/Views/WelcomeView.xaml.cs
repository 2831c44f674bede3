/*
 * First wizard step: it relabels the shell's Next button "Get started", advances through the shell
 * when Next is pressed, and opens clicked hyperlinks in the default browser.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QuasaRix.Views
{
    public partial class WelcomeView : UserControl, IWizardStep
    {
        private readonly MainWindow _shell;

        public WelcomeView(MainWindow shell)
        {
            InitializeComponent();
            _shell = shell;
            _shell.SetNextText("Get started");
        }

        public void OnNextRequested()
        {
            _shell.AdvanceStep();
        }

        private void Hyperlink_Navigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch
            {
            }
            // Set even when the launch threw and was ignored, so the event never bubbles on
            // unhandled.
            e.Handled = true;
        }
    }
}
