/*
 * Runs bdn install on a parent whose Greeter module depends on Words and holds an NUnit test. It
 * checks that the output reports the tests as passed and that both dlls are installed in the
 * artifact repository under HOME.
 */
using System.IO;
using NUnit.Framework;
using Quatedex.Build.Framework.Test;

namespace Quatedex.Build.BuildTask.Installer.Test
{
	/// <summary>
	/// Tests for the Installer plug-in, through bdn install.
	/// </summary>
	[TestFixture]
	public class InstallFileBuildTaskTest : BdnTestBase
	{
		private string Artifact(string artifactId)
		{
			// The repository lies under the test's private HOME, with org/example, the artifact id
			// and version 1.0 as folders, for example org/example/Words/1.0/Words.dll.
			return Path.Combine(work.FullName, "home/.m2/quatedex/org/example", artifactId, "1.0", artifactId + ".dll");
		}

		[Test]
		public void InstallBuildsTestsAndInstallsEachModuleAgainstTheOneItDependsOn()
		{
			string parent = Folder("suite");
			// Greeter is listed before Words, so a successful build shows that modules are built
			// in dependency order rather than in listed order.
			WritePom(parent, "Suite", "project", "<module>Greeter</module><module>Words</module>");
			string words = Folder("suite/Words");
			WritePom(words, "Words", "dotnet:library", "");
			File.WriteAllText(Path.Combine(words, "Words.cs"), "public class Words { public static string Hello = \"Hello\"; }");
			string greeter = Folder("suite/Greeter");
			// The extra argument adds a dotnet:library dependency on org.example Words version
			// 1.0.
			WritePom(greeter, "Greeter", "dotnet:library", "", "Words");
			File.WriteAllText(Path.Combine(greeter, "Greeter.cs"), "public class Greeter { public string Greet() { return Words.Hello; } }");
			File.WriteAllText(Path.Combine(Folder("suite/Greeter/Test"), "GreeterTest.cs"),
				"using NUnit.Framework; [TestFixture] public class GreeterTest { [Test] public void Greets() { Assert.That(new Greeter().Greet(), Is.EqualTo(Words.Hello)); } }");

			string output;
			Assert.That(Bdn(parent, "install", out output), Is.EqualTo(0));
			Assert.That(output, Does.Contain("Overall result: Passed"));
			Assert.That(File.Exists(Artifact("Words")), Is.True);
			Assert.That(File.Exists(Artifact("Greeter")), Is.True);
		}
	}
}
