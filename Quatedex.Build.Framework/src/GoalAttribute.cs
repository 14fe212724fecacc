using System;

namespace Quatedex.Build.Framework
{

	/// <summary>Attribute signifying the goal of a build target for an assembly.</summary>
	/// <attribute target="method" />
	/// <qualifier />
	[AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited = false)]
	[Serializable]
	public sealed class GoalAttribute : System.Attribute
	{
		/// <summary>
		/// Matched against the requested goal by exact, case-sensitive comparison. Several goals
		/// may mark one Execute.
		/// </summary>
		private string name;

		///<summary>Gets or sets the name of the goal.</summary>
		public string Name
		{

			get
			{
				return name;
			}

			set
			{
				name = value;
			}
		}
	}
}
