/*
 * Runs connectivity checks and reports each finding through Logger. The checks cover name
 * resolution, the local interface chosen for a destination, TCP port reach with a ping fallback,
 * HTTP GET with an optional proxy and certificate inspection, fetching a URL list from a JSON
 * endpoint, and route lookup through PowerShell's Find-NetRoute. Most methods catch their own
 * exceptions, log them and return false or null; RouteToConsole lets DNS errors reach its caller.
 * PingHost is reused by CheckPort and CheckRoute to tell a blocked port or gateway from a host
 * that cannot be reached.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using PublisherDiagnostics;

namespace Melnovo.Diagnostics
{
    public static class Network
    {      
               
        /// <summary>
        /// ResolveHostToIP returns null after a failure, so the foreach then throws and the catch
        /// here reports the host as unresolved; an empty result logs nothing.
        /// </summary>
        public static void IPToConsole(string host)
        {
            try
            {
                foreach (IPAddress ip in ResolveHostToIP(host))
                {
                    Logger.Success("Successfully resolved hostname '" + host + "' to '" + ip.ToString() + "'");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to resolve hostname '" + host + "'");
                Logger.ExceptionMSG(ex.Message);
            }

        }

        private static List<IPAddress> ResolveHostToIP(string host)
        {
            try
            {
                IPAddress ipAddress = null;
                List<IPAddress> ipaddressList = new List<IPAddress>();

                // A literal IPv4 or IPv6 address is taken as is, with no DNS query.
                if (IPAddress.TryParse(host, out ipAddress))
                {
                    ipaddressList.Add(ipAddress);
                }
                else
                {
                    foreach (IPAddress ip in Dns.GetHostAddresses(host))
                    {
                        ipaddressList.Add(ip);
                    }
                }

                return ipaddressList;

            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG(ex.Message);
                return null;
            }
            
        }

        /// <summary>
        /// Logs, for each address the name resolves to, the local endpoint Windows would use to
        /// reach it.
        /// </summary>
        public static void RouteToConsole(string nameOrAddress)
        {
            foreach (IPAddress address in Dns.GetHostAddresses(nameOrAddress))
            {
                IPEndPoint ipe = new IPEndPoint(address, 0);
                // A fresh unconnected UDP socket serves only as a handle for the routing query;
                // QueryRoutingInterface closes it as well.
                Socket tempSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                Logger.Info(string.Format("Querying: {0}", ipe));
                IPEndPoint endPoint = QueryRoutingInterface(tempSocket, ipe);
                Logger.Info(string.Format("Local EndPoint is: {0}", endPoint));
                tempSocket.Close();
                tempSocket.Dispose();
                
            }
        }

        private static IPEndPoint QueryRoutingInterface(Socket socket, IPEndPoint remoteEndPoint)
        {
            try
            {
                
                // The remote endpoint is serialized to socket-address bytes and passed to the
                // routing interface query. The reply, the local address chosen for that
                // destination, is copied back into the same SocketAddress so Create can turn it
                // into an IPEndPoint.
                SocketAddress address = remoteEndPoint.Serialize();

                byte[] remoteAddrBytes = new byte[address.Size];
                for (int i = 0; i < address.Size; i++)
                {
                    remoteAddrBytes[i] = address[i];
                }

                byte[] outValue = new byte[remoteAddrBytes.Length];
                socket.IOControl(IOControlCode.RoutingInterfaceQuery, remoteAddrBytes, outValue);

                for (int i = 0; i < address.Size; i++)
                {
                    address[i] = outValue[i];
                }

                EndPoint ep = remoteEndPoint.Create(address);
                socket.Close();
                socket.Dispose();
                return (IPEndPoint)ep;
            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG(ex.Message);
                Logger.Error("Unable to connect");
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the TCP connect succeeds; every other path falls through to
        /// false.
        /// </summary>
        public static bool CheckPort(string label,string hostname, int port)
        {
            
            try
            {
                using Socket temp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Connect resolves the host name itself and throws a SocketException on failure,
                // which is handled in the first catch.
                temp.Connect(hostname, port);
                if (temp.Connected)
                {
                    Logger.Info(string.Format("Successfully reached '{0}' at '{1}' on port '{2}'", label, hostname, port));
                    temp.Close();
                    return true;
                }
                else
                {
                    Logger.Warning(string.Format("Failed to reach '{0}' on port '{1}' at '{2}'", label, port, hostname));
                    // Pinging after a failed port check tells a blocked or closed port from a host
                    // that cannot be reached at all.
                    if (PingHost(hostname))
                    {
                        Logger.Info("Successfully reached '" + label + "' at '" + hostname + "' using ping");
                        Logger.Warning("This means the TCP route is working, but the port is blocked by a hardware or software firewall or the service is not running");
                    }
                    else
                    {
                        Logger.Error("Failed 'ping' to '" + label + "' at '" + hostname + "'");
                        Logger.Highlight("This could mean that ICMP is disabled, the system is offline or that TCP route/gateway is not correctly configured");
                    }
                    temp.Close();
                    temp.Dispose();
                }
            }
            catch (SocketException ex)
            {
                // 10061 is the Winsock code for a refused connection: the host answered, but
                // nothing listens on the port.
                if (ex.ErrorCode == 10061)
                {
                    Logger.Error(string.Format("could not establish connection to '{0}'!",port));
                }
                Logger.ExceptionMSG(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occurred while reaching '{0}' at '{1}' on port '{2}'", label, hostname, port));
                Logger.ExceptionMSG(ex.Message);
            }
            
            return false;
            
        }

        /// <summary>
        /// Performs one blocking GET and returns true only for a success status; with
        /// displayResponse the body is logged too.
        /// </summary>
        public static bool CheckHttp(string uri, string proxyUri, bool checkCertificate, bool displayResponse)
        {
            bool retStatus = false;
            int responseStatusCode = 0;

            

            HttpClientHandler handler = new HttpClientHandler();
            // Requests carry the current Windows user's credentials, for servers or proxies that
            // ask for them.
            handler.UseDefaultCredentials = true;

            if (checkCertificate)
            {
                // Without checkCertificate the default certificate validation applies and nothing
                // about the certificate is logged.
                handler.ServerCertificateCustomValidationCallback = ValidateRemoteCertificate;
            }

            if (!string.IsNullOrEmpty(proxyUri))
            {
                // The second argument false turns BypassProxyOnLocal off, so even local addresses
                // go through the proxy.
                handler.Proxy = new WebProxy(proxyUri, false);
            }
            
            HttpClient tempclient = new HttpClient(handler);
            

            try
            {
                // .Result blocks the calling thread and wraps failures in an AggregateException,
                // whose message is what gets logged.
                HttpResponseMessage response = tempclient.GetAsync(uri).Result;

                // The status code is captured before EnsureSuccessStatusCode throws, so the catch
                // can tell an HTTP error status (non-zero, e.g. 404) from a request that never got
                // a response (still 0).
                responseStatusCode = (int)response.StatusCode;
                response.EnsureSuccessStatusCode();

                if (displayResponse)
                {
                    Logger.Info(response.Content.ReadAsStringAsync().Result);
                }
                retStatus = true;

            }
            catch (Exception ex)
            {
                if (responseStatusCode != 0)
                {
                    Logger.ExceptionMSG(string.Format("Error attempting to get '{0}',statuscode:{1}", uri, responseStatusCode));
                }
                else
                {
                    Logger.ExceptionMSG("Error attempting to get '" + uri + "'");
                }
                
                Logger.ExceptionMSG(ex.Message);
            }

            handler.Dispose();
            tempclient.Dispose();
            
            return retStatus;
        }
        
        private static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            try
            {
                string commonName = "";
                try
                {
                    // Takes the first comma-separated part of the subject and the text after its
                    // first '=': "CN=host, O=X" gives "host"; with no '=' IndexOf gives -1, so the
                    // whole part is kept.
                    commonName = cert.Subject.Trim().Split(',')[0];
                    commonName = commonName.Substring(commonName.IndexOf("=") +1).Trim();
                }
                catch (Exception)
                {}

                if (commonName == "")
                {
                    commonName = sender.ToString();
                }
                // The organization check is a case-sensitive substring test on the subject; it
                // only decides which message is logged, not the result.
                if (!cert.Subject.Contains("O=MELNOVO"))
                {
                    Logger.Warning("'" + commonName + "' appears to be impersonated by another issuer: '" + cert.Issuer + "'");
                    Logger.Highlight("It may be getting replaced by an upstream proxy or other security layer");
                }
                else
                {
                    Logger.Info("The certificate for '" + commonName + "' appears to be valid");
                }

                // Chain statuses are listed only when chain errors are the sole policy error;
                // combined flags, such as an added name mismatch, skip this.
                if (policyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus ChainStatus in chain.ChainStatus)
                    {
                        Logger.Error(ChainStatus.StatusInformation);
                    }
                }

                // The connection is accepted only when there were no policy errors at all.
                return policyErrors == System.Net.Security.SslPolicyErrors.None;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get certificate");
                Logger.Highlight("This may mean requests are being intercepted by an upstream proxy or other security layer.");
                Logger.ExceptionMSG(ex.Message);
                return false;
            }  
        }

        public static bool PingHost(string nameOrAddress)
        {
            bool pingable = false;

            try
            {
                using (Ping pinger = new Ping())
                {
                    // A null or empty name sends no ping and returns false.
                    if (!string.IsNullOrEmpty(nameOrAddress))
                    {
                        pingable = pinger.Send(nameOrAddress).Status == IPStatus.Success;
                    }

                }
            }
            catch (PingException ex)
            {
                Logger.Info("Ping '" + nameOrAddress + "' Failed");
                pingable = false;
               Logger.ExceptionMSG(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG(ex.Message);
            }

            return pingable;
        }

        /// <summary>
        /// Fetches a JSON document whose Data member holds an object with a URLs array, and returns
        /// the URL text of each entry in order; any failure, including a missing member, logs a
        /// warning and returns null.
        /// </summary>
        public static List<string> UrlList(string uri, string proxyUri)
        {
            try
            {

                using HttpClientHandler handler = new HttpClientHandler();
                handler.UseDefaultCredentials = true;

                if (!string.IsNullOrEmpty(proxyUri))
                {
                    handler.Proxy = new WebProxy(proxyUri, false);
                }

                using HttpClient tempclient = new HttpClient(handler);
                
                // A failure here still disposes the handler and client, through their using.
                HttpResponseMessage callResult = tempclient.GetAsync(uri).Result;
                callResult.EnsureSuccessStatusCode();

                string responseBody = callResult.Content.ReadAsStringAsync().Result;
             


                var jObject = JObject.Parse(responseBody);
                // The Data token is turned back into JSON text and deserialized again into a map
                // from key to Url list; each Url must carry URL, Location and AccessMandatory, or
                // deserialization throws.
                string strDATA = jObject["Data"].ToString();
                List<string> mylist = new List<string>();

                var scannedData = JsonConvert.DeserializeObject<Dictionary<string, List<Url>>>(strDATA);

                for (int i = 0; i < scannedData["URLs"].Count(); i++)
                {
                    mylist.Add(scannedData["URLs"][i].Address.ToString());
                }

                handler.Dispose();
                tempclient.Dispose();

                return mylist;
            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG(ex.Message);
                Logger.Warning("Unable to retrieve list of needed sites from Insight,This may mean the proxy is not correctly configured");
            }

            return null;

        }

        /// <summary>
        /// Logs the route Windows would use to reach nameOrAddress, read from Find-NetRoute output,
        /// then pings the gateway when there is one and notes an inactive interface.
        /// </summary>
        public static async System.Threading.Tasks.Task
 CheckRoute(string nameOrAddress, string label)
        {

            try
            {
                // Only letters, digits and . : % _ - pass, so the value cannot carry quotes,
                // spaces or other characters into the PowerShell command line; anything else, or
                // null, just logs that no details are available.
                if (nameOrAddress == null || !Regex.IsMatch(nameOrAddress, @"^[A-Za-z0-9.:%_-]+$"))
                {
                    Logger.Info("Route details for '" + label + "' are not available");
                    return;
                }

                List<string> res = new List<string>();
                var routeFields = new Dictionary<string, string>();

                string quotedAddress = "\"" + nameOrAddress + "\"";
                // Each output line is collected as it arrives; validation is off, so a non-zero
                // exit code does not throw and only leaves the fields below unset.
                await CliWrap.Cli.Wrap("powershell")
                 .WithArguments(new[] { "Find-NetRoute -RemoteIPAddress " + quotedAddress })
                .WithStandardOutputPipe(CliWrap.PipeTarget.ToDelegate(i => res.Add(i)))
                .WithValidation(CliWrap.CommandResultValidation.None)
                 .ExecuteAsync();

                foreach (var msg in res)
                {
                    if (msg.Contains(":"))
                    {
                        // Lines look like "NextHop : value"; the first occurrence of each name
                        // wins, and a value that itself contains colons keeps only the text before
                        // its first colon.
                        string[] splitmsg = msg.ToString().Trim().Split(':');

                        if (!routeFields.ContainsKey(splitmsg[0].Trim()))
                        {
                            routeFields.Add(splitmsg[0].Trim(), splitmsg[1].Trim());

                        }

                    }
                }

 

                // Fields that never appeared become a single space, so a missing State, for
                // example, still counts as not Alive below.
                string nextHop = routeFields.ContainsKey("NextHop") ? routeFields["NextHop"].Trim() : " ";
                string ipAddress = routeFields.ContainsKey("IPAddress") ? routeFields["IPAddress"].Trim() : " ";
                string state = routeFields.ContainsKey("State") ? routeFields["State"].Trim() : " ";
                string interfaceID = routeFields.ContainsKey("InterfaceIndex") ? routeFields["InterfaceIndex"].Trim() : " ";

                if (nextHop != "0.0.0.0")
                {
                    Logger.Info("Route to '" + label + "' at '" + nameOrAddress + "' is on '" + ipAddress + "' via gateway of '" + nextHop + "' using interface '#" + interfaceID + "'");

                    if (PingHost(nextHop))
                    {
                        Logger.Info("Successfully reached gateway at '" + nextHop + "' via 'ping'");
                    }
                    else
                    {
                        Logger.Error("Failed 'ping' to gateway at '" + nextHop + "'");
                        Logger.Highlight("This could mean that ICMP is disabled, the system is offline or that TCP route/gateway is not correctly configured");

                    }

                }
                else
                {
                    Logger.Info("The '" + label + " is on the local network for '" + ipAddress + "' using interface '#" + interfaceID + "'");

                }

                if (state != "Alive")
                {
                    Logger.Info("Interface '#" + interfaceID + "' is not currently active");
                }
               
            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG(ex.Message);
                Logger.Info("Route details for '" + label + "' are not available");
            }

        }
    }

    

    
}
