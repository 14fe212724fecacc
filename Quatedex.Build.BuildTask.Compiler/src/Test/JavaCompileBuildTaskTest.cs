/*
 * Compiles Java sources in this process through the compile phase and checks the jar that lands in
 * target. Three projects are built. The first has two classes. The second calls the first through
 * its jar, installed in the artifact repository and declared as a dependency. The third's source
 * does not compile. Compile builds the Project with NewProject, runs RunCompilePhase in the given
 * folder and returns where the jar should be, while Entries lists the names inside a jar.
 */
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
		private string Compile(string folder, string artifactId, params ProjectDependency[] dependencies)
		{
			Project project = NewProject(artifactId, "jar", "java");
			project.Dependencies = dependencies;
			RunCompilePhase(project, folder);
			// Returns only the expected path; callers check whether the file exists or open it
			// with Entries.
			return Path.Combine(folder, "target", artifactId + ".jar");
		}

		private static string[] Entries(string jar)
		{
			// The using block closes the jar before the names are returned, so the file is free to
			// be copied afterwards.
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

			// The jar is placed under org/example/Words/1.0 in the repository, matching the group,
			// artifact and version of the dependency declared below.
			string installed = Directory.CreateDirectory(Path.Combine(Repository.FullName, "org/example/Words/1.0")).FullName;
			File.Copy(wordsJar, Path.Combine(installed, "Words.jar"));
			string greeter = Folder("greeter");
			File.WriteAllText(Path.Combine(greeter, "Greeter.java"), "public class Greeter { String greet() { return org.example.Words.hello(); } }");
			var dependency = new ProjectDependency();
			dependency.GroupId = "org.example";
			dependency.ArtifactId = "Words";
			dependency.Version = "1.0";

			Assert.That(Entries(Compile(greeter, "Greeter", dependency)), Contains.Item("Greeter.class"));

			string broken = Folder("broken");
			// Assigning a string to an int field fails to compile, so the phase throws
			// BuildTaskException and no Broken.jar may be left in target.
			File.WriteAllText(Path.Combine(broken, "Broken.java"), "public class Broken { int n = \"one\"; }");
			Assert.Throws<BuildTaskException>(() => Compile(broken, "Broken"));
			Assert.That(File.Exists(Path.Combine(broken, "target", "Broken.jar")), Is.False);
		}
	}
}
