/*
 * Exercises the tag import program end to end by running its executable against inputs built in a
 * fresh per-test folder, then checks the configuration XML it writes and the hosting entries it
 * registers; other tests call the XML and spreadsheet readers, the tag factory and the version
 * field maps directly. Application folders are made byte by byte: MakeApplication joins a header
 * and Record blocks, each filled through Put at fixed offsets, and adds the alarm comment, access
 * name and version files. Env points the win.ini lookup into the test folder, so only -P or a
 * win.ini the test writes itself names an application. Dispose undoes the hosting entries and
 * files each case leaves behind.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using ElleLix.Historian.InTouchTagImport;
    using ElleLix.Historian.InTouchTagImport.Tags;
    using ElleLix.Historian.InTouchTagImport.TransformXls;
    using ElleLix.Historian.InTouchTagImport.TransformXml;
    using ElleLix.Historian.InTouchTagImport.VersionMappers;
    using Hosting.Common.ConfigurationHelper;
    using Hosting.Common.Model;
    using Microsoft.Win32;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using Xunit;

    /// <summary>The tag import program, its modes and the rules they rest on.</summary>
    public class TagImportTests : IDisposable
    {
        /// <summary>
        /// The executable the end-to-end tests start through TestSupport.Run.
        /// </summary>
        private const string Exe = "ElleLix.Historian.InTouchTagImport.exe";
        /// <summary>
        /// Namespace of the import XML: WriteXml binds it to the prefix ns1, and the flat file's
        /// elements are looked up under it.
        /// </summary>
        private const string Ns = "urn:ElleLix:Historian:IDASConfiguration";

        /// <summary>
        /// Current user's id, which the program appends to the output names it derives, so an input
        /// tags.xml gives tags_{UserId}.xml and an application import gives idatacfg_{UserId}.xml.
        /// </summary>
        private static readonly string UserId = ImportProcessOptions.GetCurrentUserID;

        /// <summary>
        /// The alarm publisher's output folder lies outside this.folder and is shared by every
        /// case, so the alarm configuration written there needs its own cleanup in Dispose and in
        /// the alarm test's finally block.
        /// </summary>
        private static readonly string SharedConfigurations = new ImportProcessOptions().AlarmPublisherOutputFolder;

        /// <summary>
        /// xUnit builds a new instance for each test and each theory row, so every case gets its
        /// own empty folder and inputs never leak between cases.
        /// </summary>
        private readonly string folder = TestSupport.NewFolder();

        // The folders where win.ini is looked for (under the user's local application data, or
        // the Windows folder): empty, so no application is found unless -P names it.
        private Dictionary<string, string> Env => new Dictionary<string, string>
        {
            ["XDG_DATA_HOME"] = Path.Combine(this.folder, "home"),
            ["windir"] = Path.Combine(this.folder, "home", "Galleto"),
        };

        /// <summary>
        /// xUnit calls this after each case. An entry is kept unless its pipe name lies under this
        /// case's folder or equals the shared alarm file; both sides are compared with forward
        /// slashes, so a pipe name stored with backslashes still matches.
        /// </summary>
        public void Dispose()
        {
            // Drops the hosting entries this test wrote, then its files.
            var kept = ConfigurationHelper.ApplicationConfig.Applications
                .Where(a => !(a.PipeName ?? string.Empty).Replace('\\', '/').StartsWith(this.folder, StringComparison.Ordinal)
                            && a.PipeName.Replace('\\', '/') != Path.Combine(SharedConfigurations, $"alarmcfg_{UserId}.xml")).ToList();
            // Writing the kept list back replaces the whole hosting configuration, so entries of
            // other programs survive only because they passed the filter above.
            ConfigurationHelper.WriteConfiguration(new StartupConfig(kept.AsReadOnly()));
            // Recursive, so the generated application folders and outputs go with it.
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void ImportsTheApplicationFoundThroughWinIni()
        {
            // A version 9 application with five tags, four of them logged.
            var app = this.MakeApplication("app");
            // win.ini goes in the folder Env gives as windir; with no -P on the command line the
            // program has to find the application through its ApplicationDirectory entry.
            var winIni = Path.Combine(this.folder, "home", "Galleto", "win.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(winIni));
            File.WriteAllText(winIni, "[InTouch]\nApplicationDirectory=" + app + "\n");
            // An access name with no tags, beside others that have tags, and a server with no tagged topic at all.
            File.AppendAllText(Path.Combine(app, "dde.cfg"), "3,PLC3,,DASSIDirect,Idle,2\n4,PLC4,,OtherApp,Spare,2\n");

            // -O names only a folder, so the output file name is derived: idatacfg_ plus the user
            // id.
            var (code, output) = TestSupport.Run(Exe, $"-O \"{this.folder}/out\"", this.Env);

            Assert.True(code == 0, output);
            var file = Path.Combine(this.folder, "out", $"idatacfg_{UserId}.xml");
            var xml = XDocument.Load(file);
            string Topic(string tag) => (string)xml.XPathSelectElement($"//tag[@name='{tag}']").Parent.Attribute("name");
            // NotLogged is missing: without -C only logged tags are imported, and the flags test
            // shows -C ALL brings it back as a fifth tag.
            Assert.Equal(new[] { "Batch", "Speed", "Temp", "Valve1" }, xml.Descendants("tag").Select(t => (string)t.Attribute("name")).OrderBy(n => n));
            // Speed's record holds access name 1 before its item name, and dde.cfg maps 1 to topic
            // Fast; Batch holds 2, mapped to Slow.
            Assert.Equal("Fast", Topic("Speed"));
            Assert.Equal("Slow", Topic("Batch"));
            // Tags with io type 1, Valve1 and Temp, have no access name in their records and land
            // in a topic named TagName.
            Assert.Equal("TagName", Topic("Valve1"));
            // Idle (access name 3) has no tags, so no topic is written for it; only topics holding
            // tags appear.
            Assert.Equal(new[] { "Fast", "Slow", "TagName" }, xml.Descendants("topic").Select(t => (string)t.Attribute("name")).OrderBy(n => n));
            // OtherApp's only access name, 4, has no tags, so its server is left out entirely.
            Assert.DoesNotContain("OtherApp", xml.Descendants("applicationName").Select(a => a.Value));
            Assert.Equal("N7:0.0", xml.XPathEvaluateString("string(//tag[@name='Speed']/itemName)"));
            // Speed's record holds 0, 4095 and 201 from offset 692, and the output gives it
            // scaling 1.
            Assert.Equal("1", xml.XPathEvaluateString("string(//tag[@name='Speed']/scaling)"));
            // tag_ext.x holds "comment i" for the record at index i; Speed is record 1, so its
            // alarm comment reads "comment 1".
            Assert.Equal("comment 1", xml.XPathEvaluateString("string(//tag[@name='Speed']//extendedProperty[@name='AlarmComment'])"));
            // Valve1's on message comes from the text "Open", written at offset 318 after the two
            // bytes put at 316.
            Assert.Equal("Open", xml.XPathEvaluateString("string(//tag[@name='Valve1']/messageOn)"));
            // The output file's path is the entry's pipe name; Single also proves it is registered
            // once.
            var entry = ConfigurationHelper.ApplicationConfig.Applications.Single(a => a.PipeName.Replace('\\', '/') == file);
            Assert.Equal("InTouch Application", entry.ApplicationType);
        }

        /// <summary>
        /// Of the five tags, -C MEMORY keeps the three with io type 1 (Valve1, Temp, NotLogged),
        /// MEMORYLOGGEDONLY drops NotLogged, PLANTIOLOGGEDONLY keeps Speed and Batch; -T Fast keeps
        /// Speed, and adding TagName brings Valve1 and Temp. Storage rates come out multiplied by
        /// 1000 (30 gives 30000), yet 7 ends as 10000; Cyclic is written as storage type 1. -N sets
        /// both the driver name and the memory topic's computer name.
        /// </summary>
        [Theory]
        [InlineData("-C ALL", "count(//tag)", "5")]
        [InlineData("-C MEMORY", "count(//tag)", "3")]
        [InlineData("-C MEMORYLOGGEDONLY", "count(//tag)", "2")]
        [InlineData("-C PLANTIOLOGGEDONLY", "count(//tag)", "2")]
        [InlineData("-T Fast", "count(//tag)", "1")]
        [InlineData("-T Fast,TagName", "count(//tag)", "3")]
        [InlineData("-PREFIX p_", "string(//tag[@name='p_Speed']/itemName)", "N7:0.0")]
        [InlineData("-SUFFIX _s", "string(//tag[@name='Temp_s']/itemName)", "Temp")]
        [InlineData("-SM Cyclic -SR 30", "concat(//tag[@name='Speed']/storageType, ' ', //tag[@name='Speed']/storageRate)", "1 30000")]
        [InlineData("-SR 7", "string(//tag[@name='Speed']/storageRate)", "10000")]
        [InlineData("-VD 5", "string(//tag[@name='Speed']/valueDeadband)", "5")]
        [InlineData("-N nodeX", "concat(/idasConfiguration/ioDriver/@name, ' ', //topic[@name='TagName']/../computerName)", "nodeX nodeX")]
        public void ImportHonoursTheFlags(string flags, string xpath, string expected)
        {
            var app = this.MakeApplication("app");

            // -O here names the file itself, so the output keeps that name instead of a derived
            // one.
            var (code, output) = TestSupport.Run(Exe, $"-P \"{app}\" -O \"{this.folder}/out/x.xml\" {flags}", this.Env);

            Assert.True(code == 0, output);
            // XPathEvaluateString turns counts into text such as "5", so every row compares
            // strings.
            Assert.Equal(expected, XDocument.Load(Path.Combine(this.folder, "out", "x.xml")).XPathEvaluateString(xpath));
        }

        /// <summary>
        /// Bad flags, an unknown -C or -SM value, a negative -VD and a missing -F file all end with
        /// 28; no application found gives 104, a missing dde.cfg 202, version 4 gives 201, a -T
        /// topic with no tags 101, and an XML file whose tag fails validation 102. The none setup
        /// passes no -P, and Env leaves no win.ini to find.
        /// </summary>
        [Theory]
        [InlineData("app", "-Z 1", 28)]
        [InlineData("app", "-SM Sometimes", 28)]
        [InlineData("app", "-C BOGUS", 28)]
        [InlineData("app", "-VD -5", 28)]
        [InlineData("app", "-F missing.xml", 28)]
        [InlineData("none", "", 104)]
        [InlineData("nodde", "", 202)]
        [InlineData("version4", "", 201)]
        [InlineData("app", "-T Nothing", 101)]
        [InlineData("invalidxml", "", 102)]
        public void EndsWithTheErrorCode(string setup, string flags, int expected)
        {
            // args start as the row's flags; the setups below replace them with their own input
            // options.
            var args = flags;
            if (setup == "invalidxml")
            {
                // The XML input's only tag has MinEU equal to MaxEU (5 and 5), which the readers
                // refuse; unlike -F missing.xml the file exists, so the code differs.
                args = $"-F \"{this.WriteXml("bad.xml", Tag("Flat", "int4", "<ns1:minEU>5</ns1:minEU><ns1:maxEU>5</ns1:maxEU>"))}\"";
            }
            else if (setup != "none")
            {
                // Only the version4 setup writes 4 into the header's version byte; the others keep
                // 9.
                var app = this.MakeApplication(setup, setup == "version4" ? 4 : 9);
                if (setup == "nodde")
                {
                    // Removing dde.cfg leaves a complete tag file with no access names.
                    File.Delete(Path.Combine(app, "dde.cfg"));
                }

                args = $"-P \"{app}\" {flags}";
            }

            // -O goes last, after whatever input options the setup chose.
            var (code, output) = TestSupport.Run(Exe, $"{args} -O \"{this.folder}/out/x.xml\"", this.Env);

            Assert.True(code == expected, output);
            // An unsupported version still writes the configuration file.
            Assert.Equal(expected == 201, File.Exists(Path.Combine(this.folder, "out", "x.xml")));
        }

        [Fact]
        public void AlarmsAddTheAlarmPublisherAndItsConfiguration()
        {
            // The publisher's own form (the configurator's): quiet, details, application path and alarm query.
            var app = this.MakeApplication("app");
            // Both runs share these arguments; only the first adds -a.
            var args = $"-q -d Server=here -P \"{app}\" -O \"{this.folder}/out/x.xml\"";
            // The alarm configuration goes to the shared publisher folder, named with the user id,
            // not under this.folder.
            var alarmFile = Path.Combine(SharedConfigurations, $"alarmcfg_{UserId}.xml");
            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "Logs", "aahAlarmPublisher.log");
            // Number of log lines before the run, so the wait below can tell when a new line has
            // been written.
            var started = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            const string upgrade = @"SOFTWARE\Classes\Installer\UpgradeCodes\827F75F7A11B8D440B599B98ADF24D2F";
            const string product = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{00000003-0000-0000-0000-000000000000}";
            // When the upgrade-code key is missing the test writes it and the matching uninstall
            // entry itself and removes both in finally; keys already present are left untouched.
            var seeded = Registry.LocalMachine.OpenSubKey(upgrade) == null;
            if (seeded)
            {
                // Mono writes a key out when it is closed.
                using (var key = Registry.LocalMachine.CreateSubKey(upgrade))
                {
                    key.SetValue("30000000000000000000000000000000", string.Empty);
                }

                using (var key = Registry.LocalMachine.CreateSubKey(product))
                {
                    key.SetValue("DisplayVersion", "17.0.1");
                }
            }

            try
            {
                // -a passes the alarm query; the verbatim string keeps its backslash.
                var (code, output) = TestSupport.Run(Exe, args + @" -a \InTouch!$System", this.Env);

                Assert.True(code == 0, output);
                // The -d details are copied onto the alarm file's root, as they are onto the tag
                // output in the XML import test.
                Assert.Equal("Server=here", (string)XDocument.Load(alarmFile).Root.Attribute("details"));
                Assert.Contains(ConfigurationHelper.ApplicationConfig.Applications, a => a.PipeName.Replace('\\', '/') == alarmFile);
                // Polls at most 50 times at 100 ms, about five seconds, until the log exists and
                // has grown past its earlier length.
                for (var i = 0; i < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length == started); i++)
                {
                    Thread.Sleep(100);
                }

                // The publisher's newest log line shows it was started.
                Assert.EndsWith("started: -sid", File.ReadAllLines(log).Last());

                // Without -a the alarm publisher's configuration and entry are removed again.
                Assert.Equal(0, TestSupport.Run(Exe, args, this.Env).ExitCode);
                // The second run deletes the file itself, not just its hosting entry.
                Assert.False(File.Exists(alarmFile));
                Assert.DoesNotContain(ConfigurationHelper.ApplicationConfig.Applications, a => a.PipeName.Replace('\\', '/') == alarmFile);
            }
            finally
            {
                // Runs even when an assertion fails, since the file lies in the shared folder that
                // outlives this case.
                File.Delete(alarmFile);
                if (seeded)
                {
                    // Only keys this case created are deleted.
                    Registry.LocalMachine.DeleteSubKeyTree(upgrade);
                    Registry.LocalMachine.DeleteSubKeyTree(product);
                }
            }
        }

        [Fact]
        public void ImportsAnXmlFile()
        {
            // Flow gives EU 0 to 100 and maxRaw 4095 but no minRaw; Pump, on topic Slow, gives no
            // messages at all.
            var file = this.WriteXml(
                "tags.xml",
                Tag("Flow", "double", "<ns1:minEU>0</ns1:minEU><ns1:maxEU>100</ns1:maxEU><ns1:maxRaw>4095</ns1:maxRaw><ns1:storageType>Delta</ns1:storageType><ns1:deadbandType>value</ns1:deadbandType><ns1:valueDeadband>2</ns1:valueDeadband>"),
                Tag("Pump", "boolean", "<ns1:storageType>Cyclic</ns1:storageType>", "Slow"));

            // Lowercase -f with the same -q and -d form as the alarm test; the output folder comes
            // from -O and the name from the input file, tags.xml.
            var (code, output) = TestSupport.Run(Exe, $"-q -f \"{file}\" -d Server=here -O \"{this.folder}/out\"", this.Env);

            Assert.True(code == 0, output);
            var xml = XDocument.Load(Path.Combine(this.folder, "out", $"tags_{UserId}.xml"));
            Assert.Equal("Server=here", (string)xml.Root.Attribute("details"));
            // Flow traced: topic Fast (the Tag helper's default), tag type 1 for double, minRaw 0
            // though the input has none, maxRaw 4095, scaling 1, and deadband 2 from
            // valueDeadband.
            Assert.Equal("Fast 1 0 4095 1 2", xml.XPathEvaluateString("concat(//tag[@name='Flow']/../@name, ' ', //tag[@name='Flow']/@tagType, ' ', //tag[@name='Flow']/minRaw, ' ', //tag[@name='Flow']/maxRaw, ' ', //tag[@name='Flow']/scaling, ' ', //tag[@name='Flow']/valueDeadband)"));
            // Pump: tag type 2 for boolean, an on message "On" supplied though the input has none,
            // and Cyclic written as storage type 1.
            Assert.Equal("Slow 2 On 1", xml.XPathEvaluateString("concat(//tag[@name='Pump']/../@name, ' ', //tag[@name='Pump']/@tagType, ' ', //tag[@name='Pump']/messageOn, ' ', //tag[@name='Pump']/storageType)"));
            // The XML import registers its output under an application type of its own rather than
            // the one application-folder imports get.
            Assert.Contains(ConfigurationHelper.ApplicationConfig.Applications, a => a.PipeName.Replace('\\', '/').EndsWith($"/out/tags_{UserId}.xml") && a.ApplicationType == "Excel");
        }

        [Fact]
        public void XmlTagsAreValidatedAndScaled()
        {
            // UpdateFlatXMLFile writes this file directly, without running the executable.
            var flat = Path.Combine(this.folder, "flat.xml");
            var options = new ImportProcessOptions
            {
                ImportFilePath = this.WriteXml(
                    "in.xml",
                    Tag("Scaled", "float", "<ns1:minEU>0</ns1:minEU><ns1:maxEU>100</ns1:maxEU><ns1:minRaw>0</ns1:minRaw><ns1:maxRaw>4095</ns1:maxRaw>"),
                    Tag("Plain", "int2", "<ns1:minEU>0</ns1:minEU><ns1:maxEU>100</ns1:maxEU>"),
                    Tag("Flat", "int4", "<ns1:minEU>0</ns1:minEU><ns1:maxEU>100</ns1:maxEU><ns1:minRaw>7</ns1:minRaw><ns1:maxRaw>7</ns1:maxRaw>"),
                    Tag("Text", "string", "<ns1:minEU>0</ns1:minEU><ns1:messageOn>x</ns1:messageOn>"))
            };

            // The reader takes the input path from options and writes the validated, reshaped tags
            // as flat elements.
            new IDASConfigurationReader(options).UpdateFlatXMLFile(flat);

            // Each child of the flat root is one tag, keyed by its tagName in the Ns namespace; a
            // repeated name would make ToDictionary throw.
            var tags = XDocument.Load(flat).Root.Elements().ToDictionary(t => t.Element(XName.Get("tagName", Ns)).Value);
            // Flat is dropped because its minRaw and maxRaw are both 7.
            Assert.Equal(new[] { "Plain", "Scaled", "Text" }, tags.Keys.OrderBy(k => k));
            // Scaled gives a raw range beside its EU range and gets scaling 1; Plain gives only EU
            // limits and gets 0.
            Assert.Equal("1", tags["Scaled"].Element(XName.Get("scaling", Ns)).Value);
            Assert.Equal("0", tags["Plain"].Element(XName.Get("scaling", Ns)).Value);
            // A string tag keeps neither its on message nor its EU limit.
            Assert.Null(tags["Text"].Element(XName.Get("messageOn", Ns)));
            Assert.Null(tags["Text"].Element(XName.Get("minEU", Ns)));
        }

        [Fact]
        public void ImportsASpreadsheet()
        {
            // Cells written "#n" become numbers and empty strings leave no cell; Flow's and Pump's
            // rows stop before ServerTimeStamp and leave ComputerName blank.
            var book = this.WriteBook(
                "book.xlsx",
                new[] { "TagName", "TagType", "MinEU", "MaxEU", "ComputerName", "ApplicationName", "TopicName", "ItemName", "StorageType", "ServerTimeStamp" },
                new[] { "Level", "float", "#0", "#50", "host1", "DASSIDirect", "Fast", "N7:3", "Delta", "#1" },
                new[] { "Motor", "boolean", string.Empty, string.Empty, "host1", "DASSIDirect", "Fast", "B3:1", "Cyclic", "0" },
                new[] { "Flow", "float", "#0", "#9", string.Empty, "DASSIDirect", "Slow", "N7:4", "Delta" },
                new[] { "Pump", "boolean", string.Empty, string.Empty, string.Empty, "DASSIDirect", "Slow", "B3:2", "Delta" });

            // Uppercase -F takes a spreadsheet too; the output name comes from book.xlsx.
            var (code, output) = TestSupport.Run(Exe, $"-F \"{book}\" -O \"{this.folder}/out\"", this.Env);

            Assert.True(code == 0, output);
            var xml = XDocument.Load(Path.Combine(this.folder, "out", $"book_{UserId}.xml"));
            // Traced: computer name host1 becomes driver name HOST1, Level sits in Fast with tag
            // type 1, maxRaw takes MaxEU's 50 when the sheet has no raw columns, and Delta is
            // written as 2 while Motor's Cyclic is 1.
            Assert.Equal("HOST1 Fast 1 50 2 1", xml.XPathEvaluateString("concat(/idasConfiguration/ioDriver/@name, ' ', //tag[@name='Level']/../@name, ' ', //tag[@name='Level']/@tagType, ' ', //tag[@name='Level']/maxRaw, ' ', //tag[@name='Level']/storageType, ' ', //tag[@name='Motor']/storageType)"));
            // A boolean cell of 1 is true; rows without a computer name share the node's one server and topic.
            Assert.Equal("1 0", xml.XPathEvaluateString("concat(//tag[@name='Level']/serverTimeStamp, ' ', //tag[@name='Motor']/serverTimeStamp)"));
            Assert.Equal("1 2", xml.XPathEvaluateString("concat(count(//topic[@name='Slow']), ' ', count(//topic[@name='Slow']/tag))"));
        }

        /// <summary>
        /// The first data row, Dup, is valid; the second varies. Rows count the header as row 1 and
        /// columns start at 1, so TagType's bogus value is at Row 3, Column 2, and a numeric header
        /// cell counts as empty. Every second row also has MinEU and MaxEU both 5, so Contains
        /// looks for one message among any others.
        /// </summary>
        [Theory]
        [InlineData("#1", "Level", "float", "Header cell can't be empty")]
        [InlineData("TagType", "Level", "bogus", "Row 3, Column 2 of Type TagType and value bogus is invalid")]
        [InlineData("TagType", "Dup", "float", "Duplicate tag Dup found at Row 3")]
        [InlineData("TagType", "Level", "int4", "MinEU = 5 can't be same as MaxEU = 5")]
        public void SpreadsheetHeaderAndCellErrors(string header, string tag, string type, string message)
        {
            var book = this.WriteBook(
                "book.xls",
                new[] { "TagName", header, "MinEU", "MaxEU", "ApplicationName", "TopicName", "ItemName" },
                new[] { "Dup", "float", "#0", "#1", "A", "T", "I" },
                new[] { tag, type, "#5", "#5", "A", "T", "I" });

            // Validate is static and reads the workbook file itself, returning false with the
            // error text filled in.
            Assert.False(IDASXlsConfigurationReader.Validate(book, out var error));
            Assert.Contains(message, error);
        }

        /// <summary>
        /// Each row pairs a record code and io type with the class the factory must build: io type
        /// 1 gives the plain class, 2 the DDE class and 0 the Const class, and 0xCB yields two
        /// classes chosen only by io type. 0xD9 gives no tag, so the factory returns null.
        /// </summary>
        [Theory]
        [InlineData(0xD1, 1, "DiscreteTagInfo")]
        [InlineData(0xC9, 2, "DiscreteDDETagInfo")]
        [InlineData(0xD2, 0, "DiscreteConstTagInfo")]
        [InlineData(0xCB, 1, "IntegerTagInfo")]
        [InlineData(0xCB, 2, "IntegerDDETagInfo")]
        [InlineData(0xD4, 0, "IntegerConstTagInfo")]
        [InlineData(0xD5, 1, "RealTagInfo")]
        [InlineData(0xCD, 2, "RealDDETagInfo")]
        [InlineData(0xD6, 0, "RealConstTagInfo")]
        [InlineData(0xD8, 0, "StringTagInfo")]
        [InlineData(0xCF, 2, "StringDDETagInfo")]
        [InlineData(0xD9, 0, null)]
        public void TagFactoryMakesTheTagOfTheRecord(int code, int ioType, string expected)
        {
            // AllTags is set since every record here is written as not logged.
            var options = new ImportProcessOptions { InTouchVersion = 9, Filters = new TagFilters { AllTags = true } };
            // Runs first so options.InTouchFieldMap is filled before any tag reads its fields by
            // offset.
            VersionMapper.InitializeFieldMappings(options);

            // Names come out as "T" plus the decimal code, so 0xD1 gives "T209".
            var tag = TagFactory.CreateTag(Record("T" + code, code, ioType, 0, null), options);

            // The null-conditional lets the null case compare against the expected null.
            Assert.Equal(expected, tag?.GetType().Name);
        }

        [Fact]
        public void TagFieldsAreReadFromTheirOwnBytes()
        {
            // Version 9: a discrete I/O tag's item name is text; a real tag's alarm deadband is not
            // the minor deviation at 730.
            var discrete9 = (DiscreteDDETagInfo)ReadTag(9, (r, m) => new DiscreteDDETagInfo(r, m), (356, Encoding.ASCII.GetBytes("B3:1")));
            // At 730 sits 2.5 and at 738 the integer 3; the alarm deadband has to read 3 from 738.
            var real9 = (RealTagInfo)ReadTag(9, (r, m) => new RealTagInfo(r, m), (730, BitConverter.GetBytes(2.5f)), (738, BitConverter.GetBytes(3)));

            // Below version 9: a discrete I/O tag's input conversion follows its item name, not inside
            // its off message; a real tag's deadbands are floats.
            var discrete8 = (DiscreteDDETagInfo)ReadTag(8, (r, m) => new DiscreteDDETagInfo(r, m), (122, Encoding.ASCII.GetBytes("Closed valve")), (228, BitConverter.GetBytes(201)));
            // Floats at 332 and 344 become the log and alarm deadbands.
            var real8 = (RealTagInfo)ReadTag(8, (r, m) => new RealTagInfo(r, m), (332, BitConverter.GetBytes(1.5f)), (344, BitConverter.GetBytes(0.25f)));

            Assert.Equal("B3:1", discrete9.ItemName);
            Assert.Equal(3f, real9.RealAlmDeadband);
            Assert.Equal(201, discrete8.InputConversion);
            Assert.Equal(1.5f, real8.RealLogDeadband);
            Assert.Equal(0.25f, real8.RealAlmDeadband);
        }

        [Theory]
        [InlineData("1", "1", true)]
        [InlineData("1", "0", false)]
        [InlineData("0", "1", false)]
        public void HistoryIniWritesOrDeletesTheAlarmConfiguration(string storage, string alarms, bool written)
        {
            // The ini and the alarm file share this folder, so the alarm configuration is written
            // beside the ini file.
            var ini = Path.Combine(this.folder, "dhistcfg.ini");
            var alarmFile = Path.Combine(this.folder, "alarmcfg.xml");
            // A stale file is planted so the disabled cases show it being deleted.
            File.WriteAllText(alarmFile, "old");
            // Only the storage and alarm flags vary by row; the other keys fix the historian node,
            // store-forward directory, affix settings, alarm query and threshold that appear in
            // the output.
            File.WriteAllText(ini, $"[History]\nbStorageLoggingEnabled={storage}\nbLogAlarmsEnabled={alarms}\nszHistorianNode=hist\nszHistoryStoreDirectory=C:\\SF\nbAffixEnabled=1\nbPrefixEnabled=0\nszHistUniqueString=_it\nszAlarmQuery=\\InTouch!$System\nStoreForwardThreshhold=100\n");

            // -DHIST alone, with no -P or -O.
            var (code, output) = TestSupport.Run(Exe, $"-DHIST \"{ini}\"", this.Env);

            Assert.True(code == 0, output);
            // The file exists only when both storage logging and alarm logging are 1.
            Assert.Equal(written, File.Exists(alarmFile));
            if (written)
            {
                var xml = XDocument.Load(alarmFile);
                // Traced: the query, node hist, store-forward path C:\SF and threshold 100 come
                // from the ini, affix is enabled with mode 1 while bPrefixEnabled is 0, _it is the
                // unique string, 32568 is the port written, and four Severity elements are listed.
                Assert.Equal(
                    @"\InTouch!$System hist C:\SF 32568 100 true 1 _it 4",
                    xml.XPathEvaluateString("concat(/*/@alarmquery, ' ', //HistorianConnectionInfo/@name, ' ', //storeForwardPath, ' ', //tcpPort, ' ', //storeForwardThreshold, ' ', //TagAffix/Enabled, ' ', //TagAffix/Mode, ' ', //TagAffix/UniqueString, ' ', count(//Severity))"));
            }
        }

        /// <summary>A tag record of version 9 (1024 bytes), laid out as Version9Mapper reads it.</summary>
        private static byte[] Record(string name, int code, int ioType, int logged, Action<byte[]> fill)
        {
            // Fixed layout: name at 0, "about " plus the name at 129, code as a 16-bit value at
            // 290, io type as 16-bit at 292, and the logged flag as a 32-bit integer at 712.
            var record = new byte[1024];
            Put(record, 0, Encoding.ASCII.GetBytes(name));
            Put(record, 129, Encoding.ASCII.GetBytes("about " + name));
            Put(record, 290, BitConverter.GetBytes((short)code));
            Put(record, 292, BitConverter.GetBytes((short)ioType));
            Put(record, 712, BitConverter.GetBytes(logged));
            // fill writes its fields last, so it could overwrite the common ones; null adds
            // nothing.
            fill?.Invoke(record);
            return record;
        }

        /// <summary>A tag read from a record of the version's size (512 bytes below 9) holding the given bytes.</summary>
        private static TagInfo ReadTag(int version, Func<byte[], Dictionary<string, FieldMap>, TagInfo> make, params (int At, byte[] Bytes)[] values)
        {
            var options = new ImportProcessOptions { InTouchVersion = version };
            // Fills options.InTouchFieldMap for this version before any tag is read.
            VersionMapper.InitializeFieldMappings(options);
            var record = new byte[version < 9 ? 512 : 1024];
            foreach (var (at, bytes) in values)
            {
                Put(record, at, bytes);
            }

            // Each tag class reads through the map the version selected, so the same class reads
            // different offsets under 8 and 9.
            return make(record, options.InTouchFieldMap);
        }

        /// <summary>
        /// Writes the parts back to back from at: Put(r, 412, a 4-byte 1, "N7:0.0") puts the
        /// integer at 412 to 415 and the text from 416; a part running past the record's end makes
        /// CopyTo throw.
        /// </summary>
        private static void Put(byte[] record, int at, params byte[][] parts)
        {
            foreach (var part in parts)
            {
                part.CopyTo(record, at);
                at += part.Length;
            }
        }

        /// <summary>
        /// Builds one ns1:Tag element with application DASSIDirect, item name "I" plus the tag
        /// name, and topic Fast unless given; more is inserted as raw markup, so callers write its
        /// fields with the ns1 prefix.
        /// </summary>
        private static string Tag(string name, string type, string more, string topic = "Fast") =>
            $"<ns1:Tag><ns1:tagName>{name}</ns1:tagName><ns1:tagType>{type}</ns1:tagType><ns1:applicationName>DASSIDirect</ns1:applicationName><ns1:topicName>{topic}</ns1:topicName><ns1:itemName>I{name}</ns1:itemName>{more}</ns1:Tag>";

        /// <summary>
        /// Wraps the Tag strings in a root binding ns1 to Ns, writes it into the test folder and
        /// gives its path.
        /// </summary>
        private string WriteXml(string name, params string[] tags)
        {
            var file = Path.Combine(this.folder, name);
            File.WriteAllText(file, $"<ns1:idasConfiguration xmlns:ns1=\"{Ns}\">{string.Concat(tags)}</ns1:idasConfiguration>");
            return file;
        }

        /// <summary>A workbook of one sheet; a cell written "#n" is the number n.</summary>
        private string WriteBook(string name, params string[][] rows)
        {
            // .xlsx gets an XSSF workbook and any other name the older HSSF format, as for
            // book.xls.
            var workbook = name.EndsWith(".xlsx") ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            var sheet = workbook.CreateSheet("Tags");
            for (var i = 0; i < rows.Length; i++)
            {
                var row = sheet.CreateRow(i);
                for (var j = 0; j < rows[i].Length; j++)
                {
                    // The text after "#" is parsed into a numeric cell, so "#50" gives 50.
                    if (rows[i][j].StartsWith("#"))
                    {
                        row.CreateCell(j).SetCellValue(double.Parse(rows[i][j].Substring(1)));
                    }
                    else if (rows[i][j].Length > 0)
                    {
                        row.CreateCell(j).SetCellValue(rows[i][j]);
                    }
                }
            }

            var file = Path.Combine(this.folder, name);
            // Disposing the stream completes the file before the program reads it.
            using (var stream = File.Create(file))
            {
                workbook.Write(stream);
            }

            return file;
        }

        /// <summary>
        /// An application folder: tagname.x (version byte at offset 4) with a logged discrete memory
        /// tag, integer I/O (access name 1), real memory, string I/O (access name 2) and an unlogged
        /// real memory tag; tag_ext.x with alarm comments; dde.cfg; vers_res.inf.
        /// </summary>
        private string MakeApplication(string name, int version = 9)
        {
            var app = Path.Combine(this.folder, name);
            Directory.CreateDirectory(app);
            var header = new byte[1024];
            // The version byte sits at offset 4 of the 1024-byte header.
            header[4] = (byte)version;
            var records = new[]
            {
                Record("Valve1", 0xD1, 1, 1, r => Put(r, 316, new byte[] { 1, 120 }, Encoding.ASCII.GetBytes("Open"))),
                Record("Speed", 0xCB, 2, 1, r =>
                {
                    Put(r, 342, Encoding.ASCII.GetBytes("rpm"));
                    Put(r, 376, BitConverter.GetBytes(5), BitConverter.GetBytes(0), BitConverter.GetBytes(100));
                    Put(r, 412, BitConverter.GetBytes(1), Encoding.ASCII.GetBytes("N7:0.0"));
                    Put(r, 692, BitConverter.GetBytes(0), BitConverter.GetBytes(4095), BitConverter.GetBytes(201));
                }),
                Record("Temp", 0xD5, 1, 1, r => Put(r, 376, BitConverter.GetBytes(1.5f), BitConverter.GetBytes(-10f), BitConverter.GetBytes(10f))),
                Record("Batch", 0xCF, 2, 1, r => Put(r, 452, BitConverter.GetBytes(2), Encoding.ASCII.GetBytes("S:100"))),
                Record("NotLogged", 0xD5, 1, 0, r => Put(r, 376, BitConverter.GetBytes(1f), BitConverter.GetBytes(0f), BitConverter.GetBytes(9f))),
            };
            // Aggregate joins header and records into one buffer, so record n begins at 1024 * (n
            // + 1).
            File.WriteAllBytes(Path.Combine(app, "tagname.x"), records.Aggregate(header, (all, r) => all.Concat(r).ToArray()));
            // tag_ext.x uses 512-byte blocks with block 0 left empty; record i's comment sits 46
            // bytes into block i + 1, so Speed (i = 1) has it at 1070.
            var extensions = new byte[512 * (records.Length + 1)];
            for (var i = 0; i < records.Length; i++)
            {
                Put(extensions, (512 * (i + 1)) + 46, Encoding.ASCII.GetBytes("comment " + i));
            }

            File.WriteAllBytes(Path.Combine(app, "tag_ext.x"), extensions);
            // Access name 1 maps to topic Fast and 2 to Slow, both under server DASSIDirect.
            File.WriteAllText(Path.Combine(app, "dde.cfg"), "1,PLC1,,DASSIDirect,Fast,2\n2,PLC2,,DASSIDirect,Slow,2\n");
            // vers_res.inf is present but empty.
            File.WriteAllText(Path.Combine(app, "vers_res.inf"), string.Empty);
            return app;
        }
    }

    internal static class XPathText
    {
        /// <summary>
        /// XPathEvaluate returns a double for numeric expressions such as count() and a string for
        /// string() and concat(); doubles are formatted with the invariant culture, so a count of 5
        /// reads "5" whatever the machine's culture.
        /// </summary>
        public static string XPathEvaluateString(this XDocument xml, string xpath)
        {
            var value = xml.XPathEvaluate(xpath);
            return value is double number ? number.ToString(System.Globalization.CultureInfo.InvariantCulture) : (string)value;
        }
    }
}
