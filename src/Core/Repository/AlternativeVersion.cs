/*
 * XML-serialized alternative version number that belongs to a component version.
 */
using System;
using System.Xml.Serialization;

namespace Refix.Core.Repository
{
	[Serializable]
	public class AlternativeVersion
	{
		[XmlAttribute("number")]
		public string Number { get; set; }
	}
}
