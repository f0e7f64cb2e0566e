namespace ElleLix.Historian.InTouchTagImport
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

    /// <summary>
    /// Reads the access names of an InTouch application from its dde.cfg, a text file with one
    /// access name a line:
    ///   source id,access name,node,application,topic,protocol
    /// for example "1,PLC1,localhost,DASSIDirect,Fast,2". Protocol 1 is DDE and 2 SuiteLink; an
    /// empty node is this computer. Blank lines are skipped. Access names with the same node and
    /// application become topics of one IO server.
    /// </summary>
    internal class DDEConfigurationReader
    {
        /// <summary>
        /// Reads dde.cfg of the application folder.
        /// </summary>
        /// <param name="applicationPath">The InTouch application folder.</param>
        /// <returns>The IO servers with their topics.</returns>
        internal List<IOServerInfo> Read(string applicationPath)
        {
            var servers = new List<IOServerInfo>();
            foreach (var line in File.ReadAllLines(Path.Combine(applicationPath, "dde.cfg")).Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                var fields = line.Split(',').Select(f => f.Trim()).ToArray();
                var node = string.IsNullOrEmpty(fields[2]) ? Constants.LOCALHOST : fields[2];
                var server = servers.FirstOrDefault(s => s.ComputerName.Equals(node, StringComparison.OrdinalIgnoreCase)
                                                         && s.ApplicationName.Equals(fields[3], StringComparison.OrdinalIgnoreCase));
                if (server == null)
                {
                    server = new IOServerInfo
                    {
                        ComputerName = node,
                        ApplicationName = fields[3],
                        ProtocolType = Convert.ToInt16(fields[5], CultureInfo.InvariantCulture)
                    };
                    servers.Add(server);
                }

                server.Topics.Add(new IOTopicInfo
                {
                    SourceId = Convert.ToInt32(fields[0], CultureInfo.InvariantCulture),
                    SourceName = fields[1],
                    Name = fields[4]
                });
            }

            return servers;
        }
    }
}
