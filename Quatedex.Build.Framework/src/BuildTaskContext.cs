/*
 * Loads build-task assemblies from an artifact repository and finds the exported type whose
 * Execute member carries a matching goal and matching build requirements. It creates instances of
 * that type and keeps per-phase lists of tasks for a caller to run. Init must run first, because
 * it stores the project and repository that LoadAssembly and GetTypeThatHasGoalName read. Init
 * also registers the project's declared custom tasks into the phase lists. GetBuildTaskFor and
 * GetAggregateBuildTaskForGoal then resolve single tasks on demand. Each assembly file goes
 * through Assembly.LoadFile at most once, tracked by the shared loadedAssemblies dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
	public sealed class BuildTaskContext
	{
        /// <summary>
        /// Set by Init and null until then; GetTypeThatHasGoalName reads project.BuildRequirements,
        /// so goal lookups before Init fail.
        /// </summary>
        private Project project;
        /// <summary>
        /// Root directory for every task assembly path; set by Init and passed to
        /// ArtifactRepository, which rejects null.
        /// </summary>
        private DirectoryInfo artifactRepository;

        /// <summary>
        /// One list per phase, filled by Init through AddBuildTaskToPhase. The getters below hand
        /// out these same list objects, so anything a caller adds becomes part of this context's
        /// state.
        /// </summary>
        private List<IBuildTask> compilePhaseTasks = new List<IBuildTask>();
        private List<IBuildTask> testPhaseTasks = new List<IBuildTask>();
        private List<IBuildTask> installPhaseTasks = new List<IBuildTask>();
        private List<IBuildTask> packagePhaseTasks = new List<IBuildTask>();
        private List<IBuildTask> publishPhaseTasks = new List<IBuildTask>();

        /// <summary>
        /// Aggregate-task counterparts of the lists above, exposed through their getters in the
        /// same way.
        /// </summary>
        private List<IAggregateBuildTask> compilePhaseAggregateTasks = new List<IAggregateBuildTask>();
        private List<IAggregateBuildTask> testPhaseAggregateTasks = new List<IAggregateBuildTask>();
        private List<IAggregateBuildTask> installPhaseAggregateTasks = new List<IAggregateBuildTask>();
        private List<IAggregateBuildTask> packagePhaseAggregateTasks = new List<IAggregateBuildTask>();
        private List<IAggregateBuildTask> publishPhaseAggregateTasks = new List<IAggregateBuildTask>();

        /// <summary>
        /// Keyed by the full path of the file actually loaded, which for Quatedex.* tasks in
        /// LoadAssembly is the cache copy. Later lookups of the same path reuse the stored Assembly
        /// instead of loading again.
        /// </summary>
        private IDictionary<string, Assembly> loadedAssemblies = new Dictionary<string, Assembly>();

        public BuildTaskContext()
        {
        }


        public ICollection<IAggregateBuildTask> CompilePhaseAggregateBuildTasks
        {
            get { return compilePhaseAggregateTasks; }
        }

        public ICollection<IAggregateBuildTask> TestPhaseAggregateBuildTasks
        {
            get { return testPhaseAggregateTasks; }
        }

        public ICollection<IAggregateBuildTask> InstallPhaseAggregateBuildTasks
        {
            get { return installPhaseAggregateTasks; }
        }

        public ICollection<IAggregateBuildTask> PackagePhaseAggregateBuildTasks
        {
            get { return packagePhaseAggregateTasks; }
        }

        public ICollection<IAggregateBuildTask> PublishPhaseAggregateBuildTasks
        {
            get { return publishPhaseAggregateTasks; }
        }

        
        public ICollection<IBuildTask> PublishPhaseBuildTasks { get { return publishPhaseTasks; } }

        public ICollection<IBuildTask> PackagePhaseBuildTasks { get { return packagePhaseTasks; } }

        public ICollection<IBuildTask> CompilePhaseBuildTasks
        {
            get { return compilePhaseTasks; }
        }

        public ICollection<IBuildTask> TestPhaseBuildTasks
        {
            get { return testPhaseTasks; }
        }

	    public ICollection<IBuildTask> InstallPhaseBuildTasks
        {
            get { return installPhaseTasks; }
        }

        /// <summary>
        /// Returns a new instance of the first exported type matching goal and the project's build
        /// requirements. It returns null, after logging, when nothing matches or type loading
        /// fails. The search also accepts IBuildTask types, so the matched type must implement
        /// IAggregateBuildTask for the cast, and it needs a public parameterless constructor.
        /// </summary>
        public IAggregateBuildTask GetAggregateBuildTaskForGoal(string goal, string taskGroupId, string taskArtifactId,
                                                                 string taskVersion)
        {
            
            Assembly a = LoadAssembly(taskGroupId, taskArtifactId, taskVersion);

            Type t = null;
            try
            {
                t = GetTypeThatHasGoalName(goal, null, a);
            }
            catch (ReflectionTypeLoadException e)
            {
                // The exception is logged together with each of its loader exceptions and then
                // treated as no match, leaving t null.
                Console.WriteLine("Unable to load build task: Message = {0} ", e.Message);
                Console.WriteLine(e.StackTrace);
                foreach (Exception ex in e.LoaderExceptions)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            }

            if (t == null)
            {
                Console.WriteLine("No such build task for goal: Goal Name = {0}, Build Task = {1}:{2}:{3} ",
                                  goal, taskGroupId, taskArtifactId, taskVersion);
                return null;
            }

            return (IAggregateBuildTask)t.GetConstructor(Type.EmptyTypes).Invoke(null);
        }

        /// <summary>
        /// Builds repo/&lt;group
        /// parts&gt;/&lt;artifactId&gt;/&lt;version&gt;/&lt;artifactId&gt;.dll; for example group
        /// a.b, artifact T and version 1 give repo/a/b/T/1/T.dll. Throws BuildTaskException when
        /// the file is missing or cannot be loaded.
        /// </summary>
        private Assembly LoadAssembly(string taskGroupId, string taskArtifactId, string taskVersion)
        {
            var repo = new ArtifactRepository();
            var file = repo.GetArtifactPathFor(artifactRepository, taskGroupId, taskArtifactId, taskVersion, "dotnet:library");
            Assembly assembly = null;

            // Task assemblies named Quatedex.* are loaded from a cache directory instead of straight
            // from the repository.
            if (file.Name.StartsWith("Quatedex."))
            {
                // The cache sits next to the directory of the running assembly, so running from
                // /x/bin/F.dll gives /x/cache.
                var executingAssembly = new FileInfo(Assembly.GetExecutingAssembly().Location);
                var cachingDir = executingAssembly.Directory.Parent.FullName;
                var cacheDir = new DirectoryInfo(cachingDir + Path.DirectorySeparatorChar + "cache");
                if (!cacheDir.Exists)
                {
                    cacheDir.Create();
                }
                var buildTaskFile = new FileInfo(cacheDir.FullName + Path.DirectorySeparatorChar + file.Name);
                // Fails only when neither copy exists; a cached copy on its own is enough.
                if (!file.Exists && !buildTaskFile.Exists)
                {
                    throw new BuildTaskException("Artifact Build Task does not exist: File Name(s) = " + file.FullName +
                                                 "," + buildTaskFile.FullName);
                }

                // Copies only when the cache lacks the file, so an existing cached copy is never
                // refreshed from the repository.
                if (file.Exists && !buildTaskFile.Exists)
                {
                    file.CopyTo(buildTaskFile.FullName, true);
                }

                // From here on the cache path is both the file that gets loaded and the
                // loadedAssemblies key.
                file = buildTaskFile;
            }

            if (!loadedAssemblies.ContainsKey(file.FullName))
            {
                // Quatedex.* files were already checked for existence above.
                if (!file.Exists && file.Name.StartsWith("Quatedex.").Equals(false))
                {
                    throw new BuildTaskException("Artifact Build Task does not exist: File Name = " + file.FullName);
                }

                try
                {
                    // Any load failure is wrapped in BuildTaskException with the path. Nothing is
                    // added to loadedAssemblies in that case, so a later call tries again.
                    assembly = Assembly.LoadFile(file.FullName);
                }
                catch(Exception e)
                {
                    throw new BuildTaskException("Unable to load assembly: File Name = " + file.FullName, e);
                }

                loadedAssemblies.Add(file.FullName, assembly);
            }
            else
            {
                // Returns the Assembly that this method or Init loaded earlier for the same path.
                loadedAssemblies.TryGetValue(file.FullName, out assembly);
            }

            return assembly;
        }

        /// <summary>
        /// Does the same lookup as GetAggregateBuildTaskForGoal but returns an IBuildTask. It
        /// returns null on no match and has the same public parameterless constructor requirement.
        /// </summary>
        public IBuildTask GetBuildTaskFor(string goal, ICollection<IBuildRequirementMatchPolicy> policies, string taskGroupId, string taskArtifactId, string taskVersion)
        {
            Assembly a = LoadAssembly(taskGroupId, taskArtifactId, taskVersion);

            Type t = null;
            try
            {
                if (policies == null)
                {
                    policies = new List<IBuildRequirementMatchPolicy>();
                }
                t = GetTypeThatHasGoalName(goal, policies, a);
            }
            catch (ReflectionTypeLoadException e)
            {
                Console.WriteLine("Unable to load build task: Message = {0} ", e.Message);
                Console.WriteLine(e.StackTrace);
                foreach (Exception ex in e.LoaderExceptions)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            }

            if (t == null)
            {
                Console.WriteLine("No such build task for goal: Goal Name = {0}, Build Task = {1}:{2}:{3} ",
                                  goal, taskGroupId, taskArtifactId, taskVersion);
                return null;
            }

            return (IBuildTask) t.GetConstructor(Type.EmptyTypes).Invoke(null);
        }

        /// <summary>
        /// Stores project and repository for later lookups. Unless targetPhase is Phase.Null, it
        /// then creates one task instance per goal of each declared build task and files it under
        /// that goal's phase, provided the phase is not after targetPhase. Both arguments are
        /// validated before any field is changed.
        /// </summary>
        public void Init(Project project, Phase targetPhase, DirectoryInfo artifactRepository)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (artifactRepository == null)
            {
                throw new ArgumentNullException("artifactRepository",
                                                "Artifact ID = " + project.ArtifactId + ", Phase = " + targetPhase);
            }

            this.project = project;
            this.artifactRepository = artifactRepository;

            // Load any custom tasks
            ProjectBuildTask[] buildTasks = project.BuildTasks;

            // With Phase.Null as the target no custom tasks are loaded, but project and repository
            // are still stored above.
            if (buildTasks != null && !targetPhase.Equals(Phase.Null))
            {
                foreach (ProjectBuildTask task in buildTasks)
                {
                    // Custom task assemblies always use the dotnet:library type, which maps to a
                    // .dll path.
                    FileInfo file = new ArtifactRepository().GetArtifactPathFor(artifactRepository, task.GroupId,
                                                              task.ArtifactId, task.Version, 
                                                              "dotnet:library");

                    Assembly a = null;
                    if (!loadedAssemblies.ContainsKey(file.FullName))
                    {
                         // Unlike LoadAssembly, this path has no Quatedex.* cache redirect and lets
                         // load errors propagate unwrapped.
                         a = Assembly.LoadFile(file.FullName);
                        loadedAssemblies.Add(file.FullName, a);
                    }
                    else
                    {
                        loadedAssemblies.TryGetValue(file.FullName, out a);
                    }

                    // This check runs after the assembly is already loaded and cached, so a task
                    // without goals still leaves its assembly in loadedAssemblies.
                    if (task.Goals == null)
                    {
                        throw new ArgumentException("Project specifies a build task without a goal.");
                    }
                    foreach (ProjectBuildTaskGoal goal in task.Goals)
                    {
                        Type t = null;
                        try
                        {
                            // The build requirements checked here come from the project field
                            // assigned earlier in this method.
                            t = GetTypeThatHasGoalName(goal.Name, new List<IBuildRequirementMatchPolicy>(),
                                                         a);
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            Console.WriteLine("Unable to load build task: Message = {0} ", e.Message);
                            Console.WriteLine(e.StackTrace);
                            foreach (Exception ex in e.LoaderExceptions)
                            {
                                Console.WriteLine(ex.Message);
                                Console.WriteLine(ex.StackTrace);
                            }
                        }

                        if (t == null)
                        {
                            Console.WriteLine("No such build task for goal: Name = {0} ",
                                              goal.Name);
                            // This is break, not continue: the first unresolved goal also skips
                            // the remaining goals of this task, and the outer loop moves on to the
                            // next task.
                            break;
                        }

                        // Each goal gets its own instance, initialised with a copy of the task's
                        // parameters; the List constructor throws ArgumentNullException if
                        // Parameters is null.
                        var ctask = (IBuildTask) t.GetConstructor(Type.EmptyTypes).Invoke(null);
                        ctask.Init(new List<ProjectBuildTaskParameter>(task.Parameters));
                        // Goal phase names go through GetPhaseFor, so an unrecognised name becomes
                        // Phase.Null.
                        var phase = GetPhaseFor(goal.Phase);
                        // Relies on Phase's ordering: goals for phases after the target are
                        // skipped, and the rest are routed by AddBuildTaskToPhase.
                        if (phase <= targetPhase)
                        {
                            AddBuildTaskToPhase(ctask, phase);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only compile, test, install, package and publish (Phase.Deploy) are routed. A task for
        /// any other phase is dropped without notice.
        /// </summary>
        private void AddBuildTaskToPhase(IBuildTask buildTask, Phase phase)
        {
            if (Phase.Compile.Equals(phase))
            {
                compilePhaseTasks.Add(buildTask);
            }
            else if (Phase.Test.Equals(phase))
            {
                testPhaseTasks.Add(buildTask);
            }
            else if (Phase.Install.Equals(phase))
            {
                installPhaseTasks.Add(buildTask);
            }
            else if (Phase.Package.Equals(phase))
            {
                packagePhaseTasks.Add(buildTask);
            }
            else if (Phase.Deploy.Equals(phase))
            {
                publishPhaseTasks.Add(buildTask);
            }
        }

        private void AddAggregateBuildTaskToPhase(IAggregateBuildTask buildTask, Phase phase)
        {
            if (Phase.Compile.Equals(phase))
            {
                compilePhaseAggregateTasks.Add(buildTask);
            }
            else if (Phase.Test.Equals(phase))
            {
                testPhaseAggregateTasks.Add(buildTask);
            }
            else if (Phase.Install.Equals(phase))
            {
                installPhaseAggregateTasks.Add(buildTask);
            }
            else if (Phase.Package.Equals(phase))
            {
                packagePhaseAggregateTasks.Add(buildTask);
            }
            else if (Phase.Deploy.Equals(phase))
            {
                publishPhaseAggregateTasks.Add(buildTask);
            }
        }

        /// <summary>
        /// Scans exported types in the order the assembly reports them, matching interfaces by full
        /// name. It returns the first type that implements IBuildTask or IAggregateBuildTask and
        /// has an Execute member, of any overload, whose own attributes match both the goal and
        /// project.BuildRequirements. Returns null when no type matches.
        /// </summary>
        private Type GetTypeThatHasGoalName(string goalName, ICollection<IBuildRequirementMatchPolicy> policies, Assembly assembly)
        {
            foreach (Type t in assembly.GetExportedTypes())
            {

                if ((t.GetInterface("Quatedex.Build.Framework.IBuildTask") != null) || (t.GetInterface("Quatedex.Build.Framework.IAggregateBuildTask") != null))
                {
                    foreach (MemberInfo member in t.GetMember("Execute"))
                    {
                        // Passing false means only attributes declared directly on this member
                        // count.
                        object[] attributes = member.GetCustomAttributes(false);
                        if (MatchGoalName(attributes, goalName) &&
                            MatchBuildRequirements(attributes, project.BuildRequirements))
                        {
                            return t;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True if any GoalAttribute on the member has exactly this name. The comparison is ordinal
        /// and case-sensitive, and one method may carry several Goal attributes.
        /// </summary>
        private static bool MatchGoalName(object[] attributes, string goalName)
        {
            foreach (Attribute attribute in attributes)
            {
                if (attribute is GoalAttribute && goalName.Equals(((GoalAttribute) attribute).Name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every BuildRequirementAttribute must pass its language policy, and with no such
        /// attribute the result is true. For example, attributes csharp and vb checked against a
        /// project language of csharp: csharp passes, vb fails, so the method returns false.
        /// </summary>
        private static bool MatchBuildRequirements(object[] attributes, ProjectBuildRequirements requirements)
        {
            foreach (Attribute a in attributes)
            {
                if (a is BuildRequirementAttribute)
                {
                    var policies = new List<IBuildRequirementMatchPolicy>();

                    var language = ((BuildRequirementAttribute)a).Language;

                    // One policy is built per attribute from its Language; an attribute without a
                    // language always fails, since the policy rejects empty names.
                    policies.Add(new LanguageBuildRequirementMatchPolicy(language));

                    foreach (IBuildRequirementMatchPolicy p in policies)
                    {
                        if (p.Match(requirements).Equals(false))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Names are exact and case-sensitive; publish is the last phase, Phase.Deploy. Null, empty
        /// or unknown names give Phase.Null.
        /// </summary>
        private static Phase GetPhaseFor(string phase)
        {
            if (string.IsNullOrEmpty(phase))
            {
                return Phase.Null;
            }

            if (phase.Equals("compile"))
            {
                return Phase.Compile;
            }

            if (phase.Equals("test"))
            {
                return Phase.Test;
            }

            if (phase.Equals("install"))
            {
                return Phase.Install;
            }

            if (phase.Equals("package"))
            {
                return Phase.Package;
            }

            if (phase.Equals("publish"))
            {
                return Phase.Deploy;
            }

            return Phase.Null;
        }
    }
}
