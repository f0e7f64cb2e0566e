namespace ElleLix.Historian.CloudConfigurator
{
    /// <summary>
    /// The pages the view models ask the window to show.
    /// </summary>
    public enum ViewModelNavigate
    {
        GoToModeSelection,
        GoToInTouchAppSelection,
        GoToRegistrationScreenSelection,
        GoToRegistrationSuccessScreenSelection,
        ShowPublisherError,
    }
}
