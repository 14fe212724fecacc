using System.Collections.Generic;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
    /// <summary>
    /// The phase runs that the other half of TaskRunner calls.
    /// </summary>
    public sealed partial class TaskRunner
    {
        /// <summary>
        /// Runs the compile phase's custom tasks and the Compiler plug-in's goal compile, then its
        /// goal testCompile, which builds the test assembly that the test phase runs.
        /// </summary>
        private void ExecuteCompilePhaseBuildTasks(Project project, ProjectInfo projectInfo)
        {
            ExecutePhaseBuildTasks(project, projectInfo, buildTaskContext.GetBuildTaskFor("compile", null,
                                                                                           "Quatedex.Build", "Quatedex.Build.BuildTask.Compiler", quatedexVersion),
                                   buildTaskContext.CompilePhaseBuildTasks, true);
            ExecutePhaseBuildTasks(project, projectInfo, buildTaskContext.GetBuildTaskFor("testCompile", null,
                                                                                           "Quatedex.Build", "Quatedex.Build.BuildTask.Compiler", quatedexVersion),
                                   new List<IBuildTask>(), true);
        }

        /// <summary>
        /// Runs the phase's custom tasks, then its core task when runCore is true and a core task
        /// was found.
        /// </summary>
        private void ExecutePhaseBuildTasks(Project project, ProjectInfo projectInfo, IBuildTask coreTask,
                                            ICollection<IBuildTask> phaseTasks, bool runCore)
        {
            foreach (IBuildTask buildTask in phaseTasks)
            {
                PrintTaskHeader(buildTask);
                buildTask.Execute(project, projectInfo);
            }

            if (runCore && coreTask != null)
            {
                PrintTaskHeader(coreTask);
                coreTask.Execute(project, projectInfo);
            }
        }
    }
}
