namespace TelraNia.ViewModels
{
    /// <summary>
    /// The steps of the send-alert wizard, passed as int through SetWizardStep. MessageComposer
    /// is 0, the initial value of SendAlertViewModel's stored step.
    /// </summary>
    public enum Wizard
    {
        MessageComposer = 0,
        Recipients = 1,
        AlertSelector = 2,
        Summary = 3
    }
}
