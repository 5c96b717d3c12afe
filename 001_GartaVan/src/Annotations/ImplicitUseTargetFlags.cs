using System;

namespace GartaVan.Annotations {
	/// <summary>
	/// Specify what is considered to be used implicitly when marked with <c>ImplicitUseAnnotation</c> or <c>UsedImplicitlyAttribute</c>
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default equals Itself, which is 1.
		/// </summary>
		Default = Itself,
		/// <summary>
		/// Marks only the entity itself as used. WithMembers is 1 | 2 = 3.
		/// </summary>
		Itself = 1,
		/// <summary>Members of entity marked with attribute are considered used</summary>
		Members = 2,
		/// <summary>Entity marked with attribute and all its members considered used</summary>
		WithMembers = Itself | Members,
		/// <summary>Entity marked with attribute and all its inheritors considered used</summary>
		WithInheritors = 4
	}
}
