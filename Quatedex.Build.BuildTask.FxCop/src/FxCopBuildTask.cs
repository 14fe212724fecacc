/*
 * Runs the external FxCopCmd analyzer on a project's built artifact, either for one project or for
 * every built module of a project graph. The single-project task creates a target folder under the
 * starting directory and switches the working directory to the project directory. It then builds
 * the /f, /o and /d arguments, waits for FxCopCmd to exit, copies the artifact into that first
 * target folder and restores the working directory. The aggregate task gives each module a fresh
 * ProjectInfo and runs the same single-project task on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using Quatedex.Build.Framework;
using Quatedex.Build.Model;
using NGenerics.DataStructures.General;

namespace Quatedex.Build.BuildTask.FxCop
{
    public class FxCopBuildTask : IBuildTask
    {

        /// <summary>
        /// Takes no settings; the parameters are ignored.
        /// </summary>
        public void Init(List<ProjectBuildTaskParameter> parameters)
        {
        }

        [Goal(Name = "fxcop")]
        public void Execute(Project project, ProjectInfo projectInfo)
        {
            //check for target dir.
            DirectoryInfo targetDir = new DirectoryInfo(Environment.CurrentDirectory + "\\target");
            // targetDir is fixed before the working directory changes, so it lies under the
            // caller's directory, not the project's.
            if(!targetDir.Exists)
            {
                targetDir.Create();
            }

            Console.WriteLine("---------Running Code Analysis---------");
            Console.WriteLine("    {0}", project.ArtifactId);
            Console.WriteLine("---------------------------------------");
            // The starting directory is kept to build the /d: argument and to be restored at the
            // end.
            string dir = Environment.CurrentDirectory;
            // Relative paths below (.\target\...) resolve against the project directory from here
            // until it is put back at the end.
            Environment.CurrentDirectory = projectInfo.ProjectDirectory.FullName;

            // Each path is quoted, as /d: is, so the backslashes reach FxCopCmd on every platform.
            StringBuilder stringBuilder = new StringBuilder();
            // Example: for ArtifactId "Core", if GetExtensionFromType gives "dll", the arguments
            // read "/f:.\target\Core.dll" "/o:.\target\Output-Core.xml" /d:"<start>\target".
            stringBuilder.Append("\"/f:").Append(".\\target\\")
                                       .Append(project.ArtifactId).Append(".")
                                       .Append(ArtifactRepository.GetExtensionFromType(project.Type)).Append("\"");
            string outputFile = "Output-" + project.ArtifactId + ".xml";
            stringBuilder.Append(" \"/o:.\\target\\").Append(outputFile).Append("\"");
            stringBuilder.Append(" /d:\"").Append(dir).Append("\\target").Append("\"");

            Console.WriteLine("Command: FxCopCmd " + stringBuilder.ToString());

            ProcessStartInfo startInfo = new ProcessStartInfo("FxCopCmd", stringBuilder.ToString());
            // With the shell off, FxCopCmd is started directly and writes to this same console, as
            // its output is not redirected.
            startInfo.UseShellExecute = false;
            Process fxCopProcess = Process.Start(startInfo);
            // The exit code is never read, so the copy below runs whatever the analysis reported.
            fxCopProcess.WaitForExit();

            FileInfo source = new FileInfo(".\\target\\" +
                project.ArtifactId + "." + ArtifactRepository.GetExtensionFromType(project.Type));
            FileInfo dest = new FileInfo(targetDir + "\\" + project.ArtifactId + "." +
                ArtifactRepository.GetExtensionFromType(project.Type));
            // When the project directory is the starting directory, source and dest are one file
            // and the copy is skipped; otherwise an earlier copy is overwritten.
            if (!source.FullName.Equals(dest.FullName))
            {
                File.Copy(source.FullName, dest.FullName, true);
            }
            Environment.CurrentDirectory = dir;
            Console.WriteLine("---------------------------------------");
            Console.WriteLine(Environment.NewLine);
        }
    }


    public class FxCopAggregateBuildTask : IAggregateBuildTask
    {

        /// <summary>
        /// Runs the code analysis on each built module of the graph: not on dependencies, nor on
        /// a parent of modules.
        /// </summary>
        [Goal(Name = "aggregate")]
        public void Execute(Graph<ProjectNode> projectGraph, ProjectInfo projectInfo)
        {
            // One instance serves all modules; it keeps no state between calls.
            FxCopBuildTask fxCopBuildTask = new FxCopBuildTask();
            foreach (Vertex<ProjectNode> vertex in projectGraph.Vertices)
            {
                ProjectNode projectNode = vertex.Data;
                if (projectNode.IsProject && !projectNode.Project.Type.Equals("project"))
                {
                    // Only ProjectDirectory is set, the one field Execute reads; the aggregate's
                    // own projectInfo is not passed on.
                    ProjectInfo moduleInfo = new ProjectInfo();
                    moduleInfo.ProjectDirectory = projectNode.FileInfo.Directory;
                    fxCopBuildTask.Execute(projectNode.Project, moduleInfo);
                }
            }
        }
    }
}
