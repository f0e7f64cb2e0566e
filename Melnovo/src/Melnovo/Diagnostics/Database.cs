/*
 * Queries the local SQL Server database Runtime, using Windows authentication, for replication
 * servers whose connection details are set. For each one it logs the text after the first
 * semicolon in those details as that server's proxy. Nothing is returned, and a failure to connect
 * or read is written only to the file log through ExceptionMSG, prefixed with the caller's label.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace Melnovo.Diagnostics
{
    public static class Database
    {
        public static void ProxyFromReplicationServers(string label)
        {
            // The two-second timeout makes Open fail quickly when no local server answers, which
            // lands in the catch below.
            string conn = "Server ='localhost'; Database = 'Runtime'; Trusted_Connection = True;"
                          + "connection timeout=2";
            try
            {
                string strName, strProxy;

                using (SqlConnection cn = new SqlConnection(conn))
                {
                    SqlCommand cmd = new SqlCommand("select ReplicationServerName as Name, ConnectionDetails as Details from ReplicationServer " +
                                                    "where ConnectionDetails is not null", cn);

                    cn.Open();

                    SqlDataReader r = cmd.ExecuteReader();
                    Logger.Info(label + " Retrieving data from database...");
                    if (r.HasRows)
                    {
                        while (r.Read())
                        {
                            strName = r.GetString(0);
                            strProxy = r.GetString(1);

                            if (strProxy.Contains(';'))
                            {
                                // Example: details "host;proxy:8080" (length 15) give index 4 and
                                // length 15 - 4 - 1 = 10, so Substring(5, 10) logs "proxy:8080";
                                // anything after a second semicolon stays in the proxy text.
                                int iIndex = strProxy.IndexOf(';');
                                int iLength = strProxy.Length - iIndex - 1;
                                Logger.Info("Replication server Name:" + strName + ", Proxy: " + strProxy.Substring(iIndex + 1, iLength));
                            }
                            else
                            {
                                Logger.Info("   " + strName + ": No proxy found");
                            }
                        }
                    }
                    else
                    {
                        Logger.Warning("    No data found.");
                    }

                    r.Close();
                    cn.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG(label + " Error connecting to local Historian to get Replication Servers Exception: " + ex.Message);

            }
        }
    }
}
