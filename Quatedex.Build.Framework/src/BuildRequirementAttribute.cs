using System;

namespace Quatedex.Build.Framework
{

	/// <summary>Attribute specifying build requirement properties of a goal target.</summary>
	/// <attribute target="method" />
	/// <qualifier />
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited = false)]
	[Serializable]
	public sealed class BuildRequirementAttribute : System.Attribute
	{
		/// <summary>
		/// A null or empty language makes LanguageBuildRequirementMatchPolicy reject, so the marked
		/// Execute never matches any project.
		/// </summary>
		private string language;
		
		///<summary>Gets or sets the language of the goal target.</summary>
		public string Language
		{
		    
			get
			{
				return language;
			}

			set
			{
				language = value;
			}
		}

	}
}
