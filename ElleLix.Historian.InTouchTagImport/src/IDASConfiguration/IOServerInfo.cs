/*
 * Describes one I/O server and its topics for XML serialization. The computer and application
 * names and the protocol type are written as ordered elements, followed by one topic element per
 * entry. XmlSerializer calls the ShouldSerialize methods, so an empty alternate computer name and
 * a protocol type of zero or less are left out.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
	[Serializable]
	[XmlType]
	public class IOServerInfo
	{
		public IOServerInfo()
		{
			// Topics is created here and has a private setter, so callers and the deserializer add
			// to this one list and never find it null.
			this.Topics = new Collection<IOTopicInfo>();
		}

		[XmlElement("altComputerName", Order = 1)]
		public string AltComputerName { get; set; }

		[XmlElement("applicationName", Order = 2)]
		public string ApplicationName { get; set; }

		[XmlElement("computerName", Order = 3)]
		public string ComputerName { get; set; }

		[XmlElement("protocolType", Order = 4)]
		public short ProtocolType { get; set; }

		public bool ShouldSerializeAltComputerName()
		{
			return !string.IsNullOrEmpty(this.AltComputerName);
		}

		public bool ShouldSerializeProtocolType()
		{
			return this.ProtocolType > 0;
		}

		[XmlElement("topic", Order = 99)]
		public Collection<IOTopicInfo> Topics { get; private set; }
	}
}
