/*
 * XML record naming another component and the exact version this version depends on.
 */
using System;
using System.Xml.Serialization;

namespace Refix.Core.Repository
{
	[Serializable]
	public class Dependency
	{
		[XmlAttribute("name")]
		public string Name { get; set; }
		[XmlAttribute("version")]
		public string Version { get; set; }
	}
}
