using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Quatedex.Build.Framework;
using Quatedex.Build.Model;

namespace Quatedex.Build.BuildTask.NUnit
{
	/// <summary>
	/// Runs for the "test" goal on C# projects: NUnit's console runner runs the tests that the
	/// testCompile goal built into target\ArtifactId-Test.dll.
	/// </summary>
	public class NUnitTestBuildTask : IBuildTask
	{
		public void Init(List<ProjectBuildTaskParameter> parameters)
		{
		}

		[BuildRequirement(Language = "csharp")]
		[Goal(Name = "test")]
		public void Execute(Project project, ProjectInfo projectInfo)
		{
			DirectoryInfo targetDirectory = projectInfo.TargetDirectory;
			CompilerContext compilerContext = new CompilerContext();
			compilerContext.Init(project, projectInfo);

			// The runner loads the test assembly's references from beside it: the build result,
			// nunit.framework.dll and the dependencies.
			foreach (FileInfo fileInfo in compilerContext.TestDependencyFiles) {
				string copy = targetDirectory.FullName + fileInfo.Name;
				if (!fileInfo.FullName.Equals(copy)) {
					fileInfo.CopyTo(copy, true);
				}
			}

			string arguments = "\"" + targetDirectory.FullName + project.ArtifactId + "-Test.dll\" \"--work=" + targetDirectory.FullName + "\"";
			Console.WriteLine("Command Line = nunit3-console " + arguments + Environment.NewLine);

			ProcessStartInfo processStartInfo = new ProcessStartInfo("nunit3-console", arguments);
			processStartInfo.UseShellExecute = false;

			Process process = Process.Start(processStartInfo);

			process.WaitForExit();

			// The runner's exit code is the number of failed tests, or negative for an error.
			if (process.ExitCode != 0) {
				throw new BuildTaskException("Tests failed.");
			}
		}
	}
}
