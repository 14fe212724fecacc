/*
 * Runs bdn as a user would and checks the phases end to end. Compile makes target/Greeter.dll and
 * clean removes target. Modules listed out of order are built dependency first. A cycle between
 * two modules fails the build, as does a goal that is unrecognized or is a non-aggregate goal run
 * standalone. Running with no argument prints the usage and exits with 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Tests for bdn (QuatedexMain): the phases, the build order and the usage message.
	/// </summary>
	[TestFixture]
	public class QuatedexMainTest : BdnTestBase
	{
		[Test]
		public void CompileBuildsTheArtifactAndCleanRemovesTarget()
		{
			string folder = Folder("greeter");
			WritePom(folder, "Greeter", "dotnet:library", "");
			File.WriteAllText(Path.Combine(folder, "Greeter.cs"), "public class Greeter { public string Greet() { return \"Hello\"; } }");

			string output;
			Assert.That(Bdn(folder, "compile", out output), Is.EqualTo(0));
			Assert.That(output, Does.Contain("Build Successful"));
			Assert.That(File.Exists(Path.Combine(folder, "target", "Greeter.dll")), Is.True);

			Assert.That(Bdn(folder, "clean", out output), Is.EqualTo(0));
			Assert.That(Directory.Exists(Path.Combine(folder, "target")), Is.False);
		}

		[Test]
		public void BuildOrderPutsADependencyBeforeItsDependent()
		{
			string parent = Folder("suite");
			// Second is listed first but depends on First, so the printed order must reverse the
			// listed order.
			WritePom(parent, "Suite", "project", "<module>Second</module><module>First</module>");
			WritePom(Folder("suite/Second"), "Second", "dotnet:library", "", "First");
			WritePom(Folder("suite/First"), "First", "dotnet:library", "");

			string output;
			Assert.That(Bdn(parent, "compile", out output), Is.EqualTo(0));
			// The search starts at the Build Order: heading so that earlier mentions of the names
			// do not count; each project there is indented by three spaces.
			string order = output.Substring(output.IndexOf("Build Order:"));
			Assert.That(order.IndexOf("   First"), Is.LessThan(order.IndexOf("   Second")));
		}

		[Test]
		public void ModuleCycleStopsTheBuild()
		{
			string parent = Folder("cycle");
			WritePom(parent, "Cycle", "project", "<module>A</module><module>B</module>");
			WritePom(Folder("cycle/A"), "A", "dotnet:library", "", "B");
			// A depends on B and B on A, so no build order exists and bdn must stop with exit code
			// 1.
			WritePom(Folder("cycle/B"), "B", "dotnet:library", "", "A");

			string output;
			Assert.That(Bdn(parent, "compile", out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("Detected Cycle in Project Build"));
			Assert.That(output, Does.Contain("Build Failed"));
		}

		[Test]
		public void UnrecognizedOrNonAggregateStandaloneGoalFailsTheBuild()
		{
			string folder = Folder("lib");
			WritePom(folder, "Lib", "dotnet:library", "");

			string output;
			Assert.That(Bdn(folder, "a:b:c", out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("Unrecognized Command."));
			Assert.That(output, Does.Contain("Build Failed"));

			// FxCop:fxcop is a plug-in goal that is not an aggregate, so running it standalone
			// fails the build.
			Assert.That(Bdn(folder, "FxCop:fxcop", out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("Build Failed"));
		}

		[Test]
		public void NoArgumentGivesTheUsage()
		{
			string output;
			// Calls Launcher.Run directly because Bdn always passes one argument, and this test
			// needs none.
			Assert.That(Launcher.Run("bdn", Folder("empty"), environment, out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("You must specify 'compile' or 'install' as the phase"));
		}
	}
}
