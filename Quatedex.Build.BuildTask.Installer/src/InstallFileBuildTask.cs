/*
 * Copies the project's built artifact from its target directory into the local artifact repository
 * when the "install" goal runs. Execute creates missing repository folders, builds the source path
 * from the artifact id and a type-derived extension, and fails if that file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quatedex.Build.Framework;
using Quatedex.Build.Model;

namespace Quatedex.Build.BuildTask.Installer
{
    /// <summary>
    /// Build task that installs a file in the users local quatedex artifact
    /// repository.
    /// </summary>
    public class InstallFileBuildTask : IBuildTask
    {
        /// <summary>
        /// No setup is needed, so any parameters are ignored.
        /// </summary>
        public void Init(List<ProjectBuildTaskParameter> parameters)
        {
        }

        [Goal(Name = "install")]
        public void Execute(Project project, ProjectInfo projectInfo)
        {
            // The artifact repository that dependencies and build tasks are resolved from.
            DirectoryInfo baseRepoDirectory = projectInfo.ArtifactRepositoryDirectory;
            if (!baseRepoDirectory.Exists)
            {
                baseRepoDirectory.Create();
            }

            ArtifactRepository repository = new ArtifactRepository();
            FileInfo repoFile = repository.GetArtifactPathFor(baseRepoDirectory, project);

            if (!repoFile.Directory.Exists )
            {
                repoFile.Directory.Create();
            }

            // Plain concatenation adds no separator, so TargetDirectory must already end with one,
            // e.g. "bin/" + "core" + "." + extension.
            FileInfo sourceFile = new FileInfo(
                projectInfo.TargetDirectory + 
                project.ArtifactId + "." +
                ArtifactRepository.GetExtensionFromType(project.Type));

            if (!sourceFile.Exists)
            {
                throw new BuildTaskException("Target file does not exist: File = " + sourceFile.FullName);
            }

            // Overwrite is enabled, so reinstalling replaces an earlier copy instead of throwing.
            File.Copy(sourceFile.FullName, repoFile.FullName, true);
            Console.WriteLine("Installing file: {0}", repoFile.FullName);
        }
    }
}
