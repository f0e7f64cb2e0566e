// Stand-in for WMI (System.Management): Mono's own throws NotImplementedException. It holds only the
// members parts 008 and 010 call and answers from this Linux machine (/sys/class/dmi/id,
// /proc/cpuinfo, /sys/block, the host name); a value the machine does not give is null.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;

    public class ManagementObject : IDisposable
    {
        private IDictionary<string, object> properties;

        private readonly string path;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        internal ManagementObject(IDictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>Reads the object named by the path, "Class.Key='value'" or "Class".</summary>
        public void Get()
        {
            var parts = this.path.Split(new[] { '.' }, 2);
            var key = parts.Length > 1 ? parts[1].Split(new[] { '=' }, 2) : null;
            // A path that matches no instance throws InvalidOperationException in this stub, where
            // System.Management throws a ManagementException.
            this.properties = ManagementClass.Instances(parts[0])
                .FirstOrDefault(p => key == null || string.Equals(p[key[0]]?.ToString(), key[1].Trim('\'', '"'), StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("Not found: " + this.path);
        }

        public object this[string propertyName]
        {
            // A property name the object does not have gives null in this stub; System.Management
            // throws a ManagementException.
            get { return this.properties.TryGetValue(propertyName, out var value) ? value : null; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public int Count => this.objects.Count;

        public IEnumerator GetEnumerator() => this.objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Instances(this.className).Select(p => new ManagementObject(p)));
        }

        public void Dispose()
        {
        }

        internal static IEnumerable<IDictionary<string, object>> Instances(string className)
        {
            // A class name that is not listed here gives no instances, where WMI rejects an
            // unknown class with a ManagementException.
            switch (className)
            {
                case "Win32_ComputerSystem":
                    // Linux names an unset (NIS) domain "(none)".
                    var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                    domain = domain == "(none)" ? null : domain;
                    yield return new Dictionary<string, object>
                    {
                        ["Name"] = Environment.MachineName,
                        ["Domain"] = string.IsNullOrEmpty(domain) ? "WORKGROUP" : domain,
                        ["PartOfDomain"] = !string.IsNullOrEmpty(domain),
                    };
                    break;
                case "Win32_BIOS":
                    yield return new Dictionary<string, object>
                    {
                        ["Manufacturer"] = Dmi("bios_vendor"),
                        ["IdentificationCode"] = Dmi("bios_version"),
                    };
                    break;
                case "Win32_BaseBoard":
                    yield return new Dictionary<string, object>
                    {
                        ["Manufacturer"] = Dmi("board_vendor"),
                        ["Model"] = Dmi("board_version"),
                        ["Name"] = Dmi("board_name"),
                        ["SerialNumber"] = Dmi("board_serial"),
                    };
                    break;
                case "Win32_Processor":
                    foreach (var cpu in CpuInfo())
                    {
                        yield return new Dictionary<string, object>
                        {
                            ["Manufacturer"] = Field(cpu, "vendor_id"),
                            ["Name"] = Field(cpu, "model name"),
                            ["ProcessorId"] = string.Join("-", Field(cpu, "cpu family"), Field(cpu, "model"), Field(cpu, "stepping")),
                            ["UniqueId"] = Field(cpu, "physical id"),
                            ["MaxClockSpeed"] = MaxClockSpeed(Field(cpu, "processor")),
                        };
                    }

                    break;
                case "Win32_DiskDrive":
                    var blocks = Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block") : new string[0];
                    foreach (var disk in blocks.Where(d => Directory.Exists(Path.Combine(d, "device"))).OrderBy(d => d, StringComparer.Ordinal))
                    {
                        yield return new Dictionary<string, object>
                        {
                            ["Model"] = Read(Path.Combine(disk, "device", "model")),
                            ["Manufacturer"] = Read(Path.Combine(disk, "device", "vendor")),
                            ["Signature"] = Read(Path.Combine(disk, "device", "wwid")),
                            ["TotalHeads"] = null,
                        };
                    }

                    break;
            }
        }

        /// <summary>The processor's highest clock in MHz from cpufreq (kHz there); the current "cpu MHz"
        /// of /proc/cpuinfo changes from one reading to the next.</summary>
        private static object MaxClockSpeed(string processor)
        {
            var khz = Read($"/sys/devices/system/cpu/cpu{processor}/cpufreq/cpuinfo_max_freq");
            return khz == null ? null : (object)(uint)(long.Parse(khz) / 1000);
        }

        private static string Dmi(string name) => Read(Path.Combine("/sys/class/dmi/id", name));

        private static string Read(string file)
        {
            try
            {
                return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>One dictionary per processor block of /proc/cpuinfo.</summary>
        private static IEnumerable<Dictionary<string, string>> CpuInfo()
        {
            var text = Read("/proc/cpuinfo") ?? string.Empty;
            return text.Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(block => block.Split('\n')
                    .Where(line => line.Contains(':'))
                    .Select(line => line.Split(new[] { ':' }, 2))
                    .GroupBy(kv => kv[0].Trim())
                    .ToDictionary(g => g.Key, g => g.First()[1].Trim()));
        }

        private static string Field(Dictionary<string, string> cpu, string name) => cpu.TryGetValue(name, out var value) ? value : null;
    }
}
