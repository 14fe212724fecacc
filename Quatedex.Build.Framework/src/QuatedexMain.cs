/*
 * Runs a build from one command-line argument, working from the pom.xml in the current directory.
 * Main loads that project, asks ProjectContext for its dependency graph, rejects cycles and
 * derives a build order from the topological sort. GetBuildTaskTypeFrom sorts the argument into a
 * standalone task, run once over the whole graph by ExecutePreBuildTasks, or a phase name, run by
 * ExecuteBuildTask on each project in order. Each run gets a fresh TaskRunner and ProjectInfo
 * built from the user's home directory and the detected platform. Results on the ProjectNode feed
 * the closing summary.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using NGenerics.DataStructures.General;
using Quatedex.Build.Framework;
using Graph = NGenerics.DataStructures.General.Graph<Quatedex.Build.Framework.ProjectNode>;
using Vertex = NGenerics.DataStructures.General.Vertex<Quatedex.Build.Framework.ProjectNode>;

namespace Quatedex.Build.Framework
{
	public sealed class QuatedexMain
	{
		static readonly String quatedexVersion = "0.5";
		
		/// <summary>
		/// The shape of the single argument selects the value: GetBuildTaskTypeFrom fills it and
		/// Main, ExecutePreBuildTasks and ExecuteBuildTask branch on it.
		/// </summary>
		enum BuildTaskType {
			UNKNOWN,
			STANDALONE_QUALIFIED,
			STANDALONE_CORE,
			FULL_BUILD
		};
		
		/// <summary>
		/// Classifies by colon count only. "compile" gives FULL_BUILD, "a:b" gives STANDALONE_CORE,
		/// "a:b:c:d" gives STANDALONE_QUALIFIED, and "a:b:c" or no arguments give UNKNOWN.
		/// </summary>
		static BuildTaskType GetBuildTaskTypeFrom(String[] args) {
			if (args.Length == 0) {
				return BuildTaskType.UNKNOWN;
			}
			if (args[0].Contains(":")) {
				String[] tokens = args[0].Split(':');
				if (tokens.Length == 4 ) {
					return BuildTaskType.STANDALONE_QUALIFIED;
				} else if (tokens.Length == 2) {
					return BuildTaskType.STANDALONE_CORE;
				} else {
					return BuildTaskType.UNKNOWN; 
				}
			} else {
				return BuildTaskType.FULL_BUILD;
			}
		}
		
		/// <summary>
		/// Runs a standalone task once, as an aggregate over the whole graph, for the root node
		/// only. For FULL_BUILD nothing happens here, and the per-project loop in Main does the
		/// work.
		/// </summary>
		static void ExecutePreBuildTasks(Graph projectGraph, ProjectNode projectNode, String[] tokens, BuildTaskType buildTaskType) {
			Quatedex.Build.Model.Project project = projectNode.Project;
			TaskRunner taskRunner = null;
			if (BuildTaskType.STANDALONE_QUALIFIED.Equals(buildTaskType)) {
				taskRunner = CreateTaskRunnerFor(project, Phase.Null);
				// The fourth token is the goal and the first three go in the same positions as the
				// fixed values used in the core branch.
				taskRunner.RunAggregateBuildTask(tokens[3], tokens[0], tokens[1], tokens[2], projectGraph, CreateProjectInfo(projectNode.FileInfo.Directory));
			} else if (BuildTaskType.STANDALONE_CORE.Equals(buildTaskType)) {
				taskRunner = CreateTaskRunnerFor(project, Phase.Null);
				// A core task "x:y" runs goal y of type "Quatedex.Build.BuildTask.x" under this
				// program's own version.
				taskRunner.RunAggregateBuildTask(tokens[1], "Quatedex.Build", "Quatedex.Build.BuildTask." + tokens[0], quatedexVersion, projectGraph, CreateProjectInfo(projectNode.FileInfo.Directory));
			} else if (BuildTaskType.UNKNOWN.Equals(buildTaskType)) {
				throw new BuildTaskException("Unrecognized Command.");
			}
		}
		
		/// <summary>
		/// Sets ExecutionTime and IsSuccessfulBuild only after the runner returns. If it throws,
		/// the node keeps its earlier values and the summary in Main reports them.
		/// </summary>
		static void ExecuteBuildTask(Vertex projectVertex, BuildTaskType buildTaskType, String[] tokens) {
		
			DateTime startTime = DateTime.Now;
			Quatedex.Build.Model.Project project = projectVertex.Data.Project;
			// Nodes of type "project" are marked successful without running anything, unless the
			// first token is exactly "clean".
			if (project.Type.Equals("project") && !tokens[0].Equals("clean")) {
				projectVertex.Data.IsSuccessfulBuild = true;
				return;
			}
			Console.ForegroundColor = ConsoleColor.Gray;
			TaskRunner taskRunner = null;
			if (BuildTaskType.STANDALONE_QUALIFIED.Equals(buildTaskType)) {
				taskRunner = CreateTaskRunnerFor(project, Phase.Null);
				taskRunner.RunStandAloneBuildTaskForGoal(tokens[3], tokens[0], tokens[1], tokens[2], project, CreateProjectInfo(projectVertex.Data.FileInfo.Directory));
				projectVertex.Data.ExecutionTime = DateTime.Now - startTime;
				projectVertex.Data.IsSuccessfulBuild = true;
			} else if (BuildTaskType.STANDALONE_CORE.Equals(buildTaskType)) {
				taskRunner = CreateTaskRunnerFor(project, Phase.Null);
				taskRunner.RunStandAloneBuildTaskForGoal(tokens[1], "Quatedex.Build", "Quatedex.Build.BuildTask." + tokens[0], quatedexVersion, project, CreateProjectInfo(projectVertex.Data.FileInfo.Directory));
				projectVertex.Data.ExecutionTime = DateTime.Now - startTime;
				projectVertex.Data.IsSuccessfulBuild = true;
			} else if (BuildTaskType.UNKNOWN.Equals(buildTaskType)) {
				throw new BuildTaskException("Unrecognized Command.");
			} else if (BuildTaskType.FULL_BUILD.Equals(buildTaskType)) {
				// The same first token is both the phase handed to the context, for example "test"
				// giving Phase.Test, and the target passed to RunBuildTasksUpToPhase.
				taskRunner = CreateTaskRunnerFor(project, GetPhaseFor(tokens[0]));
				taskRunner.RunBuildTasksUpToPhase(tokens[0], project, CreateProjectInfo(projectVertex.Data.FileInfo.Directory));
				projectVertex.Data.ExecutionTime = DateTime.Now - startTime;
				projectVertex.Data.IsSuccessfulBuild = true;
			}
		}
		
		public static int Main(String[] args) {
			DateTime startTime = DateTime.Now;
			List<Vertex> buildOrder = new List<Vertex>();
			// Classified before the argument count is checked. GetBuildTaskTypeFrom handles zero
			// arguments itself, and the finally block needs buildType on every exit path.
			BuildTaskType buildType = GetBuildTaskTypeFrom(args);
			try {
				if (args.Length == 0) {
			 		Console.WriteLine("You must specify 'compile' or 'install' as the phase: bdn compile");
			 		return 1;
			 	} else if (args.Length > 1) {
					Console.WriteLine("Too many arguments. You must specify 'compile' OR 'install' as the phase: bdn compile");
			 		return 1;
			 	}
			 	FileInfo fileInfo = new FileInfo("pom.xml");
				Quatedex.Build.Model.Project project = ProjectContext.GetProjectFor(fileInfo);
				Console.WriteLine("Scanning for Projects...");
				ProjectNode projectNode = new ProjectNode(project, fileInfo);
				ProjectContext projectContext = new ProjectContext();
				Graph projectGraph = projectContext.GetGraphFor(projectNode);
				if (projectGraph.IsCyclic()) {
					throw new BuildTaskException("Detected Cycle in Project Build");
				}
				Console.WriteLine("Build Order:");
				buildOrder.AddRange(projectGraph.TopologicalSort());
				// The list from TopologicalSort is reversed. That reversed order is used both for
				// printing and for building, and vertices that are not projects are skipped in
				// each.
				buildOrder.Reverse();
				foreach(Vertex v in buildOrder){
					if (v.Data.IsProject) {
						Console.WriteLine("   {0}", v.Data.Project.ArtifactId);
					}
				}
				// A phase such as "install" splits into the single token "install", so tokens[0]
				// is valid for every build type.
				String[] tokens = args[0].Split(':');
				ExecutePreBuildTasks(projectGraph, projectNode, tokens, buildType);
				// The loop stops at the first project that throws. Later projects keep their unset
				// results, which the summary then prints.
				if (BuildTaskType.FULL_BUILD.Equals(buildType)) {
					foreach (Vertex v in buildOrder) {
			 			if (v.Data.IsProject) {
			 				ExecuteBuildTask(v, buildType, tokens);
			 			}
					}
				}
		 	} catch (BuildTaskException ex) {
		 		Console.Error.WriteLine(ex.Message);
		 		Console.WriteLine("--------------------------------------------");
		 		WriteLine("Build Failed", ConsoleColor.Red);
		 		Console.WriteLine("--------------------------------------------");
		 		return 1;
		 	} catch (Exception ex) {
		 		PrintException(ex);
		 		Console.WriteLine("--------------------------------------------");
		 		WriteLine("Build Failed", ConsoleColor.Red);
		 		Console.WriteLine("--------------------------------------------");
		 		return 1;
		 	} finally {
		 		if (BuildTaskType.FULL_BUILD.Equals(buildType))
		 		{
			 		Console.WriteLine("Build Summary:");
					Console.WriteLine("--------------------------------------------");
					foreach (Vertex v in buildOrder) {
			 			if (v.Data.IsProject) {
			 				String name = v.Data.Project.ArtifactId;
			 				// This prints the whole seconds and the milliseconds, so 1 min 2.05 s
			 				// shows as [62.050].
			 				Console.WriteLine("{0}{1}{2} [{3}.{4:000}]", name, GetDots(name), v.Data.IsSuccessfulBuild ? "SUCCESS" : "FAILURE", (int)v.Data.ExecutionTime.TotalSeconds, v.Data.ExecutionTime.Milliseconds); 
			 			}
					}
		 		}
		 		Console.WriteLine("Total Time: " + (DateTime.Now - startTime));
		 		Console.WriteLine("Finished at: " + DateTime.Now);
		 		Console.WriteLine("--------------------------------------------");
			}
			// Reached only when no exception escaped, after the finally block has printed its
			// totals.
			WriteLine("Build Successful", ConsoleColor.Green);
			Console.WriteLine("--------------------------------------------");
			return 0;
		}
		
		/// <summary>
		/// Pads a name to 60 columns for the summary. A 10-character name gets 50 dots, and names
		/// of 60 or more characters get none.
		/// </summary>
		static String GetDots(String s) {
			int length = 60 - s.Length;
			if (length < 0) {
				return "";
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < length; i++) {
				sb.Append(".");
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Prints the message and stack trace of each exception in the inner-exception chain,
		/// outermost first.
		/// </summary>
		static void PrintException(Exception e){
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine(e.StackTrace);
			if (e.InnerException != null) {
				PrintException(e.InnerException);
			}
		}
		
		static TaskRunner CreateTaskRunnerFor(Quatedex.Build.Model.Project project, Phase phase) {
			TaskRunner taskRunner = new TaskRunner();
		 	// USERPROFILE takes precedence. HOME is used only when USERPROFILE is unset.
		 	String home = Environment.GetEnvironmentVariable("USERPROFILE") == null ? Environment.GetEnvironmentVariable("HOME") : Environment.GetEnvironmentVariable("USERPROFILE");
		 	DirectoryInfo quatedexCache = new DirectoryInfo(home + Path.DirectorySeparatorChar + ".m2" + Path.DirectorySeparatorChar + "quatedex");
		 	// The artifact cache under .m2/quatedex is created on first use.
		 	if (!quatedexCache.Exists) {
		 		quatedexCache.Create();
		 	}
		 	BuildTaskContext buildTaskContext = new BuildTaskContext();
		 	// The context must be initialised with project, phase and cache before being handed to
		 	// the runner's Init.
		 	buildTaskContext.Init(project, phase, quatedexCache);
		 	taskRunner.Init(buildTaskContext);
		 	return taskRunner;
		}
		
		static void WriteLine(String line, ConsoleColor consoleColor){
			// Saves the current colour so it can be restored after the coloured line is written.
			ConsoleColor originalColor = Console.ForegroundColor;
			Console.ForegroundColor = consoleColor;
			Console.WriteLine(line);
			Console.ForegroundColor = originalColor;
		}
		
		/// <summary>
		/// Derives all paths from the project's directory. Sources are read from that directory
		/// itself, while test sources, target, obj and bin sit under it as subdirectories. The
		/// artifact repository is the same home-based .m2/quatedex directory that
		/// CreateTaskRunnerFor creates.
		/// </summary>
		static ProjectInfo CreateProjectInfo(DirectoryInfo baseDirectory) {
			ProjectInfo projectInfo = new ProjectInfo();
			projectInfo.ProjectDirectory = baseDirectory;
			projectInfo.SourceDirectory = baseDirectory;
			projectInfo.TestSourceDirectory = new DirectoryInfo(baseDirectory.FullName + Path.DirectorySeparatorChar + "Test" + Path.DirectorySeparatorChar);
			projectInfo.TargetDirectory = new DirectoryInfo(baseDirectory.FullName + Path.DirectorySeparatorChar + "target" + Path.DirectorySeparatorChar);
			projectInfo.TargetSourceDirectory = new DirectoryInfo(projectInfo.TargetDirectory.FullName + Path.DirectorySeparatorChar + "build-source" + Path.DirectorySeparatorChar);
			projectInfo.TargetTestSourceDirectory = new DirectoryInfo(projectInfo.TargetDirectory.FullName + Path.DirectorySeparatorChar + "build-test-source" + Path.DirectorySeparatorChar);
			projectInfo.BaseIntermediateOutputPath = new DirectoryInfo(baseDirectory.FullName + Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar);
			projectInfo.OutputPath = new DirectoryInfo(baseDirectory.FullName + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar);
			String home = Environment.GetEnvironmentVariable("USERPROFILE") == null ? Environment.GetEnvironmentVariable("HOME") : Environment.GetEnvironmentVariable("USERPROFILE"); 
			DirectoryInfo artifactsBaseDirectory = new DirectoryInfo(home + Path.DirectorySeparatorChar + ".m2" + Path.DirectorySeparatorChar + "quatedex" + Path.DirectorySeparatorChar);
			projectInfo.ArtifactRepositoryDirectory = artifactsBaseDirectory;
			// A set USERPROFILE means Windows. Otherwise the presence of the Mono framework
			// directory means macOS, and anything else is treated as Linux.
			String os = Environment.GetEnvironmentVariable("USERPROFILE") == null ? (new DirectoryInfo("/Library/Frameworks/Mono.framework").Exists ? "darwin" : "linux") : "windows";
			if (os.ToLower().Contains("linux")) {
				projectInfo.Platform = Platform.Linux;
				projectInfo.GlobalAssemblyCacheDirectory = new DirectoryInfo("/usr/lib/mono/gac/");
			} else if (os.ToLower().Contains("darwin")) {
				projectInfo.Platform = Platform.Mac;
				projectInfo.GlobalAssemblyCacheDirectory = new DirectoryInfo("/Library/Frameworks/Mono.framework/Versions/Current/lib/mono/gac/");
			} else if (os.ToLower().Contains("windows")) {
				projectInfo.Platform = Platform.Windows;
				// On Windows the assembly cache is taken from SystemRoot, under assembly and then
				// gac_msil.
				projectInfo.GlobalAssemblyCacheDirectory = new DirectoryInfo(Environment.GetEnvironmentVariable("SystemRoot") + Path.DirectorySeparatorChar + "assembly" + Path.DirectorySeparatorChar + "gac_msil");
			} else {
				projectInfo.Platform = Platform.Null;
			}
			return projectInfo;
		}
		
		/// <summary>
		/// Any name other than compile, test or install maps to Phase.Null.
		/// </summary>
		static Phase GetPhaseFor(String phase) {
			// The comparison is exact and case-sensitive, so "Compile" maps to Phase.Null.
			if (phase.Equals("compile")) {
				return Phase.Compile;
			} else if (phase.Equals("test")) {
				return Phase.Test;
			} else if (phase.Equals("install")) {
				return Phase.Install;
			} else {
				return Phase.Null;
			}
		}

	}
}
