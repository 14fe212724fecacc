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
	/// Compiles the top-level .java files, then packs the compiled classes into a jar named after
	/// the artifact id.
	/// </summary>
	public class JavaCompileBuildTask : IBuildTask
	{
		/// <summary>
		/// Evaluated once per process, so the classpath separator follows the host OS for every
		/// build.
		/// </summary>
		private static string SEPARATOR = GetSeparator();
		
		public void Init(List<ProjectBuildTaskParameter> parameters)
		{
		}

		[BuildRequirement(Language = "java")]
		[Goal(Name = "compile")]
		public void Execute(Project project, ProjectInfo projectInfo)
		{
			// Create target directory if it does not already exists.
			DirectoryInfo targetDirectory = projectInfo.TargetDirectory;
			if (!targetDirectory.Exists) {
				targetDirectory.Create();
			}
			
			// Get main source file
			string[] sourceFile = Directory.GetFiles(projectInfo.SourceDirectory.FullName, "*.java");
			if (sourceFile.Length > 0) {				
				// Copy all source file to target director - csc doesn't allow spaces in pathnames.
				DirectoryInfo targetSourceDirectory = projectInfo.TargetSourceDirectory;
				if (!targetSourceDirectory.Exists) {
					targetSourceDirectory.Create();
				}
				
				foreach (string sourceFileName in sourceFile) {
					FileInfo fileInfo = new FileInfo(sourceFileName);
					File.Copy(sourceFileName, targetSourceDirectory + fileInfo.Name, true);
				}
				
				DirectoryInfo classDirectory = new DirectoryInfo(targetDirectory.FullName + "\\classes\\");
				if (!classDirectory.Exists) {
					classDirectory.Create();
				}
				
				StringBuilder argumentsSb = new StringBuilder();
				// javac gets each listed source, as no shell expands a wildcard here. The relative
				// paths resolve against the process working folder, not against the project folders
				// in projectInfo.
				foreach (string sourceFileName in sourceFile) {
					argumentsSb.Append("\"" + sourceFileName + "\" ");
				}
				argumentsSb.Append("-d ./target/classes");
				
				string referencePaths = GetReferencePaths(project, projectInfo);
				if (referencePaths != null) {
					argumentsSb.Append(" " + referencePaths);
				}
				
				Console.WriteLine("Command Line = javac " + argumentsSb.ToString() + Environment.NewLine);
				ProcessStartInfo processStartInfo = new ProcessStartInfo("javac", argumentsSb.ToString());
				processStartInfo.UseShellExecute = false; 
				// A javac failure stops the build before the jar step.
				using (Process javac = Process.Start(processStartInfo)) {
					javac.WaitForExit();
					if (javac.ExitCode != 0) {
						throw new BuildTaskException("Compile failed.");
					}
				}
				
				argumentsSb = new StringBuilder();
				argumentsSb.Append("cvf ./target/" + project.ArtifactId + ".jar -C ./target/classes .");
				processStartInfo = new ProcessStartInfo("jar", argumentsSb.ToString());
				processStartInfo.UseShellExecute = false;
				using (Process process = Process.Start(processStartInfo)) {
					process.WaitForExit();
					
					// The jar tool's exit code decides as well.
					if (process.ExitCode != 0) {
						throw new BuildTaskException("Compile failed.");
					}
				}
			}
		}
		
		/// <summary>
		/// Returns null when there are no dependencies, so the caller adds no classpath option.
		/// </summary>
		private static string GetReferencePaths(Project project, ProjectInfo projectInfo)
	    {
	           // If project don't have dependencies we are gettting out of here ...
	    	   if (project.Dependencies == null || project.Dependencies.Length == 0) {
	    		   return null;
	    	   }
	    	
	    	   DirectoryInfo artifactRepositoryDirectory = projectInfo.ArtifactRepositoryDirectory;
	    	   ArtifactRepository artifactRepository = new ArtifactRepository();   
		       
		       StringBuilder referencePathsSb = new StringBuilder();
		       referencePathsSb.Append("-cp ");
		       
		       foreach (ProjectDependency projectDependency in project.Dependencies) {
		    	   // A dependency without a type is treated as a jar, and the change stays on the
		    	   // shared dependency object.
		    	   if (projectDependency.Type == null) {
		    		   projectDependency.Type = "jar";
		    	   }
		    	   
		    	   FileInfo artifactFileInfo = artifactRepository.GetArtifactPathFor(artifactRepositoryDirectory, projectDependency);
		    	   // Paths containing spaces are quoted so the classpath is not split into
		    	   // separate arguments.
		    	   if (artifactFileInfo.FullName.Trim().Contains(" ")) {
		    	       referencePathsSb.Append("\"" + artifactFileInfo.FullName + "\"");
		    	       referencePathsSb.Append(SEPARATOR);
		    	   } else {
		    	       referencePathsSb.Append(artifactFileInfo.FullName + SEPARATOR);
		    	   }
		       }
		       
		       // Drops the trailing separator, e.g. "-cp a.jar;b.jar;" becomes "-cp a.jar;b.jar".
		       return referencePathsSb.ToString().TrimEnd(SEPARATOR.ToCharArray());
	    }
		
		private static string GetSeparator()
		{
		    // Any OS whose version string mentions Windows uses ";"; every other OS uses ":".
		    if (Environment.OSVersion.VersionString.Contains("Windows")) {
		      return ";";
		    }
		    
		    return ":";
		}
	}
}
