/*
 * Holds one extended property. Name and type are written as XML attributes and the value as the
 * element's text. The type is kept as a plain string.
 */
using System;
using System.Xml.Serialization;

namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
	[Serializable]
	[XmlType]
	public class TagExtendedPropertyInfo
	{
		public TagExtendedPropertyInfo()
		{
		}

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("extendedPropertyType")]
		public string ExtendedPropertyType { get; set; }

		[XmlText]
		public string Value { get; set; }
	}
}
