using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NUnit.Framework;
using Quatedex.Build.Framework;
using Quatedex.Build.Framework.Test;
using Quatedex.Build.Model;

namespace Quatedex.Build.BuildTask.Compiler.Test
{
	/// <summary>
	/// Tests for JavaCompileBuildTask, reached through a TaskRunner set up as QuatedexMain sets one
	/// up, for projects whose build language is java.
	/// </summary>
	[TestFixture]
	public class JavaCompileBuildTaskTest : BdnTestBase
	{
		private DirectoryInfo repository;

		[SetUp]
		public void PlaceThePlugIn()
		{
			// BuildTaskContext loads the plug-in from the folder named cache beside the folder that
			// holds Quatedex.Build.Framework, as bdn does from build/cache.
			var framework = new FileInfo(typeof(TaskRunner).Assembly.Location);
			var cache = Directory.CreateDirectory(Path.Combine(framework.Directory.Parent.FullName, "cache"));
			File.Copy(Path.Combine(Launcher.Root, "build", "cache", "Quatedex.Build.BuildTask.Compiler.dll"),
				Path.Combine(cache.FullName, "Quatedex.Build.BuildTask.Compiler.dll"), true);
			repository = Directory.CreateDirectory(Path.Combine(work.FullName, "repository"));
		}

		private string Compile(string folder, string artifactId, params ProjectDependency[] dependencies)
		{
			var project = new Project();
			project.GroupId = "org.example";
			project.ArtifactId = artifactId;
			project.Version = "1.0";
			project.Type = "jar";
			project.Dependencies = dependencies;
			project.BuildRequirements = new ProjectBuildRequirements();
			project.BuildRequirements.Language = "java";

			var buildTaskContext = new BuildTaskContext();
			buildTaskContext.Init(project, Phase.Compile, repository);
			var taskRunner = new TaskRunner();
			taskRunner.Init(buildTaskContext);

			var projectInfo = new ProjectInfo();
			projectInfo.ProjectDirectory = new DirectoryInfo(folder);
			projectInfo.SourceDirectory = new DirectoryInfo(folder);
			projectInfo.TestSourceDirectory = new DirectoryInfo(Path.Combine(folder, "Test") + "/");
			projectInfo.TargetDirectory = new DirectoryInfo(Path.Combine(folder, "target") + "/");
			projectInfo.TargetSourceDirectory = new DirectoryInfo(Path.Combine(folder, "target", "build-source") + "/");
			projectInfo.ArtifactRepositoryDirectory = repository;

			// javac's relative paths resolve against the working folder.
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
			return Path.Combine(folder, "target", artifactId + ".jar");
		}

		private static string[] Entries(string jar)
		{
			using (ZipArchive archive = ZipFile.OpenRead(jar))
			{
				return archive.Entries.Select(e => e.FullName).ToArray();
			}
		}

		[Test]
		public void SourcesAreCompiledAndPackedAgainstTheDependencyJars()
		{
			string words = Folder("words");
			File.WriteAllText(Path.Combine(words, "Words.java"), "package org.example; public class Words { public static String hello() { return new Punct().end(\"Hello\"); } }");
			File.WriteAllText(Path.Combine(words, "Punct.java"), "package org.example; public class Punct { public String end(String s) { return s + \"!\"; } }");

			string wordsJar = Compile(words, "Words");
			Assert.That(Entries(wordsJar), Is.SupersetOf(new[] { "org/example/Words.class", "org/example/Punct.class" }));

			string installed = Directory.CreateDirectory(Path.Combine(repository.FullName, "org/example/Words/1.0")).FullName;
			File.Copy(wordsJar, Path.Combine(installed, "Words.jar"));
			string greeter = Folder("greeter");
			File.WriteAllText(Path.Combine(greeter, "Greeter.java"), "public class Greeter { String greet() { return org.example.Words.hello(); } }");
			var dependency = new ProjectDependency();
			dependency.GroupId = "org.example";
			dependency.ArtifactId = "Words";
			dependency.Version = "1.0";

			Assert.That(Entries(Compile(greeter, "Greeter", dependency)), Contains.Item("Greeter.class"));
		}
	}
}
