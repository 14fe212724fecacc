using System.IO;
using Quatedex.Build.Model;
using System.Collections;

namespace Quatedex.Build.Framework
{
	/// <summary> 
	/// Handles the test concefns of the build.
	/// </summary>
	class TestBuildTask
	{


		/// <summary>
		/// Does nothing; running it has no effect on the build.
		/// </summary>
		public void Execute(Project project, Hashtable properties, DirectoryInfo basedir)
		{
		}
	}
}
