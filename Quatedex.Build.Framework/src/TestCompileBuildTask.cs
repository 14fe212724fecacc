/*
 * Compiles every .cs file under the base directory's Test folder into
 * target\<ArtifactId>-Test.dll. It references the project's dependencies plus
 * target\<ArtifactId>.dll, so that main artifact must already exist for csc to succeed.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Diagnostics;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
	/// <summary> 
	/// Reponsible for compiling the projects tests.
	/// </summary>
	class TestCompileBuildTask
	{
		public void Execute(Project project, Hashtable properties, System.IO.DirectoryInfo baseDirectory)
		{
			DirectoryInfo targetDir = new DirectoryInfo(baseDirectory.FullName + @"\target");

			if (!targetDir.Exists)
				targetDir.Create();

			DirectoryInfo testDir = new DirectoryInfo(baseDirectory.FullName + @"\Test");

			// Without a Test folder the task returns quietly, although the target folder has
			// already been created.
			if (!testDir.Exists)
				return;

			// Find all the Test files and copy them to target/test-classes
			String[] csFiles = Directory.GetFiles(testDir.FullName, "*.cs", SearchOption.AllDirectories);

			// Copy all the tests .cs files
			DirectoryInfo classDirectory = new DirectoryInfo(baseDirectory.FullName + @"\target\test-classes\");
			if (!classDirectory.Exists)
				classDirectory.Create();

			// For a Test folder at C:\p\Test and a file C:\p\Test\Unit\A.cs, the +1 skips the
			// separator, which leaves Unit\A.cs and gives a copy at target\test-classes\Unit\A.cs.
			foreach (String file in csFiles)
			{
				// Each file keeps its path below Test, so same-named files from different
				// subfolders are all compiled.
				FileInfo target = new FileInfo(classDirectory.FullName + file.Substring(testDir.FullName.Length + 1));
				// The subfolder below test-classes may not exist yet, and File.Copy does not
				// create it.
				target.Directory.Create();
				System.IO.File.Copy(file, target.FullName, true);
			}

			StringBuilder args = new StringBuilder();
			args.Append("/nologo ");
			args.Append("/target:library");
			args.Append(" \"/out:").Append(targetDir.FullName).Append(@"\").Append(project.ArtifactId).Append("-Test.dll").Append("\"");
			args.Append(" \"/recurse:").Append(classDirectory.FullName).Append(@"\").Append("**.cs\"");

			string refpaths = CompileBuildTask.GetReferencePaths(project);

			// With no dependencies the switch is started here. Otherwise ";" separates the main
			// artifact from the dependency list, giving for example
			// "/reference:A;B;C:\p\target\core.dll".
			if (refpaths == null)
				refpaths = "/reference:";
			else
				refpaths += ";";
			// The main artifact is always referenced with a .dll extension, whatever the project
			// type.
			refpaths += baseDirectory.FullName + @"\target\" + project.ArtifactId + ".dll";

			args.Append(" \"").Append(refpaths).Append("\"");

			Console.WriteLine("Command Line = csc " + args.ToString() + Environment.NewLine);

			ProcessStartInfo processInfo = new ProcessStartInfo("csc", args.ToString());
			processInfo.UseShellExecute = false;
			using (Process process = Process.Start(processInfo))
			{
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new BuildTaskException("Test compile failed.");
			}
		}
	}
}
