/*
 * Builds and installs a task library named Stamps with bdn, then declares its goals on a Greeter
 * project and runs the compile phase in this process. Each task writes NAME.txt holding the
 * artifact id into the project folder, so a file's presence shows which goals ran. Early is bound
 * to compile, and Late to install and publish, so after the compile run only Early.txt exists. A
 * BuildTaskContext made for Phase.Deploy then holds one publish task.
 */
using System.IO;
using NUnit.Framework;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Tests for the custom build tasks that a project declares: BuildTaskContext loads them from
	/// the artifact repository and TaskRunner runs each in its phase.
	/// </summary>
	[TestFixture]
	public class BuildTaskContextTest : BdnTestBase
	{
		[Test]
		public void DeclaredTasksRunInTheirPhaseOnly()
		{
			// The task assembly is built and installed by bdn, against Quatedex.Build.Framework from
			// the repository.
			string framework = Directory.CreateDirectory(Path.Combine(Repository.FullName, "Quatedex/Build/Quatedex.Build.Framework/0.5")).FullName;
			// Copies the framework executable from the root's build/bin into the repository under
			// Quatedex/Build/Quatedex.Build.Framework/0.5, where the Stamps pom's dependency
			// points.
			File.Copy(Path.Combine(Launcher.Root, "build", "bin", "Quatedex.Build.Framework.exe"), Path.Combine(framework, "Quatedex.Build.Framework.exe"));
			string tasks = Folder("tasks");
			File.WriteAllText(Path.Combine(tasks, "pom.xml"),
				"<project><modelVersion>4.0.0</modelVersion><groupId>org.example</groupId><artifactId>Stamps</artifactId><version>1.0</version>" +
				"<packaging>dotnet:library</packaging><dependencies><dependency><groupId>Quatedex.Build</groupId>" +
				"<artifactId>Quatedex.Build.Framework</artifactId><version>0.5</version><type>dotnet:exe</type></dependency></dependencies></project>");
			// A template: replacing NAME gives the class name, the goal name and the name of the
			// file the task writes.
			string stamp = "using System.Collections.Generic; using System.IO; using Quatedex.Build.Framework; using Quatedex.Build.Model;" +
				"public class NAMETask : IBuildTask { public void Init(List<ProjectBuildTaskParameter> parameters) { }" +
				"[Goal(Name = \"NAME\")] public void Execute(Project project, ProjectInfo projectInfo) { File.WriteAllText(Path.Combine(projectInfo.ProjectDirectory.FullName, \"NAME.txt\"), project.ArtifactId); } }";
			File.WriteAllText(Path.Combine(tasks, "Early.cs"), stamp.Replace("NAME", "Early"));
			File.WriteAllText(Path.Combine(tasks, "Late.cs"), stamp.Replace("NAME", "Late"));
			string output;
			Assert.That(Bdn(tasks, "install", out output), Is.EqualTo(0));

			var buildTask = new ProjectBuildTask();
			buildTask.GroupId = "org.example";
			buildTask.ArtifactId = "Stamps";
			buildTask.Version = "1.0";
			buildTask.Parameters = new ProjectBuildTaskParameter[0];
			// Late is bound twice, to install and to publish, so the count at the end checks only
			// the publish binding.
			buildTask.Goals = new[] { new ProjectBuildTaskGoal(), new ProjectBuildTaskGoal(), new ProjectBuildTaskGoal() };
			buildTask.Goals[0].Name = "Early";
			buildTask.Goals[0].Phase = "compile";
			buildTask.Goals[1].Name = "Late";
			buildTask.Goals[1].Phase = "install";
			buildTask.Goals[2].Name = "Late";
			buildTask.Goals[2].Phase = "publish";
			Project project = NewProject("Greeter", "dotnet:library", "csharp");
			project.BuildTasks = new[] { buildTask };
			string greeter = Folder("greeter");

			// Only the compile phase runs, so Early writes its file and Late, bound to later
			// phases, must not.
			RunCompilePhase(project, greeter);
			Assert.That(File.ReadAllText(Path.Combine(greeter, "Early.txt")), Is.EqualTo("Greeter"));
			Assert.That(File.Exists(Path.Combine(greeter, "Late.txt")), Is.False);

			// A context for the last phase holds the goal bound to publish.
			var context = new BuildTaskContext();
			// Init takes the phase to run up to; with Deploy the context reaches far enough to
			// collect the goal bound to publish.
			context.Init(project, Phase.Deploy, Repository);
			Assert.That(context.PublishPhaseBuildTasks, Has.Count.EqualTo(1));
		}
	}
}
