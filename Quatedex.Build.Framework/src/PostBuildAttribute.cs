using System;

namespace Quatedex.Build.Framework
{
	/// <summary>Attribute specifying the post build goal of a build target for an assembly.</summary>
	/// <attribute target="method" />
	/// <qualifier />
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited = false)]
	[Serializable]
	public sealed class PostBuildAttribute : System.Attribute
	{
        
    }
}
