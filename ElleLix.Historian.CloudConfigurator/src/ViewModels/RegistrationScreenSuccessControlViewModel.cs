namespace ElleLix.Historian.CloudConfigurator.ViewModels
{
    /// <summary>
    /// View Model for the registration screen success control.
    /// </summary>
    public class RegistrationScreenSuccessControlViewModel : BaseViewModel, IPageViewModel
    {
    }
}
