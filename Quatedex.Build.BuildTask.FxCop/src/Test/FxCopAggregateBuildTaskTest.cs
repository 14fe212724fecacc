/*
 * Builds a parent with modules A and B, each a one-class library, compiles it with bdn, then runs
 * the FxCop:aggregate goal from the parent folder. Each module's target must hold an Output report
 * that names its dll, and the parent's target must hold both module dlls.
 */
using System.IO;
using NUnit.Framework;
using Quatedex.Build.Framework.Test;

namespace Quatedex.Build.BuildTask.FxCop.Test
{
	/// <summary>
	/// Tests for the FxCop plug-in's aggregate goal, through bdn FxCop:aggregate and the FxCopCmd
	/// stand-in.
	/// </summary>
	[TestFixture]
	public class FxCopAggregateBuildTaskTest : BdnTestBase
	{
		[Test]
		public void AggregateAnalysesEachModuleAndGathersTheArtifacts()
		{
			string parent = Folder("pair");
			WritePom(parent, "Pair", "project", "<module>A</module><module>B</module>");
			foreach (string module in new[] { "A", "B" })
			{
				string folder = Folder("pair/" + module);
				WritePom(folder, "Mod" + module, "dotnet:library", "");
				File.WriteAllText(Path.Combine(folder, "Thing.cs"), "public class Thing" + module + " { }");
			}

			string output;
			// Compiles first, so each module has its dll in target before the aggregate goal runs.
			Assert.That(Bdn(parent, "compile", out output), Is.EqualTo(0));
			Assert.That(Bdn(parent, "FxCop:aggregate", out output), Is.EqualTo(0));
			Assert.That(output, Does.Contain("Build Successful"));
			foreach (string module in new[] { "A", "B" })
			{
				// Report names follow Output-ArtifactId.xml, so module A's report is
				// Output-ModA.xml and must mention ModA.dll.
				Assert.That(File.ReadAllText(Path.Combine(parent, module, "target", "Output-Mod" + module + ".xml")), Does.Contain("Mod" + module + ".dll"));
				Assert.That(File.Exists(Path.Combine(parent, "target", "Mod" + module + ".dll")), Is.True);
			}
		}
	}
}
