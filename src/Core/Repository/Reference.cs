namespace Refix.Core.Repository
{
	/// <summary>
	/// A reference to an assembly: from a project file, from a dependency file (with the version
	/// chosen for it), or a binding redirect from SpecifiedVersion to ResolvedVersion.
	/// </summary>
	public class Reference
	{
		public string AssemblyName { get; set; }
		public string SpecifiedVersion { get; set; }
		public string ResolvedVersion { get; set; }
		public string Culture { get; set; }
		public string PublicKeyToken { get; set; }
	}
}
