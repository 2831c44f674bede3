using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using QuasaRix.Services;

namespace QuasaRix.Views
{
    /// <summary>
    /// Accepts any of:
    ///   token:   1a2b3c4d...
    ///   url:     the full install URL ending in /install/1a2b3c4d...
    ///   command: the full install command copied from the portal
    /// and extracts a clean URL before handing it off to the install script.
    /// </summary>
    public partial class ValvaviaInstallView : UserControl, IWizardStep
    {
        /// <summary>
        /// Whole-input match: the text must be exactly the install URL with an 8 to 128 character
        /// token.
        /// </summary>
        private static readonly Regex UrlPattern = new(
            @"^https://install\.device-portal\.example/install/[A-Za-z0-9_\-]{8,128}$",
            RegexOptions.Compiled);

        // Finds an install URL anywhere inside arbitrary pasted text, such as
        // a full install command. We only capture the URL and throw away
        // everything else.
        private static readonly Regex UrlExtractor = new(
            @"https://install\.device-portal\.example/install/[A-Za-z0-9_\-]{8,128}",
            RegexOptions.Compiled);

        /// <summary>
        /// A bare token must also be the entire trimmed input; the same character set as the URL
        /// form.
        /// </summary>
        private static readonly Regex TokenPattern = new(
            @"^[A-Za-z0-9_\-]{8,128}$",
            RegexOptions.Compiled);

        // Windows-flavoured install links carry the token as a query
        // parameter. Match it and extract the token so we can rebuild the
        // Linux install URL.
        private static readonly Regex WinTokenExtractor = new(
            @"install\.device-portal\.example/win\?token=([A-Za-z0-9_\-]{8,128})",
            RegexOptions.Compiled);

        private readonly MainWindow _shell;
        private readonly ValvaviaService _valvavia = new();

        public ValvaviaInstallView(MainWindow shell)
        {
            InitializeComponent();
            _shell = shell;
            // Pre-fill the URL field if the user went Back from the success step
            // and we already captured their install URL during an earlier attempt.
            UrlInput.Text = _shell.State.InstallUrl;
            // Next stays off until an install succeeds here.
            _shell.SetNextEnabled(false);
        }

        public void OnNextRequested()
        {
            _shell.AdvanceStep();
        }

        /// <summary>
        /// Takes whatever the user pasted and returns a validated install URL,
        /// or null if it can't be recognized.
        /// </summary>
        private static string? ExtractUrl(string input)
        {
            // Trimmed here as well because InstallButton_Click passes the untrimmed text.
            input = input.Trim();
            if (input.Length == 0) return null;

            // Order matters: exact URL, then bare token, then the Windows link, then a URL found
            // inside longer text.
            if (UrlPattern.IsMatch(input)) return input;
            if (TokenPattern.IsMatch(input)) return $"https://install.device-portal.example/install/{input}";

            // Full install command or the Windows-flavoured link: extract only
            // the Linux URL and drop everything else.
            var winMatch = WinTokenExtractor.Match(input);
            // Checked before UrlExtractor so a pasted Windows link is turned into the Linux
            // install URL, e.g. ".../win?token=abcdefgh" becomes ".../install/abcdefgh".
            if (winMatch.Success)
                return $"https://install.device-portal.example/install/{winMatch.Groups[1].Value}";
            var linuxMatch = UrlExtractor.Match(input);
            // Only the matched URL is returned; the rest of a pasted command is never passed on.
            if (linuxMatch.Success) return linuxMatch.Value;

            return null;
        }

        private void UrlInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            var raw = UrlInput.Text.Trim();
            var cleaned = ExtractUrl(raw);
            InstallButton.IsEnabled = cleaned != null;
            // No message while the box is empty, only when text is present but unrecognised.
            ValidationText.Text = cleaned == null && raw.Length > 0
                ? "Paste the token, URL, or the install command from my.device-portal.example."
                : "";
        }

        private async void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Parsed again from the box instead of reusing the TextChanged result, so the URL used
            // matches the current text.
            var url = ExtractUrl(UrlInput.Text);
            if (url == null) return;
            // Saved before installing so Back and later attempts can prefill the same URL.
            _shell.State.InstallUrl = url;
            InstallButton.IsEnabled = false;
            UrlInput.IsEnabled = false;
            // Back is re-enabled after the script finishes, whether it succeeded or failed.
            _shell.SetBackEnabled(false); // No back out of the middle of an install
            LogContainer.Visibility = Visibility.Visible;
            AppendLog($"[wizard] Registering {_shell.State.DistroName} with Valvavia...");
            ShowWorking("Running the Valvavia install script — apt updates and package installs can take a few minutes");

            var result = await _valvavia.RunInstallScriptAsync(_shell.State.DistroName, url, AppendLog);

            HideWorking();
            _shell.SetBackEnabled(true);

            if (!result.Success)
            {
                AppendLog("");
                AppendLog("[wizard] Install failed. You can fix the problem shown above and try again.");
                // On failure the input and Install button come back so the user can retry; Next
                // stays disabled.
                UrlInput.IsEnabled = true;
                InstallButton.IsEnabled = true;
                return;
            }

            // A missing serial is stored as empty, which makes SuccessView hide its serial box.
            _shell.State.SerialNumber = result.SerialNumber ?? "";
            AppendLog("");
            AppendLog("[wizard] Install complete. Click Next to finish.");
            _shell.SetNextEnabled(true);
        }

        private void ShowWorking(string message)
        {
            WorkingText.Text = message;
            WorkingOverlay.Visibility = Visibility.Visible;
        }

        private void HideWorking() => WorkingOverlay.Visibility = Visibility.Collapsed;

        private void AppendLog(string line)
        {
            // Updates arrive on worker threads; hop to the UI thread safely.
            Dispatcher.Invoke(() =>
            {
                LogOutput.AppendText(line + System.Environment.NewLine);
                LogOutput.ScrollToEnd();
            });
        }
    }
}
