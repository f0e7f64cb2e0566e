/*
 * Starts the configurator: it turns command-line arguments into the static Mode or entries in the
 * application's Properties, then builds one window whose content is swapped between a progress
 * message, an embedded browser, plain text and error panels. Navigation requests from the view
 * models arrive through Mediator subscriptions, which are registered before the first page is
 * loaded so that no request is missed. When the browser finishes loading, its page markup is
 * parsed and handed to the registration view model. The application then runs until that window
 * closes.
 */
namespace ElleLix.Historian.CloudConfigurator
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ElleLix.Historian.CloudConfigurator.Models;
    using ElleLix.Historian.CloudConfigurator.Properties;
    using ElleLix.Historian.CloudConfigurator.Services;
    using ElleLix.Historian.CloudConfigurator.ViewModels;
    using HtmlAgilityPack;

    /// <summary>
    /// The configurator. Arguments: Mode=InTouch|ImportMode|RegisterMode, RegistrationFile=, ImportFilePath=,
    /// InTouchAppPath=, IncludeAlarmsAndEvents=true|false, ProxyAddress=, ForceClose. One window shows the
    /// registration page and the pages the view models navigate to.
    /// </summary>
    public class App : Application
    {
        public static PublisherType Mode { get; set; }

        public static SubscriptionType SubscriptionType { get; set; }

        [STAThread]
        public static void Main(string[] args)
        {
            var app = new App();
            foreach (var argument in args)
            {
                // The split has a limit of two, so a value that itself contains '=' stays whole:
                // "RegistrationFile=a=b.xml" gives the key "RegistrationFile" and the value
                // "a=b.xml".
                var pair = argument.Split(new[] { '=' }, 2);
                if (pair[0] == "Mode")
                {
                    // The match ignores case, so "Mode=intouch" sets InTouch.
                    Mode = (PublisherType)Enum.Parse(typeof(PublisherType), pair[1], true);
                }
                else
                {
                    // Only IncludeAlarmsAndEvents is stored as a bool. Every other value stays a
                    // string, and a bare flag such as "ForceClose" is stored as an empty string.
                    app.Properties[pair[0]] = pair[0] == "IncludeAlarmsAndEvents" ? (object)bool.Parse(pair[1]) : (pair.Length > 1 ? pair[1] : string.Empty);
                }
            }

            var viewModel = new RegistrationScreenControlViewModel();
            var browser = new WebBrowser();
            // Until the browser or another page is shown, the window displays the view model's
            // progress message.
            var window = new Window { Title = "Cloud Configurator", Width = 1000, Height = 750, Content = viewModel.ProgressMessage };

            viewModel.ShowRegistrationPageRequested += (sender, e) => window.Content = browser;
            browser.LoadCompleted += (sender, e) =>
            {
                var page = new HtmlDocument();
                // The browser's document is a COM object reached through dynamic. Its whole outer
                // HTML is parsed again into an HtmlAgilityPack document, then the page is shown
                // and the parsed document is passed to the view model.
                page.LoadHtml((string)((dynamic)browser.Document).documentElement.outerHTML);
                viewModel.ShowRegistrationPage();
                viewModel.DocumentCompleted(page);
            };

            Mediator.Subscribe(ViewModelNavigate.GoToRegistrationScreenSelection, x => window.Content = browser);
            Mediator.Subscribe(ViewModelNavigate.GoToRegistrationSuccessScreenSelection, x => window.Content = "The registration completed.");
            Mediator.Subscribe(ViewModelNavigate.GoToModeSelection, x => window.Content = "Start the configurator again with another Mode.");
            Mediator.Subscribe(ViewModelNavigate.ShowPublisherError, x => window.Content = ErrorPage((PublisherError)x));

            // The application is named on the command line; its prerequisites are checked before the
            // registration goes on.
            Mediator.Subscribe(ViewModelNavigate.GoToInTouchAppSelection, x =>
            {
                // A failure to load the prerequisites assembly skips the prerequisite check.
                // Either error replaces the browser with an error panel.
                PrerequisiteService.LoadPrerequisitesAssembly(out var error);
                if (error == null)
                {
                    PrerequisiteService.ArePrerequisitesMeet(app.Properties["InTouchAppPath"], out error);
                }

                window.Content = error == null ? (object)browser : ErrorPage(error);
            });

            // The registration page is loaded only when it can be reached.
            if (DiagnosticsService.CanAccessGalletoOnline())
            {
                browser.Navigate(ConfigurationManager.AppSettings["DataSourceRegistrationUrl"]);
            }
            else
            {
                window.Content = ErrorPage(new PublisherError { ErrorTitle = Resource.ApplicationRegistrationErrorTitle, ErrorMessage = Resource.RegistrationPageNotReachable });
            }

            app.Run(window);
        }

        /// <summary>
        /// Builds the error panel with a bold title, a wrapped message and one button for each
        /// action. When ErrorActions is null, the panel has no buttons.
        /// </summary>
        private static StackPanel ErrorPage(PublisherError error)
        {
            var page = new StackPanel { Margin = new Thickness(20) };
            page.Children.Add(new TextBlock { Text = error.ErrorTitle, FontWeight = FontWeights.Bold });
            page.Children.Add(new TextBlock { Text = error.ErrorMessage, TextWrapping = TextWrapping.Wrap });
            foreach (var action in error.ErrorActions ?? new List<KeyValuePair<string, ICommand>>())
            {
                page.Children.Add(new Button { Content = action.Key, Command = action.Value });
            }

            return page;
        }
    }
}
