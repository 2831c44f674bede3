namespace QuasaRix.Services
{
    /// <summary>
    /// The outcome of an install: Success when the script exited 0, and the serial number it
    /// printed, null when it printed none.
    /// </summary>
    public record InstallResult(bool Success, string? SerialNumber);

    /// <summary>
    /// Installs Valvavia in a distribution by running the portal's install script there.
    /// </summary>
    public class ValvaviaService
    {
        private const string SerialPrefix = "Serial number:";

        private readonly WslService _wsl = new();

        /// <summary>
        /// Runs `curl -fsSL url | bash` as root in the distribution, each line to log as it comes.
        /// url is one that the install view has already validated.
        /// </summary>
        public async Task<InstallResult> RunInstallScriptAsync(string distro, string url, Action<string> log)
        {
            // pipefail makes a failed download fail the whole command.
            var (exitCode, lines) = await _wsl.RunInDistroAsync(
                distro, log, "bash", "-c", $"set -o pipefail; curl -fsSL {url} | bash");
            var serial = lines.LastOrDefault(l => l.StartsWith(SerialPrefix))?[SerialPrefix.Length..].Trim();
            return new(exitCode == 0, serial);
        }
    }
}
