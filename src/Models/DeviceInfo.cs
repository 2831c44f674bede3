using System.ComponentModel;

namespace QuasaRix.Models
{
    /// <summary>
    /// A WSL distribution that has the valvavia systemd unit, with the unit's state.
    /// </summary>
    public class DeviceInfo : INotifyPropertyChanged
    {
        private string _status = "";

        public event PropertyChangedEventHandler? PropertyChanged;

        public string DistroName { get; set; } = "";

        /// <summary>
        /// The word that `systemctl is-active valvavia` prints: "active", "inactive", "failed", ...
        /// </summary>
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                // IsOnline is derived from Status, so the list's "Turn on"/"Turn off" trigger
                // follows it too.
                PropertyChanged?.Invoke(this, new(nameof(Status)));
                PropertyChanged?.Invoke(this, new(nameof(IsOnline)));
            }
        }

        public bool IsOnline => Status == "active";
    }
}
