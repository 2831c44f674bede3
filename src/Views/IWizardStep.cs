namespace QuasaRix.Views
{
    /// <summary>
    /// A step shown in the wizard shell; the shell's Next button calls OnNextRequested.
    /// </summary>
    public interface IWizardStep
    {
        void OnNextRequested();
    }
}
