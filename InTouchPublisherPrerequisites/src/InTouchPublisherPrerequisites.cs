/*
 * Decides whether publishing from InTouch can go ahead, using InTouchHelper. ArePrerequisitesMeet
 * first checks that tagname.x exists under the application path read from win.ini. It then checks
 * that the tag file can be opened for reading. On failure it fills ErrorMessage and
 * ErrorMessageTitle from resources for the caller to show.
 */
namespace ElleLix
{
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Resources;
    using ElleLix.Historian.InTouchTagImport;

    /// <summary>
    /// Prerequisites of InTouch publisher.
    /// </summary>
    [Export(typeof(IPublisherContract))]
    public class InTouchPublisherPrerequisites : IPublisherContract
    {
        public object PublisherData
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public string ErrorMessageTitle
        {
            get;
            set;
        }

        public bool ArePrerequisitesMeet()
        {
            bool prerequisitesAreMet = false;

            if (!InTouchHelper.IsInTouchInstalled())
            {
                ErrorMessage = Resources.InTouchApplicationNotFound;
                ErrorMessageTitle = Resources.InTouchApplicationNotFoundTitle;
            }
            else if (!InTouchHelper.CanAccessTagNameFile((string)PublisherData, false))
            {
                // Passing false skips the appedit.lok check, so reaching here means tagname.x
                // could not be opened for reading; a null or empty PublisherData falls back to the
                // win.ini application path.
                ErrorMessage = Resources.WindowMakerNeedsToBeClosed;
                ErrorMessageTitle = Resources.WindowMakerNeedsToBeClosedTitle;
            }
            else
            {
                prerequisitesAreMet = true;
            }

            return prerequisitesAreMet;
        }

        public void SetErrorMessageBasedOnCode(int code)
        {
            // Code 201 reuses the close-WindowMaker message; any other code, such as 42, is
            // formatted into the generic message with the invariant culture.
            if (code == 201)
            {
                ErrorMessage = Resources.WindowMakerNeedsToBeClosed;
                ErrorMessageTitle = Resources.WindowMakerNeedsToBeClosedTitle;
            }
            else
            {
                ErrorMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.GenericErrorMessage,
                    code);
                
                ErrorMessageTitle = Resources.GenericErrorTitle;
            }
        }
    }
}
