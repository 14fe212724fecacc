/*
 * Runs one build phase for a project. It loads the plug-in assemblies named by the project's build
 * tasks from the per-user repository, finds each goal's type by its GoalAttribute, and queues
 * instances whose phase is at or before the requested one. Phases nest: install runs test, which
 * runs compile. Within each phase, queued plug-in tasks run before the built-in task. The three
 * queues are reset on every Run, while the assembly cache lives as long as the runner.
 */
using Quatedex.Build.Framework;
using Quatedex.Build.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Quatedex.Main
{

    class TaskRunner
    {

        /// <summary>
        /// Declaration order sets the comparison used when queuing: NULL &lt; compile &lt; test
        /// &lt; install. A test target therefore takes both compile and test goals.
        /// </summary>
        private enum Phase { NULL, compile, test, install }

        private List<BuildTask> compilePhaseTasks = new List<BuildTask>();
        private List<BuildTask> testPhaseTasks = new List<BuildTask>();
        private List<BuildTask> installPhaseTasks = new List<BuildTask>();

        /// <summary>
        /// Keyed by the full artifact file path, so several build-task entries that name the same
        /// plug-in load it only once.
        /// </summary>
        private Dictionary<String, Assembly> loadedAssemblies = new Dictionary<String, Assembly>();

        /// <summary>
        /// Plug-in tasks are collected before dispatch, after those of an earlier run are dropped;
        /// "clean" maps to NULL, so only goals with unknown phases are queued for it, and they
        /// never run.
        /// </summary>
        public void Run(String phase, Project project, DirectoryInfo basedir)
        {
            compilePhaseTasks.Clear();
            testPhaseTasks.Clear();
            installPhaseTasks.Clear();
            AddAllBuildTasksToRunner(GetPhaseFor(phase), project);
            if (phase.Equals("clean"))
            {
                new CleanBuildTask().Execute(project, basedir);
                Console.WriteLine("Cleaned target directory.");
            }
            else if (phase.Equals("compile"))
            {
                ExecuteCompilePhaseBuildTasks(project, basedir);
            }
            else if (phase.Equals("test"))
            {
                ExecuteTestPhaseBuildTasks(project, basedir);
            }
            else if (phase.Equals("install"))
            {
                ExecuteInstallPhaseBuildTasks(project, basedir);
            }
            else
            {
                // Even for an unrecognized phase, the call above has already loaded plug-in
                // assemblies and instantiated their goal types before this message is printed.
                Console.WriteLine("Did not recognize phase: Phase = " + phase);
            }
        }

        private void ExecuteCompilePhaseBuildTasks(Project project, DirectoryInfo basedir)
        {
            // Plug-in compile goals run before the built-in compile, in the order their goals were
            // listed in the project.
            foreach (BuildTask task in compilePhaseTasks)
            {
                task.Execute(project, basedir);
            }
            new CompileBuildTask().Execute(project, basedir);
        }

        private void ExecuteTestPhaseBuildTasks(Project project, DirectoryInfo basedir)
        {
            // Test includes compile, so a compile failure throws before any test-phase task runs.
            ExecuteCompilePhaseBuildTasks(project, basedir);
            foreach (BuildTask task in testPhaseTasks)
            {
                task.Execute(project, basedir);
            }
            new TestBuildTask().Execute(project, basedir);
        }

        private void ExecuteInstallPhaseBuildTasks(Project project, DirectoryInfo basedir)
        {
            // Install runs the full compile and test chain first, then copies the built artifact
            // into the repository.
            ExecuteTestPhaseBuildTasks(project, basedir);
            foreach (BuildTask task in installPhaseTasks)
            {
                task.Execute(project, basedir);
            }
            new InstallBuildTask().Execute(project, basedir);
        }

        private void AddAllBuildTasksToRunner(Phase targetPhase, Project project)
        {
            // Plug-ins are always resolved as library (dll) artifacts in the per-user repository,
            // which is created here if it is absent.
            DirectoryInfo myArtifactRepository = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE") + "\\.quatedex");
            if (!myArtifactRepository.Exists)
            {
                myArtifactRepository.Create();
            }
            ProjectBuildTask[] buildTasks = project.BuildTasks;
            if (buildTasks != null)
            {
                foreach (ProjectBuildTask buildTask in buildTasks)
                {
                    FileInfo artifactPath = new ArtifactRepository().GetArtifactPathFor(myArtifactRepository, buildTask.GroupId, buildTask.ArtifactId, buildTask.Version, "library");
                    Assembly assembly = null;
                    if (!loadedAssemblies.TryGetValue(artifactPath.FullName, out assembly))
                    {
                        assembly = Assembly.LoadFile(artifactPath.FullName);
                        loadedAssemblies.Add(artifactPath.FullName, assembly);
                    }
                    // Every goal's type is located and instantiated, even when its phase comes
                    // after the target and it is not queued.
                    foreach (ProjectBuildTaskGoal goal in buildTask.Goals)
                    {
                        Type goalTypeObj = null;
                        try
                        {
                            goalTypeObj = GetTypeThatHasGoalName(goal.Name, assembly);
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            Console.WriteLine("Unable to load build task: Message = " + ex.Message);
                            Console.WriteLine(ex.StackTrace);
                            foreach (Exception exception in ex.LoaderExceptions) {
                                Console.WriteLine(exception.Message);
                                Console.WriteLine(exception.StackTrace);
                            }
                        }
                        // A goal with no matching type, including after a load failure caught
                        // above, ends the loop over this plug-in's goals. Later goals of the same
                        // plug-in are not looked at, but other plug-ins still are.
                        if (goalTypeObj == null)
                        {
                            Console.WriteLine("No such build task for goal: Name = " + goal.Name);
                            break;
                        }
                        // Goal types need a public parameterless constructor; otherwise
                        // GetConstructor returns null and this call throws.
                        BuildTask task = (BuildTask)goalTypeObj.GetConstructor(Type.EmptyTypes).Invoke(null);
                        Phase taskPhase = GetPhaseFor(goal.Phase);
                        // Example: target test passes compile and test goals and skips install
                        // ones. A goal with an unknown phase string maps to NULL and also passes
                        // this check.
                        if (taskPhase <= targetPhase)
                        {
                            AddBuildTaskToRunner(task, taskPhase);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NULL matches no branch, so a task whose phase is unknown is dropped here rather than
        /// queued.
        /// </summary>
        private void AddBuildTaskToRunner(BuildTask buildTask, Phase phase)
        {
            if (Phase.compile.Equals(phase))
            {
                compilePhaseTasks.Add(buildTask);
            }
            else if (Phase.test.Equals(phase))
            {
                testPhaseTasks.Add(buildTask);
            }
            else if (Phase.install.Equals(phase))
            {
                installPhaseTasks.Add(buildTask);
            }
        }

        /// <summary>
        /// Returns true only for the type whose full name is the BuildTask interface's; the
        /// criteria argument is ignored.
        /// </summary>
        private static bool BuildTaskInterfaceFilter(Type typeObj, Object criteriaObj)
        {
            return typeObj.FullName == "Quatedex.Main.BuildTask";
        }

        /// <summary>
        /// Public types qualify by implementing BuildTask, matched by the interface's full name,
        /// and by having a member named Execute with a GoalAttribute of exactly this name. The
        /// first match in GetExportedTypes order wins, and null means no match.
        /// </summary>
        private Type GetTypeThatHasGoalName(String goalName, Assembly assembly)
        {
            foreach (Type typeObj in assembly.GetExportedTypes())
            {
                //It must be a build task
                if (typeObj.GetInterface("Quatedex.Main.BuildTask") != null)
                {
                    //One of its methods must match the goal name
                    foreach (MemberInfo member in typeObj.GetMember("Execute"))
                    {
                        foreach (Attribute attribute in member.GetCustomAttributes(false))
                        {
                            if (attribute is GoalAttribute && goalName.Equals(((GoalAttribute)attribute).Name))
                            {
                                return typeObj;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matching is case-sensitive. Anything but the three phase names, including clean, gives
        /// NULL, and a null string throws.
        /// </summary>
        private Phase GetPhaseFor(String phase)
        {
            if (phase.Equals("compile"))
            {
                return Phase.compile;
            }
            else if (phase.Equals("test"))
            {
                return Phase.test;
            }
            else if (phase.Equals("install"))
            {
                return Phase.install;
            }
            return Phase.NULL;
        }

    }

}
