/*
 * Built-in install step that copies the compiled artifact from the base directory's target folder
 * into the per-user repository. The destination is the path ArtifactRepository gives for the
 * project's coordinates; folders are created as needed and an earlier copy is overwritten.
 */
using Quatedex.Build.Model;
using System;
using System.IO;

namespace Quatedex.Main
{

    class InstallBuildTask : BuildTask
    {

        public void Execute(Project project, DirectoryInfo basedir)
        {
            DirectoryInfo myArtifactRepository = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE") + "\\.quatedex");
            if (!myArtifactRepository.Exists)
            {
                myArtifactRepository.Create();
            }
            ArtifactRepository repo = new ArtifactRepository();
            FileInfo artifact = repo.GetArtifactPathFor(myArtifactRepository, project);
            if (!artifact.Directory.Exists)
            {
                artifact.Directory.Create();
            }
            // The source name matches CompileBuildTask's /out path, so compile has to have
            // produced it; otherwise File.Copy throws.
            File.Copy(basedir.FullName + "\\target\\" + project.ArtifactId + "." + repo.GetExtensionFromType(project.Type), artifact.FullName, true);
        }
    }
}
