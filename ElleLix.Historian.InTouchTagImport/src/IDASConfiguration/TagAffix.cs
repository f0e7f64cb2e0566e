/*
 * Holds XML settings written as the elements Enabled, Mode and UniqueString, in that order. The
 * constructor sets disabled, mode 0 and an empty string, so UniqueString starts non-null.
 */
using System;
using System.Xml.Serialization;

namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
	[Serializable]
	[XmlType]
	public class TagAffix
	{
		public TagAffix()
		{
			this.Enabled = false;
			this.Mode = 0;
			this.UniqueString = "";
		}

		[XmlElement("Enabled", Order = 1)]
		public bool Enabled { get; set; }

		[XmlElement("Mode", Order = 2)]
		public int Mode { get; set; }

		[XmlElement("UniqueString", Order = 3)]
		public string UniqueString { get; set; }
	}
}
