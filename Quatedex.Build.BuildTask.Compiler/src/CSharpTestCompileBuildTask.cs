/*
 * Compiles a project's C# test sources into a library in the target folder, named from the
 * artifact id with a -Test.dll suffix. Every .cs file under the test source folder, including its
 * subfolders, is copied into the target test source folder, and csc runs on that copy with the
 * test reference paths from CompilerContext. A non-zero csc exit raises BuildTaskException, and a
 * missing test folder only logs a skip message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Quatedex.Build.Framework;
using Quatedex.Build.Model;

namespace Quatedex.Build.BuildTask.Compiler
{
	public class CSharpTestCompileBuildTask : IBuildTask
	{
		public void Init(List<ProjectBuildTaskParameter> parameters)
		{
		}

		[Goal(Name = "testCompile")]
		[BuildRequirement(Language = "csharp")]
		public void Execute(Project project, ProjectInfo projectInfo)
		{
			// Create target directory if it does not already exists.
			DirectoryInfo targetDirectory = projectInfo.TargetDirectory;
			if (!targetDirectory.Exists) {
				targetDirectory.Create();
			}
			
			// Get main source file
			DirectoryInfo sourceDirectory = projectInfo.TestSourceDirectory;
			if (sourceDirectory.Exists) {
				CompilerContext compilerContext = new CompilerContext();
				compilerContext.Init(project, projectInfo);
				
				string[] sourceFile = Directory.GetFiles(sourceDirectory.FullName, "*.cs", SearchOption.AllDirectories);
				
				// Copy all source file to target director - csc doesn't allow spaces in pathnames.
				DirectoryInfo targetSourceDirectory = projectInfo.TargetTestSourceDirectory;
				if (!targetSourceDirectory.Exists) {
					targetSourceDirectory.Create();
				}
				
				// Each file keeps its path below the test folder, so same-named files in different
				// subfolders are all compiled.
				foreach (string sourceFileName in sourceFile) {
					// For a test folder C:\p\test and a file C:\p\test\a\X.cs, the remainder
					// \a\X.cs is appended to the target test folder path.
					FileInfo fileInfo = new FileInfo(targetSourceDirectory.FullName + sourceFileName.Substring(sourceDirectory.FullName.Length));
					// File.Copy fails when the destination folder is missing, so the subfolder is
					// created first.
					fileInfo.Directory.Create();
					File.Copy(sourceFileName, fileInfo.FullName, true);
				}
				
				StringBuilder argumentsSb = new StringBuilder();
				argumentsSb.Append("/nologo ");
				argumentsSb.Append("/target:library");
				argumentsSb.Append(" \"/out:" + targetDirectory.FullName + "\\" + project.ArtifactId + "-Test.dll" + "\"");
				// /recurse picks up the copied files in every subfolder.
				argumentsSb.Append(" \"/recurse:" + targetSourceDirectory.FullName + "\\" + "**.cs\"");
				
				String referencePaths = compilerContext.TestReferencePaths;
				
				argumentsSb.Append(" \"" + referencePaths + "\"");
				
				Console.WriteLine("Command Line = csc " + argumentsSb.ToString() + Environment.NewLine);
				
				ProcessStartInfo processStartInfo = new ProcessStartInfo("csc", argumentsSb.ToString());
				processStartInfo.UseShellExecute = false;
				
				using (Process process = Process.Start(processStartInfo)) {
					// The build waits for csc to finish so that its exit code can be read.
					process.WaitForExit();
					
					if (process.ExitCode != 0) {
						throw new BuildTaskException("Test compile failed.");
					}
				}
			} else {
				Console.WriteLine("No test classes found - skipping test compile.");
			}
			
		}
	}
}
