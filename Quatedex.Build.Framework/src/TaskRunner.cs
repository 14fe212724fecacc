/*
 * Runs build tasks that a BuildTaskContext looks up by goal and task coordinates. Init must supply
 * that context before any Run method is called, or the lookups throw NullReferenceException.
 * Aggregate tasks receive the whole project graph, and stand-alone tasks a single project.
 * RunBuildTasksUpToPhase maps a phase name to a chain in which each later phase first runs the
 * earlier ones: test runs compile and then the test task, and install runs that whole test chain
 * and then the installer task.
 */
using System;
using NGenerics.DataStructures.General;
using Quatedex.Build.Model;
using java.util;

namespace Quatedex.Build.Framework
{
    /// <summary>
    /// Class used to invoke build tasks.
    /// Build tasks are processed and managed by TaskRunner.
    /// </summary>
    public sealed partial class TaskRunner
    {
        private BuildTaskContext buildTaskContext;
       		
		/// <summary>
		/// This version is passed when looking up the NUnit, installer and packager tasks, so they
		/// are resolved at this version.
		/// </summary>
		private static readonly string quatedexVersion = "0.5";
		
        public TaskRunner()
        {
        }

        public void RunAggregateBuildTask(string goal, string taskGroupId,
            string taskArtifactId, string taskVersion, Graph<ProjectNode> projectGraph, ProjectInfo projectInfo)
        {            
			// A goal with no matching aggregate task is an error.
			IAggregateBuildTask buildTask = buildTaskContext.GetAggregateBuildTaskForGoal(goal, taskGroupId, taskArtifactId, taskVersion);
			if (buildTask == null) {
				throw new BuildTaskException("Could not find build task: Goal = " + goal);
			}
			buildTask.Execute(projectGraph, projectInfo);
        }

        public void RunStandAloneBuildTaskForGoal(string goal,
            string taskGroupId, string taskArtifactId, string taskVersion, Project project, ProjectInfo projectInfo)
        {
			// Unlike the aggregate case, a task that cannot be found here means nothing runs and
			// no error is raised; an empty policy list is passed.
			IBuildTask buildTask = buildTaskContext.GetBuildTaskFor(goal,
				new System.Collections.Generic.List<IBuildRequirementMatchPolicy>(), taskGroupId, taskArtifactId, taskVersion);

			if (buildTask != null) {
				buildTask.Execute(project, projectInfo);
			}
        }

        public void RunBuildTasksUpToPhase(string phase, Project project, ProjectInfo projectInfo)
        {
			// The elapsed time printed at the end covers the header output and every phase run
			// below.
			DateTime startTime = DateTime.Now;

			// An empty phase is rejected the same way as null, with ArgumentNullException.
			if (String.IsNullOrEmpty(phase)) {
				throw new ArgumentNullException("phase");
			}

			Console.WriteLine(Environment.NewLine);
			Console.WriteLine("--------------------------------------------");
			Console.WriteLine("Building " + project.GroupId + ":" + project.ArtifactId + ":" + project.Version);
            Console.WriteLine("    Final Phase: [{0}]", phase);
            Console.WriteLine("--------------------------------------------");
			Console.WriteLine(Environment.NewLine);

            // Phase names compare case-sensitively, so a phase such as "Compile" falls through to
            // the unrecognized branch.
            if (phase.Equals("clean"))
            {
                // Clean runs only the clean task and none of the other phases.
                CleanBuildTask cleanBuildTask = new CleanBuildTask();
                cleanBuildTask.Execute(project, projectInfo);
            }
            else if (phase.Equals("compile"))
            {                
				ExecuteCompilePhaseBuildTasks(project, projectInfo);           
            }
            else if (phase.Equals("test"))
            {
                ExecuteTestPhaseBuildTasks(project, projectInfo);
            }
            else if (phase.Equals("install"))
            {
                ExecuteInstallPhaseBuildTasks(project, projectInfo);
            }
            else
            {
                Console.WriteLine("Did not recognize phase: Phase = " + phase);
            }
			
			Console.WriteLine ("--------------------------------------------");
			Console.WriteLine ("Project: [OK] ");
			Console.WriteLine ("Build Time: " + (DateTime.Now - startTime));
			Console.WriteLine ("--------------------------------------------");
        }

        /// <summary>
        /// Only stores the context; call it before any Run method.
        /// </summary>
        public void Init(BuildTaskContext buildTaskContext) 
        {
            this.buildTaskContext = buildTaskContext;
        }

        private static void PrintTaskHeader(IBuildTask buildTask)
        {
            Console.WriteLine("[{0}]", buildTask.GetType().Name);
        }

       
        private void ExecuteTestPhaseBuildTasks(
            Project project, ProjectInfo projectInfo)
        {
            ExecuteCompilePhaseBuildTasks(project, projectInfo);			
			// TestSourceDirectory must be set, or reading Exists throws NullReferenceException;
			// its existence is passed as the last argument, where the install phase passes true.
			ExecutePhaseBuildTasks(project, projectInfo,
			                       buildTaskContext.GetBuildTaskFor("test", null,
			                 	                                        "Quatedex.Build", "Quatedex.Build.BuildTask.NUnit", quatedexVersion),
			                       buildTaskContext.TestPhaseBuildTasks, projectInfo.TestSourceDirectory.Exists);
        }

        private void ExecuteInstallPhaseBuildTasks(
            Project project, ProjectInfo projectInfo)
        {
			ExecuteTestPhaseBuildTasks(project, projectInfo);
			// Install runs the whole test chain first, so one install runs compile, test and
			// install in that order.
			ExecutePhaseBuildTasks(project, projectInfo, buildTaskContext.GetBuildTaskFor("install", null,
			                                                                               "Quatedex.Build", "Quatedex.Build.BuildTask.Installer", quatedexVersion),
                                   buildTaskContext.InstallPhaseBuildTasks, true);
        }
       
        private void ExecutePackagePhaseBuildTasks(Project project,
            ProjectInfo projectInfo)
        {
            ExecuteInstallPhaseBuildTasks(project, projectInfo);
			ExecutePhaseBuildTasks(project, projectInfo, buildTaskContext.GetBuildTaskFor("package", null,
			                                                                               "Quatedex.Build", "Quatedex.Build.BuildTask.Packager", quatedexVersion),
                                   buildTaskContext.PackagePhaseBuildTasks, true);
        }
    }
}
