/*
 * Deletes build output recursively, starting with a target directory under the current working
 * directory. It then removes the project's target, intermediate and output directories taken from
 * ProjectInfo, each only if it exists, printing a console message for each deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Quatedex.Build.Model;

namespace Quatedex.Build.Framework 
{
    ///
    /// <summary>
    /// Provides a mechanism to remove the artifacts that are created during the
    /// project build process.
    /// </summary>
    ///
    class CleanBuildTask : IBuildTask
    {
        private List<ProjectBuildTaskParameter> parameters;

        public void Execute(Project project, ProjectInfo projectInfo)
        {
            // Looks for a directory named target in the process's current directory, independent of
            // the project.
            var parentTargetDir = new DirectoryInfo(Environment.CurrentDirectory + Path.DirectorySeparatorChar + "target");
            if (parentTargetDir.Exists)
            {
                Console.WriteLine("Deleting parent target directory: Name = {0}", parentTargetDir.FullName);
                parentTargetDir.Delete(true);
            }

            // The project directories come from ProjectInfo, and each is checked before deletion,
            // so missing ones are skipped without a message.
            var projectTargetDir = projectInfo.TargetDirectory;
            if (projectTargetDir.Exists)
            {
                Console.WriteLine("Deleting target directory: Project = " + project.GroupId + ":" + project.ArtifactId + ":" + project.Version);
                projectTargetDir.Delete(true);
            }

            var buildTaskObjDirectory = projectInfo.BaseIntermediateOutputPath;
            if (buildTaskObjDirectory.Exists)
            {
                Console.WriteLine("Deleting obj directory.");
                buildTaskObjDirectory.Delete(true);
            }

            var buildTaskBinDirectory = projectInfo.OutputPath;
            if (buildTaskBinDirectory.Exists)
            {
                Console.WriteLine("Deleting bin directory.");
                buildTaskBinDirectory.Delete(true);
            }
        }

        public void Init(List<ProjectBuildTaskParameter> parameters)
        {
           // A null argument becomes an empty list, so parameters is never null after Init.
           this.parameters = (parameters == null) ? new List<ProjectBuildTaskParameter>() : parameters;
        }
    }
}
