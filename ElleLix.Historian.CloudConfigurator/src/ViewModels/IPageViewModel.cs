namespace ElleLix.Historian.CloudConfigurator.ViewModels
{
    /// <summary>
    /// Marks the view model of a page the window can navigate to.
    /// </summary>
    public interface IPageViewModel
    {
    }
}
