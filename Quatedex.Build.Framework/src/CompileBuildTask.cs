/*
 * Compiles the .cs files found directly in the base directory into the project's artifact under
 * target. It copies them to target\classes and runs csc with a command line built from the
 * project's type, artifact id and dependencies. GetReferencePaths resolves each dependency to a
 * file in the global assembly cache or the user's .quatedex store, and the test compile reuses it.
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
	/// Reponsible for compiling the projects artifacts.
	/// </summary>
	class CompileBuildTask
	{
		public void Execute(Project project, Hashtable properties, System.IO.DirectoryInfo baseDirectory)
		{
			DirectoryInfo targetDir = new DirectoryInfo(baseDirectory.FullName + @"\target");

			if (!targetDir.Exists)
				targetDir.Create();

			String[] csFiles = Directory.GetFiles(baseDirectory.FullName, "*.cs");

			// Directory.GetFiles without a SearchOption looks only at the top folder, so .cs files
			// in subfolders are not found. With none found, nothing is compiled and no error is
			// raised.
			if (csFiles.Length != 0)
			{
				//Find all the csFiles and copy them to target/classes
				DirectoryInfo classDirectory = new DirectoryInfo(baseDirectory.FullName + @"\target\classes\");
				if (!classDirectory.Exists)
					classDirectory.Create();

				foreach (String file in csFiles)
				{
					FileInfo f = new FileInfo(file);
					System.IO.File.Copy(file, classDirectory + f.Name, true);
				}

				StringBuilder args = new StringBuilder();
				args.Append("/nologo ");
				args.Append("/target:").Append(project.Type);
				// For an ArtifactId of "core", the output is target\core. followed by the
				// extension ArtifactRepository maps from the project type.
				args.Append(" \"/out:").Append(targetDir.FullName).Append(@"\").Append(project.ArtifactId).Append(".").Append(ArtifactRepository.GetExtensionFromType(project.Type)).Append("\"");
				args.Append(" \"/recurse:").Append(classDirectory.FullName).Append(@"\").Append("**.cs\"");

				string refpaths = GetReferencePaths(project);
				// A null result means the project has no dependencies, and then no /reference
				// switch is passed.
				if (refpaths != null)
					args.Append(" \"").Append(refpaths).Append("\"");

				Console.WriteLine("Command Line = csc " + args.ToString() + Environment.NewLine);

				ProcessStartInfo processInfo = new ProcessStartInfo("csc", args.ToString());
				processInfo.UseShellExecute = false;
				// A failed compile stops the later tasks.
				using (Process process = Process.Start(processInfo))
				{
					process.WaitForExit();
					// csc reports compile errors through a nonzero exit code, which is turned into
					// a BuildTaskException.
					if (process.ExitCode != 0)
						throw new BuildTaskException("Compile failed.");
				}
			}
		}

		public static string GetReferencePaths(Project project)
		{
			// Returns null rather than a bare "/reference:" so callers can tell that no references
			// exist.
			if (project.Dependencies == null || project.Dependencies.Length == 0)
				return null;

			DirectoryInfo localArtifactDir = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE") + @"\.quatedex");
			DirectoryInfo gacDir = new DirectoryInfo(Environment.GetEnvironmentVariable("SystemRoot") + @"\assembly\gac_msil");

			ArtifactRepository artifactRepository = new ArtifactRepository();
			GlobalAssemblyCache globalAssemblyCache = new GlobalAssemblyCache();

			StringBuilder refPaths = new StringBuilder();
			refPaths.Append("/reference:");

			foreach (ProjectDependency dep in project.Dependencies)
			{
				// The default is written back onto the dependency object, so later readers of
				// dep.Type also see "library".
				if (dep.Type == null)
					dep.Type = "library";

				// Any type beginning with "gac" resolves from the global assembly cache;
				// everything else from the user's .quatedex store.
				FileInfo artifact = 
					dep.Type.StartsWith("gac") 
					? globalAssemblyCache.GetArtifactPathFor(gacDir, dep)
					: artifactRepository.GetArtifactPathFor(localArtifactDir, dep);

				refPaths.Append(artifact.FullName).Append(";");
			}

			// Each path is followed by ";", so the trailing one is removed. For two dependencies A
			// and B this gives "/reference:A;B".
			return refPaths.ToString().TrimEnd(new char[] { ';' });
		}
	}
}
