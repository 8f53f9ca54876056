/*
 * XML record for one version of a component: number, public key and culture attributes, plus
 * repeated alternativeversion and dependency elements. The constructor creates both lists empty,
 * so code reading them or adding to them never sees null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Refix.Core.Repository
{
	[Serializable]
	public class ComponentVersion
	{
		public ComponentVersion()
		{
			AlternativeVersions = new List<AlternativeVersion>();
			Dependencies = new List<Dependency>();
		}
		[XmlAttribute("number")]
		public string Number { get; set; }
		[XmlAttribute("publickey")]
		public string PublicKey { get; set; }
		[XmlAttribute("culture")]
		public string Culture { get; set; }
		[XmlElement("alternativeversion")]
		public List<AlternativeVersion> AlternativeVersions { get; set; }
		[XmlElement("dependency")]
		public List<Dependency> Dependencies { get; set; }
	}
}
