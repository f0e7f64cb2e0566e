/*
 * Each case builds its own folder of fake InTouch data and writes its own config file, then runs
 * the configurator's services through Runner in a fresh application domain that reads that config.
 * The constructor points XDG_DATA_HOME at the folder, and Dispose restores it and deletes the
 * folder. Application writes the folder's win.ini and application folders, and Config writes the
 * appSettings naming the plug-in and the registration URL. InDomain creates the domain, runs one
 * delegate against the Runner proxy and unloads the domain, so no plug-in or setting carries over
 * from one case to the next. The scraping case needs no domain and calls the view model's static
 * helpers directly.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using ElleLix.Historian.CloudConfigurator.Services;
    using ElleLix.Historian.CloudConfigurator.ViewModels;
    using HtmlAgilityPack;
    using Xunit;

    /// <summary>
    /// The configurator's jobs that run without WPF: the prerequisites plug-in (InTouchPublisherPrerequisites) loaded and asked as the
    /// configurator does, the access check, the page scraping. The plug-in and the settings are per
    /// application domain, so each case runs in a new domain with its own configuration file.
    /// </summary>
    public class CloudConfiguratorTests : IDisposable
    {
        /// <summary>
        /// Error titles the plug-in sets: NotInstalled when no InTouch application is found,
        /// CloseEditor when the tag file is locked or the publisher ended with code 201.
        /// </summary>
        private const string NotInstalled = "InTouch Application Not Found", CloseEditor = "Close WindowMaker";

        private readonly string folder = TestSupport.NewFolder();
        /// <summary>
        /// Saved before the constructor overwrites it, so that Dispose can put the variable back as
        /// it was, null included.
        /// </summary>
        private readonly string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public CloudConfiguratorTests()
        {
            // InTouchHelper reads win.ini from LocalApplicationData\Galleto (the kernel's major version
            // is above 5), which Mono takes from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.dataHome);
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void LoadsThePluginNamedInAppConfigAndFindsThePrerequisitesMet()
        {
            var application = this.Application("app", true);
            var current = Environment.CurrentDirectory;
            // The first case reads the configurator's own config file from the output folder, with
            // the working directory set to that folder; finally restores the previous directory
            // even when the check throws.
            Environment.CurrentDirectory = TestSupport.Out;
            try
            {
                var result = InDomain(Path.Combine(TestSupport.Out, "ElleLix.Historian.CloudConfigurator.exe.config"), d => d.Check(application));
                // Loaded with no load error, and prerequisites met with no error title, because
                // "app" is named in win.ini and has a tagname.x.
                Assert.Equal(new[] { "True", null, "True", null }, result);
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        [Theory]
        [InlineData(true, "locked", CloseEditor)] // the application is there, the given folder's tags are locked by the editor
        [InlineData(false, "readable", NotInstalled)] // installation is checked first
        [InlineData(true, null, null)] // no folder given: the application's own folder, which is readable
        public void ChecksInstallationThenTheTagFile(bool installed, string data, string expectedTitle)
        {
            // With installed false, win.ini still names "app", but that folder gets no tagname.x,
            // and the expected title is NotInstalled.
            this.Application("app", installed);
            // The given folder always has tags but is not written into win.ini; when data is null,
            // null is passed and the application from win.ini is checked.
            var given = data == null ? null : this.Application(data, true, false);
            // FileShare.None holds tagname.x open exclusively until the block ends, so the plug-in
            // cannot open it while it checks; in the other cases the using statement gets null,
            // which C# allows and which disposes nothing.
            using (data == "locked" ? new FileStream(Path.Combine(given, "tagname.x"), FileMode.Open, FileAccess.ReadWrite, FileShare.None) : null)
            {
                var result = InDomain(this.Config(Plugin), d => d.Check(given));
                // Index 2 is "prerequisites met" and index 3 is its error title (see
                // Runner.Check); with no expected title the check must pass.
                Assert.Equal(expectedTitle == null ? "True" : "False", result[2]);
                Assert.Equal(expectedTitle, result[3]);
            }
        }

        [Theory]
        [InlineData(201, CloseEditor, "Close WindowMaker")]
        [InlineData(7, "Publisher Error", "error code 7.")]
        public void MapsThePublishersExitCodeToItsError(int code, string title, string messagePart)
        {
            // Runner.PublisherError returns the title at index 0 and the message at index 1, or
            // null when no mapping exists.
            var error = InDomain(this.Config(Plugin), d => d.PublisherError(code));
            Assert.Equal(title, error[0]);
            Assert.Contains(messagePart, error[1]);
        }

        [Theory]
        [InlineData("ElleLix.Common.dll", "Prerequisites Component Not Loaded")] // an assembly without a plug-in class
        [InlineData("", null)] // nothing configured: no prerequisites, no error, and no exit code mapping
        public void ReportsAPathWithoutPluginAsLoadError(string file, string expectedTitle)
        {
            // An empty file name stays empty, so the config's PublisherPrerequisite value is ""
            // rather than the output folder itself.
            var path = file == string.Empty ? file : Path.Combine(TestSupport.Out, file);
            var result = InDomain(this.Config(path), d => d.Check(null));
            // In both rows nothing loads, yet the prerequisites count as met with no error title;
            // only the row with an assembly gets a load error title.
            Assert.Equal(new[] { "False", expectedTitle, "True", null }, result);
            // With no plug-in loaded, even code 201, which maps to CloseEditor in the mapping
            // test, gives no error.
            Assert.Null(InDomain(this.Config(path), d => d.PublisherError(201)));
        }

        [Theory]
        [InlineData("ok", true)]
        [InlineData("missing", false)]
        public void ChecksTheRegistrationPageAnswers(string page, bool expected)
        {
            // Binding to port 0 lets the system pick a free port; it is read from LocalEndpoint
            // and the probe is stopped so that HttpListener can take the port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Start();
                // A background thread, so a thread still blocked in GetContext does not keep the
                // test process alive.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var context = listener.GetContext();
                            // Only the path /ok answers 200; "missing", and any other path,
                            // answers 404.
                            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/ok" ? 200 : 404;
                            // Both answers carry a 1000-byte body of zeros, so each response has
                            // content to read before its connection is released.
                            context.Response.OutputStream.Write(new byte[1000], 0, 1000);
                            context.Response.Close();
                        }
                    }
                    catch (HttpListenerException)
                    {
                        // closed at the end of the test
                    }
                }) { IsBackground = true }.Start();
                // The config names the plug-in and points DataSourceRegistrationUrl at the local
                // listener's page for this row.
                var config = this.Config(Plugin, $"http://localhost:{port}/{page}");
                // Checked again and again, as each check gives its connection back.
                Assert.Equal(expected, InDomain(config, d => d.CanAccess() && d.CanAccess() && d.CanAccess()));
            }
        }

        [Fact]
        public void ScrapesTheRegistrationPage()
        {
            var page = new HtmlDocument();
            // The registered page carries a subscription type, a solution alias and the
            // registration details; the login page below has only a SubscriptionType input with no
            // value.
            page.LoadHtml("<html><body><input id='SubscriptionType' value='Premium'/><input id='SolutionAlias' value='alias-42'/>" +
                          "<div id='registrationDetails'>{\"DataSourceId\":\"7\"}</div></body></html>");
            var login = new HtmlDocument();
            login.LoadHtml("<html><body><input id='SubscriptionType'/></body></html>");
            var console = Console.Out;
            var output = new StringWriter();
            // Console output is redirected to a StringWriter to check what LogSolutionAlias
            // writes; finally restores the original writer even if a call throws.
            Console.SetOut(output);
            try
            {
                RegistrationScreenControlViewModel.LogSolutionAlias(page);
                RegistrationScreenControlViewModel.LogSolutionAlias(login);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal("{\"DataSourceId\":\"7\"}", RegistrationScreenControlViewModel.ScrapeRegistrationDetails(page));
            Assert.Equal("Premium", RegistrationScreenControlViewModel.ScrapeSubscriptionType(page));
            Assert.Contains("Registered solution key: alias-42", output.ToString());
            // Exactly one line was written, from the registered page; the login page, with no
            // SolutionAlias input, writes nothing.
            Assert.Single(output.ToString().Trim().Split('\n'));
            // For a page without the details div, ScrapeRegistrationDetails gives an empty string,
            // while ScrapeSubscriptionType gives null for an input without a value attribute.
            Assert.Equal(string.Empty, RegistrationScreenControlViewModel.ScrapeRegistrationDetails(login));
            Assert.Null(RegistrationScreenControlViewModel.ScrapeSubscriptionType(login));
        }

        private static string Plugin => Path.Combine(TestSupport.Out, "InTouchPublisherPrerequisites.dll");

        /// <summary>An application folder (tagname.x in it when it has tags), named in win.ini unless it is only given.</summary>
        private string Application(string name, bool withTags, bool inWinIni = true)
        {
            var application = Path.Combine(this.folder, name);
            Directory.CreateDirectory(application);
            if (withTags)
            {
                File.WriteAllText(Path.Combine(application, "tagname.x"), "tags");
            }

            if (!inWinIni)
            {
                return application;
            }

            // The Galleto folder sits directly under the folder XDG_DATA_HOME points to, where the
            // constructor's note says InTouchHelper looks; each call rewrites win.ini, so the last
            // application written in is the one named.
            Directory.CreateDirectory(Path.Combine(this.folder, "Galleto"));
            File.WriteAllText(Path.Combine(this.folder, "Galleto", "win.ini"), $"[InTouch]\nApplicationDirectory={application}\n");
            return application;
        }

        private string Config(string plugin, string url = "")
        {
            // A new GUID per file, so the two domains of one test, as in
            // ReportsAPathWithoutPluginAsLoadError, each get a config file of their own.
            var path = Path.Combine(this.folder, Guid.NewGuid() + ".config");
            File.WriteAllText(path, $"<configuration><appSettings><add key='PublisherPrerequisite' value='{plugin}'/>" +
                                    $"<add key='DataSourceRegistrationUrl' value='{url}'/></appSettings></configuration>");
            return path;
        }

        private static T InDomain<T>(string configFile, Func<Runner, T> use)
        {
            // ApplicationBase is the test assembly's folder so the new domain can load Runner;
            // ConfigurationFile makes that domain's appSettings come from the given file.
            var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(Runner).Assembly.Location), ConfigurationFile = configFile };
            var domain = AppDomain.CreateDomain("CloudConfigurator-" + Guid.NewGuid(), null, setup);
            try
            {
                // Runner derives from MarshalByRefObject, so this unwraps to a proxy: its methods
                // run inside the new domain, and only their string arrays and bools cross back.
                return use((Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName));
            }
            finally
            {
                // Unloading drops every assembly and static setting the run loaded in that domain,
                // including the plug-in, even when the delegate throws.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Calls the configurator's services inside a domain of their own, as the configurator does.</summary>
        public class Runner : MarshalByRefObject
        {
            /// <summary>Loaded, load error title, prerequisites met, prerequisite error title.</summary>
            public string[] Check(string publisherData)
            {
                // The plug-in is loaded first; the prerequisites question and its error depend on
                // what was loaded in this domain.
                var loaded = PrerequisiteService.LoadPrerequisitesAssembly(out var loadError);
                var met = PrerequisiteService.ArePrerequisitesMeet(publisherData, out var error);
                return new[] { loaded.ToString(), loadError?.ErrorTitle, met.ToString(), error?.ErrorTitle };
            }

            public string[] PublisherError(int code)
            {
                // The exit code mapping comes from the loaded plug-in, so it is loaded first and
                // its load error is ignored here.
                PrerequisiteService.LoadPrerequisitesAssembly(out _);
                var error = PrerequisiteService.GetPublisherEror(code);
                return error == null ? null : new[] { error.ErrorTitle, error.ErrorMessage };
            }

            public bool CanAccess() => DiagnosticsService.CanAccessGalletoOnline();
        }
    }
}
