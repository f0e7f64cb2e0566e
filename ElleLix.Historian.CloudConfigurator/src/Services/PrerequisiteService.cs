namespace ElleLix.Historian.CloudConfigurator.Services
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using ElleLix.Diagnostics;
    using ElleLix.Historian.CloudConfigurator.Models;
    using ElleLix.Historian.CloudConfigurator.Properties;

    /// <summary>
    /// Responsible for loading prerequisites assembly if any.
    /// </summary>
    /// <remarks> Usage syntax: putting the file in above path and check if the properties(PublisherPrereq* as follows) are not null to trace the succeeding steps or verify the prerequisites. </remarks>
    internal static class PrerequisiteService
    {
        /// <summary>
        /// Gets or sets the publisher prerequisite object, loaded using  MEF dynamically. 
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(IPublisherContract))]
        public static IPublisherContract PublisherPrerequisites { get; set; }

        /// <summary>
        /// Loads if assembly exists.
        /// </summary>
        /// <param name="pubError">Publisher error object.</param>
        /// <returns>Returns true if assembly is loaded successfully, false otherwise.</returns>
        internal static bool LoadPrerequisitesAssembly(out PublisherError pubError)
        {
            pubError = null;
            // The loaded plugin is cached, so the config is read only until a load succeeds.
            if (PublisherPrerequisites != null)
            {
                return true;
            }

            try
            {
                // if the path is empty, there is no prerequisite
                string path = System.Configuration.ConfigurationManager.AppSettings["PublisherPrerequisite"];

                if (string.IsNullOrWhiteSpace(path))
                {
                    // Returns false with a null error when nothing is configured; callers must
                    // tell that apart from a load failure, which sets pubError.
                    return false;
                }

                // The first class implementing IPublisherContract by name is used; if none exists
                // First throws and this is reported as a load error.
                PublisherPrerequisites = (IPublisherContract)Activator.CreateInstance(Assembly.LoadFrom(path).GetTypes().Where(type => type.IsClass && (type.GetInterface("IPublisherContract") != null)).First());
            }
            catch (Exception exp)
            {
                Logger.LogError(exp.Message);
                if (exp.InnerException != null)
                {
                    Logger.LogError(exp.InnerException.Message);
                }

                pubError = new PublisherError()
                {
                    ErrorTitle = Resource.ErrorWhenLoadingPreReqAssemblyTitle,
                    ErrorMessage = Resource.ErrorWhenLoadingPreReqAssembly,
                    ErrorActions = null,
                };
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verifies if prerequisites are set if any.
        /// </summary>
        /// <param name="publisherData">Object containing publisher data.</param>
        /// <param name="pubError">Publisher error object.</param>
        /// <returns>True if prerequisites are sucessfully validated, false otherwise.</returns>
        internal static bool ArePrerequisitesMeet(object publisherData, out PublisherError pubError)
        {
            pubError = null;

            if (PublisherPrerequisites == null)
            {
                // No plugin means there are no prerequisites, so the check passes.
                return true;
            }

            // The data has to be set before the check, since the plugin reads it from the
            // property.
            PublisherPrerequisites.PublisherData = publisherData;

            if (!PublisherPrerequisites.ArePrerequisitesMeet())
            {
                pubError = new PublisherError()
                {
                    ErrorTitle = PublisherPrerequisites.ErrorMessageTitle,
                    ErrorMessage = PublisherPrerequisites.ErrorMessage,
                    ErrorActions = null,
                };
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the publisher error.
        /// </summary>
        /// <param name="errorCode">Publisher error code.</param>
        /// <returns>Publisher error object.</returns>
        internal static PublisherError GetPublisherEror(int errorCode)
        {
            if (PublisherPrerequisites == null)
            {
                // A null result makes the caller show a generic error without Retry.
                return null;
            }

            // pass the publisher failure code and get the right error message and title for failure
            PublisherPrerequisites.SetErrorMessageBasedOnCode(errorCode);
            return new PublisherError()
            {
                ErrorTitle = PublisherPrerequisites.ErrorMessageTitle,
                ErrorMessage = PublisherPrerequisites.ErrorMessage,
                ErrorActions = null,
            };
        }
    }
}
