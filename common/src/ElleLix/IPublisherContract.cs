namespace ElleLix
{
    /// <summary>
    /// A publisher's prerequisites plug-in: the configurator hands it the publisher's data, asks
    /// whether the prerequisites are met, and shows the message and title it sets.
    /// </summary>
    public interface IPublisherContract
    {
        object PublisherData { get; set; }

        string ErrorMessage { get; set; }

        string ErrorMessageTitle { get; set; }

        bool ArePrerequisitesMeet();

        void SetErrorMessageBasedOnCode(int code);
    }
}
