/*
 * Wraps a list of Severity entries that serialize as repeated Severity elements with no enclosing
 * array element. The constructor creates the list empty.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
	[Serializable]
	[XmlType]
	public class SeverityMapping
	{
		public SeverityMapping()
		{
			 this.Severity = new Collection<Severity>();
		}

		[XmlElement("Severity", Order = 99)]
		public Collection<Severity> Severity { get; set; }
	}
}
