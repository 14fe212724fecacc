/*
 * Each test writes project.xml files and C# sources into scratch folders, runs the blydan launcher
 * on a phase, and checks its exit code, its captured output and the files it leaves in target or
 * the repository. SetUp must run before each test so that the launcher's environment and the
 * repository field point at that test's profile folder.
 */
using System.IO;
using NUnit.Framework;
using Quatedex.Build.Framework.Test;

namespace Quatedex.Main.Test
{
	/// <summary>
	/// Tests for Blydan (Quatedex.Main), run through the root's blydan launcher with USERPROFILE,
	/// and so the repository USERPROFILE/.quatedex, private to each test.
	/// </summary>
	[TestFixture]
	public class BlydanTest : BdnTestBase
	{
		/// <summary>
		/// Set in SetUp to the .quatedex folder under the profile, where Installed and the
		/// build-task test expect installed artifacts.
		/// </summary>
		private string repository;

		[SetUp]
		public void SetUserProfile()
		{
			environment["USERPROFILE"] = Folder("profile");
			repository = Path.Combine(environment["USERPROFILE"], ".quatedex");
		}

		/// <summary>
		/// A null type leaves out the Type element; more is inserted unescaped just before
		/// &lt;/Project&gt;, so it must be well-formed XML. For example, ("Words", "library", "")
		/// gives GroupId org.example, ArtifactId Words, Version 1.0 and Type library.
		/// </summary>
		private static void WriteProject(string folder, string artifactId, string type, string more)
		{
			File.WriteAllText(Path.Combine(folder, "project.xml"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?><Project><GroupId>org.example</GroupId><ArtifactId>" + artifactId +
				"</ArtifactId><Version>1.0</Version>" + (type == null ? "" : "<Type>" + type + "</Type>") + more + "</Project>");
		}

		/// <summary>
		/// Returns the launcher's exit code; the captured output goes to output.
		/// </summary>
		private int Blydan(string folder, out string output, params string[] args)
		{
			return Launcher.Run("blydan", folder, environment, out output, args);
		}

		private string Installed(string artifactId)
		{
			// Every project written here has version 1.0 and group org.example, so Words resolves
			// to profile/.quatedex/Words/1.0__org.example/Words.dll.
			return Path.Combine(repository, artifactId, "1.0__org.example", artifactId + ".dll");
		}

		[Test]
		public void InstallCompilesTheLibraryAndCopiesItToTheRepository()
		{
			string folder = Folder("words");
			WriteProject(folder, "Words", "library", "");
			File.WriteAllText(Path.Combine(folder, "Words.cs"), "public class Words { }");

			string output;
			Assert.That(Blydan(folder, out output, "install"), Is.EqualTo(0));
			Assert.That(File.Exists(Path.Combine(folder, "target", "Words.dll")), Is.True);
			Assert.That(File.Exists(Installed("Words")), Is.True);

			// The unbalanced brace sits beside the valid Words.cs, so one bad source file is
			// enough for exit code 1.
			File.WriteAllText(Path.Combine(folder, "Broken.cs"), "public class Broken {");
			Assert.That(Blydan(folder, out output, "install"), Is.EqualTo(1));
			Assert.That(output, Does.Contain("Compile failed."));
		}

		[Test]
		public void EachModuleIsBuiltAgainstTheModulesInstalledBeforeIt()
		{
			string parent = Folder("suite");
			WriteProject(parent, "Suite", "project", "<Modules><string>Words</string><string>Greeter</string></Modules>");
			string words = Folder("suite/Words");
			WriteProject(words, "Words", "library", "");
			File.WriteAllText(Path.Combine(words, "Words.cs"), "public class Words { public static string Hello = \"Hello\"; }");
			string greeter = Folder("suite/Greeter");
			// Greeter compiles only if Words is already in the repository, so this checks that
			// modules are installed in their Modules order.
			WriteProject(greeter, "Greeter", null,
				"<Dependencies><ProjectDependency><GroupId>org.example</GroupId><ArtifactId>Words</ArtifactId><Version>1.0</Version></ProjectDependency></Dependencies>");
			File.WriteAllText(Path.Combine(greeter, "Greeter.cs"), "public class Greeter { public string Greet() { return Words.Hello; } }");

			string output;
			Assert.That(Blydan(parent, out output, "install"), Is.EqualTo(0));
			Assert.That(File.Exists(Installed("Greeter")), Is.True);
		}

		[Test]
		public void ABuildTaskFromTheRepositoryRunsBeforeTheCompile()
		{
			// The build task's own project references Quatedex.Main and Quatedex.Build.Framework
			// from the repository, and Blydan installs it there.
			foreach (string assembly in new[] { "Quatedex.Main", "Quatedex.Build.Framework" })
			{
				// The folder name 0.5__Quatedex matches the version 0.5 and group Quatedex that
				// Banner's dependencies ask for.
				string folder = Directory.CreateDirectory(Path.Combine(repository, assembly, "0.5__Quatedex")).FullName;
				File.Copy(Path.Combine(Launcher.Root, "build", "blydan", assembly + ".exe"), Path.Combine(folder, assembly + ".exe"));
			}
			string banner = Folder("banner");
			WriteProject(banner, "Banner", "library", "<Dependencies>" +
				"<ProjectDependency><GroupId>Quatedex</GroupId><ArtifactId>Quatedex.Main</ArtifactId><Version>0.5</Version><Type>exe</Type></ProjectDependency>" +
				"<ProjectDependency><GroupId>Quatedex</GroupId><ArtifactId>Quatedex.Build.Framework</ArtifactId><Version>0.5</Version><Type>exe</Type></ProjectDependency>" +
				"</Dependencies>");
			File.WriteAllText(Path.Combine(banner, "BannerTask.cs"),
				"using System; using System.IO; using Quatedex.Build.Framework; using Quatedex.Build.Model;" +
				"public class BannerTask : Quatedex.Main.BuildTask { [Goal(Name = \"banner\")] public void Execute(Project project, DirectoryInfo basedir) { Console.WriteLine(\"Banner for \" + project.ArtifactId); } }");
			string output;
			Assert.That(Blydan(banner, out output, "install"), Is.EqualTo(0));

			// Each module of a suite declares the build task, which runs once for each.
			string suite = Folder("suite");
			WriteProject(suite, "Suite", "project", "<Modules><string>Greeter</string><string>Farewell</string></Modules>");
			foreach (string module in new[] { "Greeter", "Farewell" })
			{
				string folder = Folder("suite/" + module);
				WriteProject(folder, module, "library", "<BuildTasks><ProjectBuildTask><GroupId>org.example</GroupId><ArtifactId>Banner</ArtifactId><Version>1.0</Version>" +
					"<Goals><ProjectBuildTaskGoal><Name>banner</Name><Phase>compile</Phase></ProjectBuildTaskGoal></Goals></ProjectBuildTask></BuildTasks>");
				File.WriteAllText(Path.Combine(folder, module + ".cs"), "public class " + module + " { }");
			}

			Assert.That(Blydan(suite, out output, "compile"), Is.EqualTo(0));
			// A missing csc line makes the right-hand IndexOf -1, so this fails unless the banner
			// appears and comes before the first compiler command line.
			Assert.That(output.IndexOf("Banner for Greeter"), Is.GreaterThanOrEqualTo(0).And.LessThan(output.IndexOf("Command Line = csc")));
			// Exactly one matching line shows that the task ran once for Farewell and was not
			// repeated for it.
			Assert.That(output.Split('\n'), Has.Exactly(1).Contains("Banner for Farewell"));
		}

		[Test]
		public void NoArgumentGivesTheUsage()
		{
			string output;
			// With no phase argument the launcher exits with 1 and prints the usage.
			Assert.That(Blydan(Folder("empty"), out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("You must specify 'compile' or 'install' as the phase"));
		}
	}
}
