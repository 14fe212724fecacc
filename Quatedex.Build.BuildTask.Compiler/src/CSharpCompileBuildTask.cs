using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Quatedex.Build.Framework;
using Quatedex.Build.Model;

namespace Quatedex.Build.BuildTask.Compiler
{
	/// <summary>
	/// Runs for the "compile" goal on C# projects; the project type chooses both the csc target and
	/// the output extension.
	/// </summary>
	public class CSharpCompileBuildTask : IBuildTask
	{
		public void Init(List<ProjectBuildTaskParameter> parameters)
		{
		}

		[BuildRequirement(Language = "csharp")]
		[Goal(Name = "compile")]
		public void Execute(Project project, ProjectInfo projectInfo)
		{
			// Create target directory if it does not already exists.
			DirectoryInfo targetDirectory = projectInfo.TargetDirectory;
			if (!targetDirectory.Exists) {
				targetDirectory.Create();
			}
			
			// Get main source file
			string[] sourceFile = Directory.GetFiles(projectInfo.SourceDirectory.FullName, "*.cs");
			// With no top-level .cs files the goal does nothing, and no reference or key lookup
			// takes place.
			if (sourceFile.Length > 0) {
				
				CompilerContext compilerContext = new CompilerContext();
				compilerContext.Init(project, projectInfo);
				
				// Copy all source file to target director - csc doesn't allow spaces in pathnames.
				DirectoryInfo targetSourceDirectory = projectInfo.TargetSourceDirectory;
				if (!targetSourceDirectory.Exists) {
					targetSourceDirectory.Create();
				}
				
				foreach (string sourceFileName in sourceFile) {
					FileInfo fileInfo = new FileInfo(sourceFileName);
					File.Copy(sourceFileName, targetSourceDirectory + fileInfo.Name, true);
				}
				
				StringBuilder argumentsSb = new StringBuilder();
				// Look for a snk-file in artifact repository dir.
				FileInfo[] artifactFiles = projectInfo.ArtifactRepositoryDirectory.GetFiles();
				// The first .snk file found in the artifact repository folder signs the assembly;
				// any other .snk files are ignored, and the order depends on the file listing.
				foreach (FileInfo artifactFile in artifactFiles) {
					if (artifactFile.Extension.Equals(".snk")) {
						argumentsSb.Append("/keyfile:\"" + artifactFile.FullName + "\" ");
						break;
					}
				}
				
				argumentsSb.Append("/nologo ");
				// The project type without its "dotnet:" prefix is the target kind that csc takes,
				// for example library for dotnet:library.
				argumentsSb.Append("/target:" + project.Type.Replace("dotnet:", ""));
				argumentsSb.Append(" \"/out:" + targetDirectory.FullName + "\\" + project.ArtifactId + "." + ArtifactRepository.GetExtensionFromType(project.Type) + "\"");
				argumentsSb.Append(" \"/recurse:" + targetSourceDirectory.FullName + "\\" + "**.cs\"");
				
				String referencePaths = compilerContext.ReferencePaths;
				
				// Null means there are no references, so the option is left out rather than sent
				// as an empty quoted argument.
				if (referencePaths != null) {
					argumentsSb.Append(" \"" + referencePaths + "\"");
				}
				
				Console.WriteLine("Command Line = csc " + argumentsSb.ToString() + Environment.NewLine);
				
				ProcessStartInfo processStartInfo = new ProcessStartInfo("csc", argumentsSb.ToString());
				processStartInfo.UseShellExecute = false;
				
				using (Process process = Process.Start(processStartInfo)) {
					process.WaitForExit();
					
					if (process.ExitCode != 0) {
						throw new BuildTaskException("Compile failed.");
					}
				}
			}
		}
	}
}
