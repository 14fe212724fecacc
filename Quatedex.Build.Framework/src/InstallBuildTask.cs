using System;
using System.IO;
using Quatedex.Build.Model;
using System.Collections;

namespace Quatedex.Build.Framework
{
	/// <summary> 
	/// Handles the install concefns of the build.
	/// </summary>
	class InstallBuildTask
	{
		/// <summary>
		/// Copies the built artifact into the user's .quatedex store at the path the repository
		/// derives from the project.
		/// </summary>
		public void Execute(Project project, Hashtable properties, DirectoryInfo basedir)
		{
			DirectoryInfo artifactDirectory = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE") + @"\.quatedex");

			if (!artifactDirectory.Exists)
				artifactDirectory.Create();

			ArtifactRepository repo = new ArtifactRepository();
			// The returned path may sit in folders that do not exist yet.
			FileInfo artifactFileInfo = repo.GetArtifactPathFor(artifactDirectory, project);

			// Create the rest of the path to the artifact, e.g $HOME/.quatedex/nunit/bin/v3/LICENSE.txt
			if (!artifactFileInfo.Directory.Exists)
				artifactFileInfo.Directory.Create();

			// Copy the artifact
			System.IO.File.Copy(basedir.FullName + @"\target\" + project.ArtifactId + "." + ArtifactRepository.GetExtensionFromType(project.Type), artifactFileInfo.FullName, true);
		}
	}
}
