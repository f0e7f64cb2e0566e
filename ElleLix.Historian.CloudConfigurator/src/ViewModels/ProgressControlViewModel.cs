namespace ElleLix.Historian.CloudConfigurator.ViewModels
{
    /// <summary>
    /// A view model that can lay a progress overlay with a message over its page.
    /// </summary>
    public class ProgressControlViewModel : BaseViewModel
    {
        public bool IsProgressVisible { get; private set; }

        public string ProgressMessage { get; private set; }

        public void Show(string message)
        {
            this.ProgressMessage = message;
            this.IsProgressVisible = true;
            this.OnPropertyChanged("ProgressMessage");
            this.OnPropertyChanged("IsProgressVisible");
        }

        public void Hide()
        {
            this.IsProgressVisible = false;
            this.OnPropertyChanged("IsProgressVisible");
        }
    }
}
