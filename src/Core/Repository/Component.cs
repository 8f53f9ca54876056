/*
 * XML shape of a component's versions.xml: a name attribute plus repeated version elements. The
 * constructor makes sure the version list is never null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Refix.Core.Repository
{
	[Serializable, XmlRoot("component")]
	public class Component
	{
		public Component()
		{
			Versions = new List<ComponentVersion>();
		}
		[XmlAttribute("name")]
		public string Name { get; set; }
		[XmlElement("version")]
		public List<ComponentVersion> Versions { get; set; }
	}
}
