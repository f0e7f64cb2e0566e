/*
 * Runs the whole diagnostic pass once and writes every finding through Logger in a fixed order:
 * machine identity, strong-crypto flags, user and system proxy settings, network adapters, product
 * versions, proxies in configuration files, then live connectivity tests to the site in
 * websiteUrl. The proxy for those tests comes from the system proxy lookup or, when that finds
 * none, from the Internet Options value read earlier. Each connectivity step runs only if the one
 * before it succeeded, and a failed TCP test falls back to a ping. The log is closed at the end on
 * both the normal and the exception path.
 */
namespace Melnovo.Diagnostics
{
    using System;
    using System.Collections.Generic;

    public static class PublisherTest
    {
        /// <summary>
        /// Declared async void with no await inside, so the body runs to completion on the caller's
        /// thread before returning and the caller gets no task; the try/catch is the only place its
        /// exceptions are handled.
        /// </summary>
        public static async void RunAllTests()
        {
            try
            {
                Logger.LogMsgwithTime("Started at");
                Logger.LogEmptyLine(1);

                // variables we'll need later
                string Domain;
                // Stays empty unless strong crypto is NONE, and only a non-empty value triggers
                // the highlighted warning.
                String StrongCryptoInfo = "";

                // get info about the machine and its local network
                if (PublisherDiagnostics.IsDomainMember())
                {
                    Logger.Info("Domain Member");
                }
                else
                {
                    Logger.Info("Workgroup Machine");
                }

                // Domain is reused as a scratch string for each value in turn, whatever its name
                // suggests.
                Domain = PublisherDiagnostics.GetOsInfo();
                Logger.Info("OS Architecture: " + Domain);

                Domain = PublisherDiagnostics.GetNetworkUserName();
                Logger.Info("User: " + Domain);

                Domain = PublisherDiagnostics.GetDomain();
                Logger.Info("Domain: " + Domain);

                Domain = PublisherDiagnostics.GetFQDN();
                Logger.Info("FQDN: " + Domain);

                Logger.LogEmptyLine(1);

                String HTTP;

                PublisherDiagnostics.STRONG_CRYPTO crypto = PublisherDiagnostics.GetStrongCrypto();

                // GetStrongCrypto returns only these four members and each has a case, so Domain
                // never keeps the FQDN text from above.
                switch (crypto)
                {
                    case PublisherDiagnostics.STRONG_CRYPTO.BOTH:
                        Domain = "Yes (default to TLS 1.2) 32-bit and 64-bit";
                        break;
                    case PublisherDiagnostics.STRONG_CRYPTO.ONLY32:
                        Domain = "Yes (default to TLS 1.2) 32-bit only";
                        break;
                    case PublisherDiagnostics.STRONG_CRYPTO.ONLY64:
                        Domain = "Yes (default to TLS 1.2) 64-bit only";
                        break;
                    case PublisherDiagnostics.STRONG_CRYPTO.NONE:
                        Domain = "No (default to TLS 1.0)";
                        StrongCryptoInfo = "Publisher versions released before Dec-2018 will not be able to connect to Insight";
                        break;
                }

                Logger.Info(".NET Require Strong Cryptography:  " + Domain);
                if (StrongCryptoInfo != "")
                {
                    Logger.Highlight(StrongCryptoInfo);
                }

                Logger.LogEmptyLine(1);

                // HTTP is kept for later: besides the comparison below, it is the fallback proxy
                // when the system lookup finds none.
                HTTP = PublisherDiagnostics.GetProxyServer();
                Logger.Info("The user's 'Internet Options' proxy is : " + HTTP);

                var SystemHTTP = PublisherDiagnostics.GetSystemProxyServer();
                Logger.Info("The system WinHTTP proxy is : " + SystemHTTP);

                // A plain string comparison: both sides reporting 'Not specified' gives no
                // message, but the empty string returned on a user-side registry error differs
                // from the system side's 'Not specified' and triggers the hint.
                if (SystemHTTP != HTTP)
                {
                    Logger.Highlight("The user & system proxies should usually be consistent with " + HTTP);
                }

                Logger.LogEmptyLine(1);

                Logger.Highlight("Gathering details about all network interfaces...");

                // GetNetAdapters starts one PowerShell process per gateway and waits for each, so
                // this step blocks until all of them finish.
                foreach (var line in PublisherDiagnostics.GetNetAdapters())
                {
                    Logger.Info(line);
                }

                Logger.Info("------------------------------------------------");

                Logger.LogEmptyLine(1);

                // variables that we'll need later
                string HistorianVersion;
                string PublisherVersion;
                string DMZSecureLinkVersion;

                // find product versions
                HistorianVersion = FileVersion.GetConfigVersion();
                Logger.Info("Historian Version: " + HistorianVersion);

                PublisherVersion = FileVersion.GetPublisherVersion();
                Logger.Info("Publisher Version: " + PublisherVersion);

                DMZSecureLinkVersion = FileVersion.GetDMZSecureLinkVersion();
                Logger.Info("DMZ Secure Link Version: " + DMZSecureLinkVersion);

                Logger.LogEmptyLine(1);

                // find any proxies configured for publishing
                HistorianVersion = XmlConfig.GetReplicationConfig64();
                // HistorianVersion is reused, first as a config file path, empty when the install
                // registry entry is missing, then as the proxy text built from that file, empty
                // when the file could not be read.
                if (HistorianVersion != string.Empty)
                {
                    // When the file is missing, ProxyConfig.ToString logs 'Not specified' under
                    // this label itself, so only a readable file adds a line here.
                    HistorianVersion = ProxyConfig.ToString(HistorianVersion, "Replication (64-bit) file proxy:");
                    if (HistorianVersion != string.Empty)
                    {
                        Logger.Info("Replication (64-bit) file proxy: " + HistorianVersion);
                    }
                }

                HistorianVersion = XmlConfig.GetReplicationConfig32();
                if (HistorianVersion != string.Empty)
                {
                    HistorianVersion = ProxyConfig.ToString(HistorianVersion, "Replication (32-bit) file proxy:");
                    if (HistorianVersion != string.Empty)
                    {
                        Logger.Info("Replication (32-bit) file proxy:" + HistorianVersion);
                    }
                }

                // check the (much older) 2014 configuration file as well
                HistorianVersion = XmlConfig.GetReplicationConfig2014();
                if (HistorianVersion != string.Empty)
                {
                    HistorianVersion = ProxyConfig.ToString(HistorianVersion, "Replication (2014 R2 SP1) file proxy:");
                    if (HistorianVersion != string.Empty)
                    {
                        Logger.Info("Replication (2014 R2 SP1) file proxy:" + HistorianVersion);
                    }
                }

                // This path comes from the publisher's LaunchTarget registry value rather than
                // from the install path used above.
                HistorianVersion = XmlConfig.GetPublisherConfig();
                if (HistorianVersion != string.Empty)
                {
                    HistorianVersion = ProxyConfig.ToString(HistorianVersion, "Publisher Configuration proxies:");
                    if (HistorianVersion != string.Empty)
                    {
                        Logger.Info("Publisher Configuration proxies:" + HistorianVersion);
                    }
                }

                Database.ProxyFromReplicationServers("Replication Servers proxies:");
                // Logs each IDAS configuration file that has a details attribute, naming only the
                // file and never the value.
                XmlConfig.WriteConsoleConnectionStringFromFile();

                // variables we'll need for the tests below
                string websiteUrl;
                string httpProxy;
                string httpProxyHost;
                int httpProxyPort;

                // default values
                websiteUrl = "cloud.insight.example";

                // populate variables
                httpProxy = SystemProxy.GetProxy();
                // GetProxy, GetProxyHostIP and GetProxyPort each ask the system proxy about the
                // same URI, so all three describe one proxy, and each gives an empty string when
                // requests would go direct.
                httpProxyHost = SystemProxy.GetProxyHostIP();
                httpProxyPort = 0;

                // The port stays 0 when no system proxy is in use; otherwise the text comes from
                // Uri.Port, always an integer, so int.Parse accepts it.
                if (SystemProxy.GetProxyPort() != "")
                {
                    httpProxyPort = int.Parse(SystemProxy.GetProxyPort());
                }

                // The fallback runs only when the system lookup found nothing and the Internet
                // Options value is neither 'Not specified' nor the empty string given on error.
                if (httpProxy == "" & HTTP != "Not specified" & HTTP != "")
                {
                    // Per-protocol settings ("http=host:port;https=host:port") give their https entry,
                    // else the first; an address without a port has its scheme's (80 for http).
                    var entries = HTTP.Split(';');
                    var entry = Array.Find(entries, e => e.StartsWith("https=", StringComparison.OrdinalIgnoreCase)) ?? entries[0];
                    entry = entry.Substring(entry.IndexOf('=') + 1);
                    httpProxy = entry.Contains("://") ? entry : "http://" + entry;

                    // A value that still is not a valid absolute URI throws UriFormatException,
                    // which the outer catch logs, and the rest of the run is skipped.
                    var proxyUri = new Uri(httpProxy);
                    httpProxyHost = proxyUri.Host;
                    httpProxyPort = proxyUri.Port;
                }

                // test for proxy connectivity
                Logger.LogEmptyLine(2);

                Logger.Info("Testing connectivity to '" + websiteUrl + "' via proxy '" + httpProxy + "'");
                // Wait blocks until the route check's task completes, so the next step starts only
                // after it.
                Network.CheckRoute(httpProxyHost, "Proxy").Wait();
                Network.IPToConsole(websiteUrl);

                Logger.Info("Testing connectivity to '" + httpProxy + "'");
                // Every HTTP test is nested under a true result here; a false result goes to the
                // failure branch and its ping check.
                if (Network.CheckPort("Proxy", httpProxyHost, httpProxyPort))
                {
                    // try to connect
                    Logger.Info("Connecting to '" + websiteUrl + "'");
                    if (Network.CheckHttp("https://" + websiteUrl, httpProxy, true, false))
                    {
                        Logger.Info("Successfully connected to '" + websiteUrl + "'");

                        //test Non TLS 1.2 for DMZ Secure Link 
                        Logger.Info("Connecting to http://www.apple.com");

                        // This plain-http request is expected to fail: success is logged as a
                        // warning, because a blocking proxy should refuse it, and the run
                        // continues either way.
                        bool IsReachable = Network.CheckHttp("http://www.apple.com", httpProxy, false, false);

                        if (IsReachable == false)
                        {
                            Logger.Success("DMZ Secure Link correctly blocked access to http://www.apple.com");
                        }
                        else
                        {
                            Logger.Warning("Access to http://www.apple.com was NOT blocked");
                            Logger.Highlight("If the proxy specified is DMZ Secure Link, that should be blocked. Other proxies might permit access");
                        }

                        // try to GET something from the website
                        if (Network.CheckHttp("https://" + websiteUrl + "/apis/wwocorefunctions/api/OnlineConfigPush?config=publisher", httpProxy, false, false))
                        {
                            Logger.Info("Successfully connected to https://" + websiteUrl + "/apis/wwocorefunctions/api/OnlineConfigPush?config=publisher via proxy");

                            // try to get a list of required endpoints from Insight
                            List<string> urlList;
                            // The same endpoint is fetched again to read its list of URLs; null
                            // means no list was obtained, and otherwise every listed URL is tried
                            // through the proxy.
                            urlList = Network.UrlList("https://" + websiteUrl + "/apis/wwocorefunctions/api/OnlineConfigPush?config=publisher", httpProxy);

                            if (urlList != null)
                            {
                                Logger.Success("Successfully retrieved list of key URLs used by Insight from '" + websiteUrl + "'");

                                foreach (var url in urlList)
                                {
                                    // A failed URL is reported and its name is looked up, but the
                                    // loop goes on, so every listed URL is tried.
                                    if (Network.CheckHttp(url, httpProxy, false, false))
                                    {
                                        Logger.Success("Successfully connected to '" + url + "' via proxy");
                                    }
                                    else
                                    {
                                        Logger.Error("Failed to reach optional host '" + url + "' via proxy");
                                        Network.IPToConsole(url);
                                        Logger.Highlight("  This may mean the proxy is not correctly configured");
                                    }
                                }
                            }
                            else
                            {
                                Logger.Error("Unable to retrieve list of needed sites from Insight");
                                Logger.Highlight("This may mean the proxy is not correctly configured");
                            }
                        }
                        else
                        {
                            Logger.Error("GET Failed from '" + websiteUrl + "'");
                            Logger.Highlight("This may mean the proxy is not correctly configured");
                        }
                    }
                    else
                    {
                        Logger.Error("Failed HTTPS connection to '" + websiteUrl + "' via proxy at '" + httpProxy + "'");
                        Logger.Highlight("The outbound connections from the proxy may be blocked or there may be security protocol problems");
                    }
                }
                else
                {
                    Logger.Error("Failed to open TCP connection to proxy at '" + httpProxy + "'");
                    Logger.Highlight("The port on the proxy may be blocked by a hardware or software firewall or it may be listening on a different IP address");

                    // Reached only after the TCP test failed; a ping reply tells a blocked port
                    // apart from an unreachable host.
                    if (Network.PingHost(httpProxyHost))
                    {
                        Logger.Info("Successfully reached proxy at '" + httpProxyHost + "' via 'ping'");
                    }
                    else
                    {
                        Logger.Error("Failed 'ping' to proxy at '" + httpProxyHost + "'");
                        Logger.Highlight("This could mean that ICMP is disabled, the system is offline or that TCP route/gateway is not correctly configured");
                    }
                }

                // tests complete - close the log file
                Logger.LogEmptyLine(1);

                Logger.LogMsgwithTime("Tests completed at");
                Logger.closelog();
            }
            catch (Exception e)
            {
                // The catch also closes the log, after printing the message and stack trace to the
                // console.
                Logger.ExceptionMSG("RunAllTests: Exception-" + e.Message);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                Logger.closelog();
            }
        }
    }
}
