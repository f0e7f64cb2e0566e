namespace aahClientConfig
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>One program of the old startup file.</summary>
    public class AppNode
    {
        public string Path { get; set; }

        public string Argument { get; set; }

        public string PipeName { get; set; }
    }

    /// <summary>
    /// The old startup file, common application data\ElleLix\Historian\aahClientConfig.xml:
    /// &lt;Nodes&gt; holding one &lt;AppNode Path="" Argument="" PipeName="" /&gt; per program.
    /// </summary>
    public static class CAppManager
    {
        public static string GetStartupConfigFilePath() => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "Historian", "aahClientConfig.xml");

        public static void LoadNodeConfigFromXml(string path, ref List<AppNode> appNodes)
        {
            appNodes.AddRange(XDocument.Load(path).Root.Elements("AppNode").Select(node => new AppNode
            {
                Path = (string)node.Attribute("Path") ?? string.Empty,
                Argument = (string)node.Attribute("Argument") ?? string.Empty,
                PipeName = (string)node.Attribute("PipeName") ?? string.Empty,
            }));
        }

        /// <summary>Removes the nodes with this pipe name (case ignored) from the startup file.</summary>
        public static void RemoveNodeConfigFromXml(string pipeName)
        {
            var path = GetStartupConfigFilePath();
            var document = XDocument.Load(path);
            document.Root.Elements("AppNode")
                .Where(node => string.Equals((string)node.Attribute("PipeName"), pipeName, StringComparison.OrdinalIgnoreCase))
                .Remove();
            document.Save(path);
        }
    }
}
