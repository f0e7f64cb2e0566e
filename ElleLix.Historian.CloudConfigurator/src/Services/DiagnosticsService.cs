namespace ElleLix.Historian.CloudConfigurator.Services
{
    using System;
    using System.Configuration;
    using System.Net;
    using ElleLix.Diagnostics;

    /// <summary>
    /// Diagnostics related helper methods.
    /// </summary>
    public static class DiagnosticsService
    {
        /// <summary>
        /// Ensures that the host can access MELNOVO Insight.
        /// </summary>
        /// <returns>True if access. False otherwise.</returns>
        public static bool CanAccessGalletoOnline()
        {
            try
            {
                Logger.LogTrace("Checking if MELNOVO Insight can be accessed.");

                // Set the application protocol to TLS1.1 and TLS1.2 since older protocols are obsolete.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var httpRequest = WebRequest.Create(ConfigurationManager.AppSettings["DataSourceRegistrationUrl"]);
                // A non-success HTTP status throws WebException here, so it reaches the catch and
                // returns false; a response is disposed, which gives its connection back.
                using var httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                Logger.LogTrace("Finished checking if MELNOVO Insight can be accessed. Status Code: " + httpResponse.StatusCode.ToString());

                return httpResponse.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while checking if MELNOVO Insight can be accessed: " + e?.ToString());
                return false;
            }
        }
    }
}
