using System.Windows;
using QuasaRix.Services;
using QuasaRix.Views;

namespace QuasaRix
{
    /// <summary>
    /// What the wizard gathers, kept across its steps.
    /// </summary>
    public class WizardState
    {
        public string InstallUrl { get; set; } = "";
        public string DistroName { get; set; } = "";
        public string SerialNumber { get; set; } = "";
    }

    /// <summary>
    /// The Add device wizard: shows its steps in order above a Back and a Next button.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly Func<MainWindow, IWizardStep>[] Steps =
        [
            shell => new WelcomeView(shell),
            shell => new ValvaviaInstallView(shell),
            shell => new SuccessView(shell),
        ];

        private int _stepIndex;
        private IWizardStep? _current;

        public WizardState State { get; } = new();

        public MainWindow()
        {
            InitializeComponent();
            // Valvavia goes on this PC's default distribution, the first one WSL lists.
            Loaded += async (_, _) =>
                State.DistroName = (await new WslService().ListDistrosAsync()).FirstOrDefault() ?? "";
            ShowStep(0);
        }

        public void AdvanceStep()
        {
            if (_stepIndex + 1 < Steps.Length) ShowStep(_stepIndex + 1);
            else Close();
        }

        public void SetNextEnabled(bool enabled) => NextButton.IsEnabled = enabled;

        public void SetBackEnabled(bool enabled) => BackButton.IsEnabled = enabled;

        public void SetNextText(string text) => NextButton.Content = text;

        private void ShowStep(int index)
        {
            _stepIndex = index;
            // Set before the step is built, so the step's constructor can override them.
            SetNextEnabled(true);
            SetNextText(index == Steps.Length - 1 ? "Finish" : "Next");
            SetBackEnabled(index > 0);
            _current = Steps[index](this);
            StepHost.Content = _current;
        }

        private void Next_Click(object sender, RoutedEventArgs e) => _current?.OnNextRequested();

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (_stepIndex > 0) ShowStep(_stepIndex - 1);
        }
    }
}
