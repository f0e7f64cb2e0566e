namespace ElleLix.Historian.CloudConfigurator.ViewModels
{
    using System.ComponentModel;

    /// <summary>
    /// Base of the view models: tells the view which property changed.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
