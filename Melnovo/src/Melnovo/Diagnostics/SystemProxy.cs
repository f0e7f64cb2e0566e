#pragma warning disable CA1416
namespace Melnovo.Diagnostics
{
    using global::Melnovo.Diagnostics.Properties;
    using System;

    using Microsoft.Win32;

    public static class SystemProxy
    {
        /// <summary>
        /// Returns the system proxy URI as written, or "" when the resolver sends the cloud host
        /// directly.
        /// </summary>
        public static string GetProxy()
        {
            // there's no direct C# interface to find the default OS-level proxy - so we
            // ask the system proxy what it would use for the Insight site - if there is
            // no proxy in place we get back the URI we used to check, so we can tell if
            // it is active
            //
            // Note: the result is a URI not a simple string, even if the proxy Url has no
            // specific schema - it looks like it always returns with 'http://' as the schema
            // if none is specified (both in OS configs and .Net configs)

            var proxy = System.Net.WebRequest.GetSystemWebProxy();
            // Must stay the same host that the tests connect to, because proxy bypass lists and
            // PAC scripts can choose differently per host.
            var checkUri = new Uri("https://cloud.insight.example");

            var systemProxy = proxy.GetProxy(checkUri);

            // Uri equality compares the parsed URIs, so a direct route that returns the same
            // address is treated as having no proxy.
            if (systemProxy == null || systemProxy == checkUri)
            {
                return string.Empty;
            }
            else
            {
                return systemProxy.OriginalString;
            }
        }

        public static string GetProxyPort()
        {
            // there's no direct C# interface to find the default OS-level proxy - so we
            // ask the system proxy what it would use for the Insight site - if there is
            // no proxy in place we get back the URI we used to check, so we can tell if
            // it is active
            //
            // Note: the result is a URI not a simple string, even if the proxy Url has no
            // specific schema - it looks like it always returns with 'http://' as the schema
            // if none is specified (both in OS configs and .Net configs)
            //
            // this is a version that returns the port, but it actually defaults to 80
            // even if the user hasn't specified a proxy

            var proxy = System.Net.WebRequest.GetSystemWebProxy();
            var checkUri = new Uri("https://cloud.insight.example");

            var systemProxy = proxy.GetProxy(checkUri);

            if (systemProxy == null || systemProxy == checkUri)
            {
                return string.Empty;
            }
            else
            {
                // Uri.Port gives the scheme default, 80 for http, when the proxy address has no
                // explicit port.
                return systemProxy.Port.ToString();
            }
        }

        public static string GetProxyHostIP()
        {
            // there's no direct C# interface to find the default OS-level proxy - so we
            // ask the system proxy what it would use for the Insight site - if there is
            // no proxy in place we get back the URI we used to check, so we can tell if
            // it is active
            //
            // Host is hostname or, if user passed an IP for their proxy in Internet Options,
            // the IP address

            var proxy = System.Net.WebRequest.GetSystemWebProxy();
            var checkUri = new Uri("https://cloud.insight.example");

            var systemProxy = proxy.GetProxy(checkUri);

            if (systemProxy == null || systemProxy == checkUri)
            {
                return string.Empty;
            }

            return systemProxy.Host;
        }
    }
}
#pragma warning restore CA1416
