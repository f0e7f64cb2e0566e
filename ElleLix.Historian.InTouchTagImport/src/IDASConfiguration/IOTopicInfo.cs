/*
 * Holds one topic's settings together with the deadband kinds it can use. The topic name and key
 * are written as XML attributes, four settings follow as ordered elements, and then one element
 * per tag. The deadband, storage, rate and source-name properties are marked XmlIgnore, so they
 * are never written and a deserialized topic leaves them at their defaults.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
	public enum DeadbandType
	{
		None = 0,
		TimeValue = 1,
		SwingingDoor = 2,
		InTouchDeadband = 3,
		Auto = 4,
		MinDelta = 5,
	}

	[Serializable]
	[XmlType]
	public class IOTopicInfo
	{
		public IOTopicInfo()
		{
			// The tag list is created up front and its setter is private, so it is never null and
			// the deserializer fills this same instance.
			this.Tag = new Collection<TagConfigurationInfo>();
		}

		[XmlIgnore]
		public DeadbandType Deadband { get; set; }

		[XmlElement("idleDuration", Order = 1)]
		public int IdleDuration { get; set; }

		[XmlElement("lateData", Order = 2)]
		public bool LateData { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlElement("processingInterval", Order = 3)]
		public int ProcessingInterval { get; set; }

		[XmlIgnore]
		public float RateDeadband { get; set; }

		/// <summary>
		/// SourceId is written under the attribute name "key", not its own name.
		/// </summary>
		[XmlAttribute("key")]
		public int SourceId { get; set; }

		[XmlIgnore]
		public string SourceName { get; set; }

		[XmlIgnore]
		public long StorageRate { get; set; }

		[XmlIgnore]
		public StorageType StorageType { get; set; }

		[XmlIgnore]
		public float TimeDeadband { get; set; }

		[XmlElement("timeOut", Order = 4)]
		public int Timeout { get; set; }

		[XmlIgnore]
		public float ValueDeadband { get; set; }

		[XmlElement("tag", Order = 99)]
		public Collection<TagConfigurationInfo> Tag { get; private set; }
	}
}
