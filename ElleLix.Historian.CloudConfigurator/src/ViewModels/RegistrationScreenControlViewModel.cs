namespace ElleLix.Historian.CloudConfigurator.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security.Principal;
    using System.Windows;
    using System.Windows.Input;
    using ElleLix.Diagnostics;
    using ElleLix.Historian.CloudConfigurator.Commands;
    using ElleLix.Historian.CloudConfigurator.Models;
    using ElleLix.Historian.CloudConfigurator.Properties;
    using ElleLix.Historian.CloudConfigurator.Services;
    using global::Historian.CBE;
    using global::Historian.DPAPI;
    using HtmlAgilityPack;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// View model for the registration screen control.
    /// </summary>
    public class RegistrationScreenControlViewModel : ProgressControlViewModel, IPageViewModel
    {
        /// <summary>
        /// Assembly name for statistics in the TAG mode.
        /// </summary>
        private const string InTouchStatisticsAssembly = "cyveNor;cyveNor.InTouchStatistics";

        /// <summary>
        /// Assembly name for statistics in the EXCEL mode.
        /// </summary>
        private const string ExcelStatisticsAssembly = "cyveNor;cyveNor.ExcelStatistics";

        /// <summary>
        /// Specifies whether the view should display browser content or not.
        /// </summary>
        private bool isBrowserVisible;

        /// <summary>
        /// Navigation command.
        /// </summary>
        private ICommand _goToNext;

        /// <summary>
        /// Navigation command.
        /// </summary>
        private ICommand _goToModeSelection;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationScreenControlViewModel" /> class.
        /// </summary>
        public RegistrationScreenControlViewModel()
            : base()
        {
            // Show the overlay page.
            this.Show("Connecting to MELNOVO Insight...");
        }

        /// <summary>
        /// Occurs whenever the registration page is requested for display, such as when
        /// encountering an OAuth login page and loading the MFA login page in WebView2.
        /// </summary>
        public event EventHandler ShowRegistrationPageRequested;

        /// <summary>
        /// Gets the command to navigate to main window if Pass Registration details to Publisher completes successfully.
        /// </summary>
        public ICommand OnSuccess
        {
            get
            {
                return this._goToNext ?? (this._goToNext = new RelayCommand(x =>
                {
                    Mediator.Notify(ViewModelNavigate.GoToRegistrationSuccessScreenSelection, string.Empty);
                }));
            }
        }

        /// <summary>
        /// Gets the command to navigate to mode selection.
        /// </summary>
        public ICommand NavigateToModeSelection
        {
            get
            {
                return this._goToModeSelection ?? (this._goToModeSelection = new RelayCommand(x =>
                {
                    Mediator.Notify(ViewModelNavigate.GoToModeSelection, string.Empty);
                }));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the browser control.
        /// </summary>
        public bool IsBrowserVisible
        {
            get { return this.isBrowserVisible; }
            set
            {
                this.isBrowserVisible = value;
                this.OnPropertyChanged("IsBrowserVisible");
            }
        }

        /// <summary>
        /// Passes the encrypted registration details to publisher process.
        /// </summary>
        /// <param name="registrationDetails">Registration information.</param>
        /// <returns>Exit code of publisher process or -1 to indicate failure along with actual error message.</returns>
        public static Tuple<int, string> PassRegistrationDetailsToPublisher(string registrationDetails)
        {
            int publisherExitCode = -1;
            string logStr = string.Empty;

            try
            {
                // The JSON must be rewritten before it is encrypted, because the protected text
                // can no longer be edited; a malformed JSON payload throws here and the method
                // returns -1.
                UpdateRegistrationDetails(ref registrationDetails);
                logStr = ExtractRegistrationDetails(registrationDetails);

                // With no thumbprint configured, the data is protected with DPAPI instead of
                // certificate-based encryption, and the log line reports "DPAPI" accordingly.
                var publisherThumbprint = System.Configuration.ConfigurationManager.AppSettings["PublisherThumbprint"];
                string protectedData = string.IsNullOrWhiteSpace(publisherThumbprint)
                    ? FingerprintedDataProtector.Protect(registrationDetails)
                    : CertificateBasedEncryption.Encrypt(publisherThumbprint, registrationDetails);

                string proxyServerOption = (string)Application.Current.Properties["ProxyAddress"];

                if (!string.IsNullOrEmpty(proxyServerOption))
                {
                    // The proxy is appended after encryption as a plain ";ProxyServer=" suffix, so
                    // both the file and the publisher's -d argument carry it unencrypted.
                    protectedData += string.Format(CultureInfo.InvariantCulture, ";ProxyServer=\"{0}\"", proxyServerOption);
                }

                string publisherExe = ConfigurationManager.AppSettings["PublisherProcess"];

                // Register mode always writes a file, even when a publisher is configured; a blank
                // publisher setting also falls back to the file.
                if (string.IsNullOrWhiteSpace(publisherExe) || App.Mode == PublisherType.RegisterMode)
                {
                    var filePath = WriteRegistrationFile(protectedData);
                    Logger.LogTrace(string.Format(CultureInfo.InvariantCulture, Resources.PassRegistrationDetailsToPublisherWroteRegistrationDetails, logStr, filePath));

                    publisherExitCode = 0;
                }
                else
                {
                    string importFile = string.Empty;
                    string filePath = (string)Application.Current.Properties["ImportFilePath"];
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        importFile = string.Format(CultureInfo.InvariantCulture, "-f \"{0}\"", filePath);
                    }

                    // The protected data is passed on the command line, so its length is limited
                    // by the command line length the OS allows.
                    var arguments = string.Format(CultureInfo.InvariantCulture, "-q {0} -d {1}", importFile, protectedData);

                    // Unknown mode is treated the same as InTouch here, as it is in LoginCompleted
                    // and when choosing the statistics assembly.
                    if ((App.Mode == PublisherType.InTouch) || (App.Mode == PublisherType.Unknown))
                    {
                        if ((Application.Current.Properties["InTouchAppPath"] != null) && (!string.IsNullOrEmpty(Application.Current.Properties["InTouchAppPath"].ToString())))
                        {
                            arguments += string.Format(CultureInfo.CurrentCulture, " -P \"{0}\"", Application.Current.Properties["InTouchAppPath"]);
                        }

                        // The cast assumes the property holds a bool; any other value throws and
                        // the method returns -1.
                        if ((Application.Current.Properties["IncludeAlarmsAndEvents"] != null) && (bool)Application.Current.Properties["IncludeAlarmsAndEvents"])
                        {
                            arguments += " -a \\InTouch!$System";
                        }
                    }

                    var processStartInfo = new ProcessStartInfo(publisherExe)
                    {
                        UseShellExecute = false,
                        Arguments = arguments,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true
                    };

                    using var process = Process.Start(processStartInfo);

                    if (process == null)
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, "Unable to start {0} {1}", publisherExe, arguments));
                    }

                    // This blocks the calling thread with no timeout until the publisher exits;
                    // standard output is redirected but never read, so a publisher that fills that
                    // buffer can stall this wait.
                    process.WaitForExit();
                    publisherExitCode = process.ExitCode;
                    Logger.LogTrace(string.Format(CultureInfo.InvariantCulture, Resources.PassRegistrationDetailsToPublisherExecutedTheImporter, logStr, publisherExe, publisherExitCode));
                }
            }
            catch (Exception ex)
            {
                // do not throw. just return failure. the exit code can be 1 or -1. to differentiate 
                // there is exit code -1 returned.
                logStr = string.Format(CultureInfo.InvariantCulture, Resources.ExceptionDuringPassRegistrationDetailsToPublisher, ex.Message, logStr);
                Logger.LogError(logStr);
            }

            // -1 is kept apart from publisher codes so HandleImportError can replace the message
            // with the text captured here.
            return Tuple.Create(publisherExitCode, logStr);
        }

        /// <summary>
        /// Event handler when the web browser control is completed loading registration page.
        /// </summary>
        /// <param name="htmlDocument">Registration page.</param>
        public void DocumentCompleted(HtmlDocument htmlDocument)
        {
            // Registration page is loaded. Request to hide the overlay page.
            this.Hide();

            // Check if the login completed
            LoginCompleted(htmlDocument);

            // Log solution alias from registration page
            LogSolutionAlias(htmlDocument);

            this.IsBrowserVisible = true;

            // Check if the registration completed successfully.
            string registrationDetails = ScrapeRegistrationDetails(htmlDocument);

            if (!string.IsNullOrEmpty(registrationDetails))
            {
                // Registration completed successfully. Pass it to publisher.
                this.CompleteImport(registrationDetails);
            }
        }

        /// <summary>
        /// Extracts the registration details.
        /// </summary>
        /// <param name="registrationDetails">Registration information returned by cloud.</param>
        /// <returns>Log message containing Registration details.</returns>
        internal static string ExtractRegistrationDetails(string registrationDetails)
        {
            // Members are read dynamically, so a missing DataSourceName, DataSourceId or EndPoint
            // formats as empty instead of failing.
            dynamic json = JObject.Parse(registrationDetails);

            // When a proxy is in use, its hostname will be in Application.Properties["ProxyAddress"]
            string proxyAddress = string.Empty;
            if (Application.Current.Properties.Contains("ProxyAddress"))
            {
                proxyAddress = Application.Current.Properties["ProxyAddress"] as string;
            }

            // get certificate information. null if using DPAPI encryption
            string publisherThumbprint = string.Empty;
            try
            {
                publisherThumbprint = ConfigurationManager.AppSettings["PublisherThumbprint"];
            }
            catch (Exception)
            {
                // do not throw
            }

            // get Region and Type information 
            string regionType = string.Empty;
            try
            {
                regionType = ConfigurationManager.AppSettings["RegionAndType"];
            }
            catch (Exception)
            {
                // do not throw
            }

            // The argument order must match the placeholders in RegistrationDeatilsToLog; the
            // encryption label follows the same thumbprint rule as
            // PassRegistrationDetailsToPublisher.
            return string.Format(
                                    Resources.RegistrationDeatilsToLog,
                                    WindowsIdentity.GetCurrent().Name,
                                    json.DataSourceName,
                                    json.DataSourceId,
                                    regionType,
                                    json.EndPoint,
                                    string.IsNullOrEmpty(publisherThumbprint) ? "DPAPI" : "CBE",
                                    proxyAddress);
        }

        /// <summary>
        /// Writes the registration file.
        /// </summary>
        /// <param name="encryptedMessage">Encrypted message containing registration information.</param>
        /// <returns>File path. If the creation is unsuccessful, empty string.</returns>
        internal static string WriteRegistrationFile(string encryptedMessage)
        {
            string registrationDetailsFilePath = string.Empty;

            // In test case we can end up with the Current instance being null. Test case should mock this but is not.
            if (Application.Current != null)
            {
                // This throws if the RegistrationFile property was never set; the exception is
                // caught by PassRegistrationDetailsToPublisher.
                registrationDetailsFilePath = Application.Current.Properties["RegistrationFile"].ToString();

                try
                {
                    var registrationDetailsFileInfo = new FileInfo(registrationDetailsFilePath);

                    if (registrationDetailsFileInfo.Exists)
                    {
                        // Failing to delete is ignored; WriteAllText below overwrites the file
                        // anyway and throws if it cannot.
                        registrationDetailsFileInfo.Delete();
                    }
                }
                catch (Exception)
                {
                    // Just proceed without deleting it.
                }

                File.WriteAllText(registrationDetailsFilePath, encryptedMessage);
            }

            // This is empty when Application.Current is null, and then no file is written.
            return registrationDetailsFilePath;
        }

        /// <summary>
        /// Scrapes the registration details from registration html document.
        /// </summary>
        /// <param name="registrationPage">Registration page.</param>
        /// <returns>Registration details. Empty when scraping fails because of login window or during the transition where the registration completes.</returns>
        internal static string ScrapeRegistrationDetails(HtmlDocument registrationPage)
        {
            if (registrationPage != null)
            {
                var nodeWithRegistrationDetails = registrationPage.GetElementbyId("registrationDetails");

                if (nodeWithRegistrationDetails != null)
                {
                    // InnerText is taken as raw JSON and later parsed with JObject.Parse.
                    return nodeWithRegistrationDetails.InnerText;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Logs solution alias from registration page.
        /// </summary>
        /// <param name="registrationPage">Registration Page.</param>
        internal static void LogSolutionAlias(HtmlDocument registrationPage)
        {
            if (registrationPage == null)
            {
                return;
            }

            var nodeWithSolutionAlias = registrationPage.GetElementbyId("SolutionAlias");

            if (nodeWithSolutionAlias == null)
            {
                return;
            }

            var solutionAlias = nodeWithSolutionAlias.GetAttributeValue("value", (string)null);

            if (!string.IsNullOrEmpty(solutionAlias))
            {
                Logger.LogInfo("Registered solution key: " + solutionAlias);
            }
        }

        /// <summary>
        /// Returns null if the element has no value attribute, and empty if the page or the element
        /// is missing; callers treat both as not logged in yet.
        /// </summary>
        internal static string ScrapeSubscriptionType(HtmlDocument registrationPage)
        {
            if (registrationPage != null)
            {
                var nodeWithSubscriptionType = registrationPage.GetElementbyId("SubscriptionType");

                if (nodeWithSubscriptionType != null)
                {
                    return nodeWithSubscriptionType.GetAttributeValue("value", (string)null);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// If it is forceclose window (launched by wizard), terminate with the exit code.
        /// </summary>
        /// <param name="registrationExitCode">Exit code of publisher (or) -1 to indicate failure.</param>
        internal static void CloseApplication(int registrationExitCode)
        {
            if ((Application.Current != null) && (Application.Current.Properties.Contains("ForceClose")))
            {
                // The shutdown is requested before Environment.Exit so the dispatcher stops, but
                // Exit ends the process with the publisher's code either way.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown();

                Environment.Exit(registrationExitCode);
            }
        }

        /// <summary>
        /// Requests for displaying of registration window.
        /// </summary>
        internal void ShowRegistrationPage()
        {
            // This throws NullReferenceException if no handler is subscribed.
            this.ShowRegistrationPageRequested(this, null);
        }

        /// <summary>
        /// Sends protected registration details to the publisher.
        /// </summary>
        /// <param name="registrationDetails">Registration details.</param>
        internal void CompleteImport(string registrationDetails)
        {
            Tuple<int, string> publisherOpDetails = PassRegistrationDetailsToPublisher(registrationDetails);

            // To make scenario of forceclose window, terminate until importing and processing of data is complete.
            CloseApplication(publisherOpDetails.Item1);

            if (publisherOpDetails.Item1 == 0)
            {
                // Batch Import or registration in InTouch Mode. On success, switch to registration successful page.
                this.OnSuccess.Execute(null);
            }
            else
            {
                // Registration details are kept in their original form, so Retry repeats the full
                // update and encryption steps.
                this.HandleImportError(registrationDetails, publisherOpDetails);
            }
        }

        /// <summary>
        /// Handles error that can occur during import operation.
        /// </summary>
        /// <param name="registrationDetails">Registration details</param>
        /// <param name="publisherOpDetails">Publisher exit code and Error message.</param>
        private void HandleImportError(string registrationDetails, Tuple<int, string> publisherOpDetails)
        {
            // publisher detected error(s). take appropriate action
            PublisherError publisherError = PrerequisiteService.GetPublisherEror(publisherOpDetails.Item1);

            // Without a prerequisites plugin a generic error is shown with no Retry action.
            if (publisherError == null)
            {
                publisherError = new PublisherError()
                {
                    ErrorTitle = Resource.ApplicationRegistrationErrorTitle,
                    ErrorMessage = Resource.InternalClientError,
                    ErrorActions = null,
                };
            }
            else
            {
                // single source of truth:
                // for every error that is not available in the publisher, we use the error details from the 
                // publisher exe. ex: job runner failures, bravazo utility...
                if (publisherOpDetails.Item1 == -1)
                {
                    // exit code -1 indicate that something wrong
                    // in outside of publisher
                    if (!string.IsNullOrEmpty(publisherOpDetails.Item2))
                    {
                        publisherError.ErrorMessage = publisherOpDetails.Item2;
                    }
                }

                // Retry calls CompleteImport again, which can end in this handler once more; there
                // is no limit on retries.
                publisherError.ErrorActions = new List<KeyValuePair<string, ICommand>>
                {
                    new KeyValuePair<string, ICommand>("Retry", new DelegateCommand<object>(o => { CompleteImport(registrationDetails); })),
                };
            }

            Mediator.Notify(ViewModelNavigate.ShowPublisherError, publisherError);
        }

        /// <summary>
        /// Checks if login completed.
        /// </summary>
        /// <param name="htmlDocument">Registration Page.</param>
        private void LoginCompleted(HtmlDocument htmlDocument)
        {
            // The subscription type is scraped only once; later page loads only recheck the
            // Basic-in-register-mode block.
            if (App.SubscriptionType == SubscriptionType.None)
            {
                var subscriptionType = ScrapeSubscriptionType(htmlDocument);
                if (string.IsNullOrEmpty(subscriptionType))
                {
                    return;
                }

                this.InitializeSubscriptionType(subscriptionType);
                // Register mode is not allowed with a Basic subscription, so the user is sent back
                // to mode selection.
                if (App.Mode == PublisherType.RegisterMode && App.SubscriptionType == SubscriptionType.Basic)
                {
                    HandleRegisterInEsssentialMode();
                    return;
                }

                if ((App.Mode == PublisherType.InTouch) || (App.Mode == PublisherType.Unknown))
                {
                    Mediator.Notify(ViewModelNavigate.GoToInTouchAppSelection, string.Empty);
                }
                else
                {
                    Mediator.Notify(ViewModelNavigate.GoToRegistrationScreenSelection, string.Empty);
                }
            }
            else if (App.Mode == PublisherType.RegisterMode && App.SubscriptionType == SubscriptionType.Basic)
            {
                HandleRegisterInEsssentialMode();
            }
        }

        /// <summary>
        /// Handles the publisher error when registering in an essential mode.
        /// </summary>
        private void HandleRegisterInEsssentialMode()
        {
            // Show error page to display that registration is not allowed for
            // Basic (Essential) subscription type
            PublisherError publisherError = new PublisherError()
            {
                ErrorTitle = Resource.ApplicationRegistrationErrorTitle,
                ErrorMessage = Resources.CannotRegisterEssential,
                ErrorActions = new List<KeyValuePair<string, ICommand>>
                {
                    new KeyValuePair<string, ICommand>("Retry", this.NavigateToModeSelection),
                }
            };

            Mediator.Notify(ViewModelNavigate.ShowPublisherError, publisherError);
        }

        /// <summary>
        /// Initializes subscription type.
        /// </summary>
        /// <param name="subscriptionType">Subscription Type.</param>
        private void InitializeSubscriptionType(string subscriptionType)
        {
            // ToLower uses the current culture, so for some cultures the letter "i" may not match
            // "trial" or "premium".
            switch(subscriptionType.ToLower())
            {
                case "basic": 
                    App.SubscriptionType = SubscriptionType.Basic;
                    break;
                case "trial":
                    App.SubscriptionType = SubscriptionType.Trial;
                    break;
                case "paid":
                    App.SubscriptionType = SubscriptionType.Paid;
                    break;
                case "standard":
                    App.SubscriptionType = SubscriptionType.Standard;
                    break;
                case "professional":
                    App.SubscriptionType = SubscriptionType.Professional;
                    break;
                case "premium":
                    App.SubscriptionType = SubscriptionType.Premium;
                    break;
                default:
                    Logger.LogTrace("Subscription Type Unknown: " + subscriptionType);
                    // Any unrecognised non-empty value is treated as Trial; the caller has already
                    // returned on empty.
                    if (!string.IsNullOrEmpty(subscriptionType))
                    {
                        App.SubscriptionType = SubscriptionType.Trial;
                    }
                    break;
            }

            Logger.LogTrace(string.Format("Subscription Type: {0}", App.SubscriptionType));
        }

        /// <summary>
        /// Updates the registration details for Subscription Type, EnableEvent and StatisticsAssembly.
        /// </summary>
        /// <param name="registrationDetails">Registration details.</param>
        private static void UpdateRegistrationDetails(ref string registrationDetails)
        {
            var json = JObject.Parse(registrationDetails);

            // Updates the subscription type, event capability and statistics assembly based on selection
            var updatedInfo = new Dictionary<string, object>();
            updatedInfo.Add("SubscriptionType", App.SubscriptionType.ToString());
            // Only Basic subscriptions have events disabled.
            updatedInfo.Add("EnableEvent", App.SubscriptionType != SubscriptionType.Basic ? true : false);

            // Update Statistics Assembly
            if (App.Mode != PublisherType.RegisterMode)
            {
                // A non-blank config value overrides the mode default; other modes default to an
                // empty assembly name.
                string overriddenStatisticsAssembly = ConfigurationManager.AppSettings["StatisticsAssembly"];

                if (string.IsNullOrWhiteSpace(overriddenStatisticsAssembly))
                {
                    overriddenStatisticsAssembly = (App.Mode == PublisherType.Unknown || App.Mode == PublisherType.InTouch) ? InTouchStatisticsAssembly
                        : (App.Mode == PublisherType.ImportMode) ? ExcelStatisticsAssembly : string.Empty;
                }

                updatedInfo.Add("StatisticsAssembly", overriddenStatisticsAssembly);
            }
            
            var updatedDetails = JObject.FromObject(updatedInfo);
            // Keys added here overwrite the same keys from the cloud response; other properties
            // are kept.
            json.Merge(updatedDetails, new JsonMergeSettings() { MergeArrayHandling = MergeArrayHandling.Union });

            registrationDetails = JsonConvert.SerializeObject(json);
        }
    }
}
