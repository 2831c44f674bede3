using QuasaRix.Services;

namespace QuasaRix.Tests
{
    /// <summary>
    /// Runs the services against stubs/wsl.exe, over distributions made in a temporary folder.
    /// One class, so the tests that set the process's environment run one at a time.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private const string InstallUrl = "https://install.device-portal.example/install/token-1234abcd";

        private readonly string _root = Directory.CreateTempSubdirectory("wsl-stub-").FullName;
        private readonly WslService _wsl = new();
        private readonly List<string> _log = new();

        public ServiceTests()
        {
            // stubs/ lies beside tests/ somewhere above the test's output folder.
            var top = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(top, "stubs", "wsl.exe"))) top = Path.GetDirectoryName(top)!;
            Environment.SetEnvironmentVariable("PATH",
                Path.Combine(top, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("WSL_STUB_ROOT", _root);
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// A distribution, with the valvavia unit in the given state unless that is null.
        /// </summary>
        private void MakeDistro(string name, string? valvaviaState = null)
        {
            var dir = Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
            if (valvaviaState == null) return;
            File.WriteAllText(Path.Combine(dir, "valvavia.service"), "[Unit]\n");
            File.WriteAllText(Path.Combine(dir, "valvavia.state"), valvaviaState + "\n");
        }

        [Fact]
        public async Task ListsOnlyTheDistrosWithValvavia()
        {
            MakeDistro("Debian");
            MakeDistro("Ubuntu", "active");
            // Turned off, but installed: still a device.
            MakeDistro("Alpine", "inactive");

            var devices = await _wsl.ListDistrosWithValvaviaAsync();

            Assert.Equal(["Alpine", "Ubuntu"], devices.Select(d => d.DistroName));
            Assert.False(devices[0].IsOnline);
            Assert.Equal("active", devices[1].Status);
            Assert.True(devices[1].IsOnline);
        }

        [Fact]
        public async Task TurnsValvaviaOffAndOn()
        {
            MakeDistro("Ubuntu", "active");
            var device = Assert.Single(await _wsl.ListDistrosWithValvaviaAsync());
            var changed = new List<string?>();
            device.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            await _wsl.StopValvaviaAsync(device.DistroName, _log.Add);
            device.Status = await _wsl.GetValvaviaStatusAsync(device.DistroName);
            Assert.Equal("inactive", device.Status);
            Assert.False(device.IsOnline);
            Assert.Contains("IsOnline", changed);

            await _wsl.StartValvaviaAsync(device.DistroName, _log.Add);
            device.Status = await _wsl.GetValvaviaStatusAsync(device.DistroName);
            Assert.True(device.IsOnline);
        }

        [Fact]
        public async Task UninstallRemovesTheDevice()
        {
            MakeDistro("Ubuntu", "active");

            Assert.True(await _wsl.UninstallValvaviaAsync("Ubuntu", _log.Add));

            Assert.Empty(await _wsl.ListDistrosWithValvaviaAsync());
            Assert.NotEmpty(_log);
        }

        [Fact]
        public async Task UninstallFailsOnAMissingDistro()
        {
            MakeDistro("Ubuntu", "active");

            Assert.False(await _wsl.UninstallValvaviaAsync("Missing", _log.Add));

            Assert.Contains(_log, l => l.Contains("no distribution"));
        }

        [Fact]
        public async Task ListsNothingWithoutDistros()
        {
            Assert.Empty(await _wsl.ListDistrosAsync());
            Assert.Empty(await _wsl.ListDistrosWithValvaviaAsync());
        }

        [Fact]
        public async Task InstallAddsAnOnlineDeviceWithItsSerial()
        {
            MakeDistro("Ubuntu");

            var result = await new ValvaviaService().RunInstallScriptAsync("Ubuntu", InstallUrl, _log.Add);

            Assert.True(result.Success);
            Assert.False(string.IsNullOrWhiteSpace(result.SerialNumber));
            Assert.Contains(_log, l => l.EndsWith(result.SerialNumber!));
            var device = Assert.Single(await _wsl.ListDistrosWithValvaviaAsync());
            Assert.True(device.IsOnline);
        }

        [Fact]
        public async Task InstallFailsOnAMissingDistro()
        {
            MakeDistro("Ubuntu");

            var result = await new ValvaviaService().RunInstallScriptAsync("Missing", InstallUrl, _log.Add);

            Assert.False(result.Success);
            Assert.Null(result.SerialNumber);
            Assert.Contains(_log, l => l.Contains("no distribution"));
        }
    }
}
