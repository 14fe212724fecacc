using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Runs one of the root's launchers (bdn, blydan) in a folder, as a user would, and keeps what
	/// it prints.
	/// </summary>
	public static class Launcher
	{
		public static string Root
		{
			get
			{
				var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				while (!File.Exists(Path.Combine(dir.FullName, "bdn")))
				{
					dir = dir.Parent;
				}
				return dir.FullName;
			}
		}

		/// <summary>Returns the exit code; output holds stdout and stderr.</summary>
		public static int Run(string launcher, string folder, IDictionary<string, string> environment, out string output, params string[] args)
		{
			var startInfo = new ProcessStartInfo("bash", "\"" + Path.Combine(Root, launcher) + "\" " + string.Join(" ", args));
			startInfo.WorkingDirectory = folder;
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.EnvironmentVariables.Remove("USERPROFILE");
			foreach (KeyValuePair<string, string> variable in environment)
			{
				startInfo.EnvironmentVariables[variable.Key] = variable.Value;
			}
			using (Process process = Process.Start(startInfo))
			{
				var error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd() + error.Result;
				process.WaitForExit();
				Console.WriteLine(output);
				return process.ExitCode;
			}
		}
	}

	/// <summary>
	/// Base of the tests that run bdn (QuatedexMain) through the root's bdn launcher in folders of their own,
	/// with HOME, and so the artifact repository HOME/.m2/quatedex, private to each test.
	/// </summary>
	public abstract class BdnTestBase
	{
		protected DirectoryInfo work;
		protected Dictionary<string, string> environment;

		[SetUp]
		public void Setup()
		{
			work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bdn-test-" + Guid.NewGuid().ToString("N")));
			string packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES") ??
				Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".nuget", "packages");
			environment = new Dictionary<string, string> {
				{ "HOME", Path.Combine(work.FullName, "home") },
				{ "NUGET_PACKAGES", packages },
			};
		}

		[TearDown]
		public void TearDown()
		{
			work.Delete(true);
		}

		protected string Folder(string name)
		{
			return Directory.CreateDirectory(Path.Combine(work.FullName, name)).FullName;
		}

		protected static void WritePom(string folder, string artifactId, string packaging, string modules, params string[] dependencies)
		{
			string dependencyElements = "";
			foreach (string dependency in dependencies)
			{
				dependencyElements += "<dependency><groupId>org.example</groupId><artifactId>" + dependency +
					"</artifactId><version>1.0</version><type>dotnet:library</type></dependency>";
			}
			File.WriteAllText(Path.Combine(folder, "pom.xml"),
				"<project xmlns=\"http://maven.apache.org/POM/4.0.0\"><modelVersion>4.0.0</modelVersion>" +
				"<groupId>org.example</groupId><artifactId>" + artifactId + "</artifactId><version>1.0</version>" +
				"<packaging>" + packaging + "</packaging><modules>" + modules + "</modules>" +
				"<dependencies>" + dependencyElements + "</dependencies></project>");
		}

		/// <summary>The artifact repository that bdn uses with this HOME.</summary>
		protected DirectoryInfo Repository
		{
			get { return Directory.CreateDirectory(Path.Combine(environment["HOME"], ".m2", "quatedex")); }
		}

		/// <summary>
		/// Runs the compile phase in this process, through a BuildTaskContext and a TaskRunner set
		/// up as QuatedexMain sets them up, in the project's folder, as bdn runs in it.
		/// </summary>
		protected void RunCompilePhase(Project project, string folder)
		{
			// BuildTaskContext loads the plug-ins from the folder named cache beside the folder that
			// holds Quatedex.Build.Framework, as bdn does from build/cache.
			var framework = new FileInfo(typeof(TaskRunner).Assembly.Location);
			var cache = Directory.CreateDirectory(Path.Combine(framework.Directory.Parent.FullName, "cache"));
			File.Copy(Path.Combine(Launcher.Root, "build", "cache", "Quatedex.Build.BuildTask.Compiler.dll"),
				Path.Combine(cache.FullName, "Quatedex.Build.BuildTask.Compiler.dll"), true);

			var buildTaskContext = new BuildTaskContext();
			buildTaskContext.Init(project, Phase.Compile, Repository);
			var taskRunner = new TaskRunner();
			taskRunner.Init(buildTaskContext);

			var projectInfo = new ProjectInfo();
			projectInfo.ProjectDirectory = new DirectoryInfo(folder);
			projectInfo.SourceDirectory = new DirectoryInfo(folder);
			projectInfo.TestSourceDirectory = new DirectoryInfo(Path.Combine(folder, "Test") + "/");
			projectInfo.TargetDirectory = new DirectoryInfo(Path.Combine(folder, "target") + "/");
			projectInfo.TargetSourceDirectory = new DirectoryInfo(Path.Combine(folder, "target", "build-source") + "/");
			projectInfo.ArtifactRepositoryDirectory = Repository;

			string previous = Environment.CurrentDirectory;
			Environment.CurrentDirectory = folder;
			try
			{
				taskRunner.RunBuildTasksUpToPhase("compile", project, projectInfo);
			}
			finally
			{
				Environment.CurrentDirectory = previous;
			}
		}

		protected static Project NewProject(string artifactId, string type, string language)
		{
			var project = new Project();
			project.GroupId = "org.example";
			project.ArtifactId = artifactId;
			project.Version = "1.0";
			project.Type = type;
			project.BuildRequirements = new ProjectBuildRequirements();
			project.BuildRequirements.Language = language;
			return project;
		}

		protected int Bdn(string folder, string argument, out string output)
		{
			return Launcher.Run("bdn", folder, environment, out output, argument);
		}
	}
}
