/*
 * Holds one tag's settings for XML: name and tagType become attributes, the rest become elements,
 * and extended properties nest under an extendedProperties wrapper. XmlSerializer calls each
 * ShouldSerializeX method before writing X, so TagType decides which elements appear. Type 1 gets
 * the range, scaling, deadband and storage-rate fields, type 2 the on and off messages, and type 3
 * the wideString flag. InitializeScaling derives Scaling from the EU and raw bounds, so those four
 * values must be set before it is called.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
	[Serializable]
	[XmlType]
	public class TagConfigurationInfo
	{
		public TagConfigurationInfo()
		{
			this.TagExtendedProperties = new Collection<TagExtendedPropertyInfo>();
		}

		[XmlElement("acquisitionRate")]
		public short AcquisitionRate { get; set; }

		[XmlElement("acquisitionType")]
		public short AcquisitionType { get; set; }

		[XmlElement("description")]
		public string Description { get; set; }

		[XmlElement("applyScaling")]
		public bool ApplyScaling { get; set; }

		[XmlElement("deadband")]
		public short Deadband { get; set; }

		[XmlElement("engineeringUnit")]
		public string EngineeringUnit { get; set; }

		[XmlElement("integerSize")]
		public short IntegerSize { get; set; }

		[XmlElement("interpolation")]
		public short Interpolation { get; set; }

		[XmlElement("itemName")]
		public string ItemName { get; set; }

		[XmlElement("minEU")]
		public double MinEU { get; set; }

		[XmlElement("maxEU")]
		public double MaxEU { get; set; }

		[XmlElement("minRaw")]
		public double MinRaw { get; set; }

		[XmlElement("maxRaw")]
		public double MaxRaw { get; set; }

		[XmlElement("messageOff")]
		public string MessageOff { get; set; }

		[XmlElement("messageOn")]
		public string MessageOn { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlElement("rateDeadband")]
		public float RateDeadband { get; set; }

		[XmlElement("rawType")]
		public short RawType { get; set; }

		[XmlElement("rolloverValue")]
		public int RolloverValue { get; set; }

		[XmlElement("scaling")]
		public int Scaling { get; set; }

		[XmlElement("serverTimeStamp")]
		public int ServerTimestamp { get; set; }

		[XmlElement("signedInteger")]
		public int SignedInteger { get; set; }

		[XmlElement("storageRate")]
		public long StorageRate { get; set; }

		[XmlElement("storageSize")]
		public short StorageSize { get; set; }

		[XmlElement("storageType")]
		public short StorageType { get; set; }

		/// <summary>
		/// TagType drives the ShouldSerialize methods below. With a value other than 1, 2 or 3,
		/// every element gated on TagType is omitted. Description, itemName, storageType and the
		/// other elements that have no ShouldSerialize method are written whatever the type.
		/// </summary>
		[XmlAttribute("tagType")]
		public short TagType { get; set; }

		[XmlElement("timeDeadband")]
		public float TimeDeadband { get; set; }

		[XmlElement("valueDeadband")]
		public float ValueDeadband { get; set; }

		[XmlElement("wideString")]
		public bool WideString { get; set; }

		/// <summary>
		/// Rate and value deadbands need both a nonzero value and TagType 1. For example,
		/// ValueDeadband 0.5 with TagType 2 is left out, and so is 0 with TagType 1.
		/// </summary>
		public bool ShouldSerializeRateDeadband()
		{
			return this.RateDeadband != 0f && this.TagType == 1;
		}

		public bool ShouldSerializeValueDeadband()
		{
			return this.ValueDeadband != 0f && this.TagType == 1;
		}

		/// <summary>
		/// TimeDeadband is gated only on being nonzero, so unlike the other deadbands it is written
		/// for any TagType.
		/// </summary>
		public bool ShouldSerializeTimeDeadband()
		{
			return this.TimeDeadband != 0f;
		}

		/// <summary>
		/// wideString is written only for TagType 3, even when it is true on a tag of another type.
		/// </summary>
		public bool ShouldSerializeWideString()
		{
			return this.TagType == 3;
		}

		public bool ShouldSerializeMinEU()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeMaxEU()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeMinRaw()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeMaxRaw()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeInterpolation()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeScaling()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeAcquisitionRate()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeApplyScaling()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeDeadband()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeEngineeringUnit()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeIntegerSize()
		{
			return this.TagType == 1;
		}

		/// <summary>
		/// The on and off messages are written only for TagType 2, the one case where the type-1
		/// fields are all omitted.
		/// </summary>
		public bool ShouldSerializeMessageOff()
		{
			return this.TagType == 2;
		}

		public bool ShouldSerializeMessageOn()
		{
			return this.TagType == 2;
		}

		public bool ShouldSerializeRolloverValue()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeSignedInteger()
		{
			return this.TagType == 1;
		}

		public bool ShouldSerializeStorageRate()
		{
			return this.TagType == 1;
		}

		/// <summary>
		/// Scaling is 0 when MinEU matches MinRaw and MaxEU matches MaxRaw under Util.DoubleEq, and
		/// 1 otherwise. For example, EU 0 to 100 over raw 0 to 4095 gives 1, while EU 0 to 100 over
		/// raw 0 to 100 gives 0. The result is serialized only for TagType 1.
		/// </summary>
		internal void InitializeScaling()
		{
			this.Scaling = (Util.DoubleEq(this.MinEU, this.MinRaw) && Util.DoubleEq(this.MaxEU, this.MaxRaw)) ? 0 : 1;
		}

		/// <summary>
		/// Extended properties go inside one extendedProperties element, with an extendedProperty
		/// element for each item. The list is created in the constructor and never replaced.
		/// </summary>
		[XmlArray("extendedProperties")]
		[XmlArrayItem("extendedProperty")]
		public Collection<TagExtendedPropertyInfo> TagExtendedProperties { get; private set; }
	}
}
