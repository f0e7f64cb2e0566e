/*
 * Holds a severity value and a priority range. All three are written as XML attributes named after
 * their properties, and the empty constructor lets XmlSerializer create instances.
 */
using System;
using System.Xml.Serialization;

namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
	[Serializable]
	[XmlType]
	public class Severity
	{
		public Severity()
		{
		}

		[XmlAttribute("Value")]
		public int Value { get; set; }

		[XmlAttribute("FromPriority")]
		public int FromPriority { get; set; }

		[XmlAttribute("ToPriority")]
		public int ToPriority { get; set; }
	}
}
