using System;

namespace Quatedex.Build.Framework
{
	/// <summary>Attribute specifying the pre build goal of a build target for an assembly.</summary>
	/// <attribute target="method" />
	/// <qualifier />
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited = false)]
	[Serializable]
	public sealed class PreBuildAttribute : System.Attribute
	{
		/// <summary>
		/// Stays false unless set in the attribute usage, since bool fields start as false.
		/// </summary>
		private bool standAlone;

		///<summary>Gets or sets whether this goal stands alone.</summary>
		public bool StandAlone
		{

			get
			{
				return standAlone;
			}

			set
			{
				standAlone = value;
			}
		}
	}
}
