/*
 * Runs bdn test on one library whose test compares Greet's result with a word put into the source
 * in place of EXPECTED. With Hello the test passes, and bdn exits with 0 and prints Build
 * Successful. With Bye the test fails, and bdn exits with 1 and prints Build Failed.
 */
using System.IO;
using NUnit.Framework;
using Quatedex.Build.Framework.Test;

namespace Quatedex.Build.BuildTask.NUnit.Test
{
	/// <summary>
	/// Tests for the NUnit plug-in, through bdn test.
	/// </summary>
	[TestFixture]
	public class NUnitTestBuildTaskTest : BdnTestBase
	{
		[Test]
		public void PassingTestsSucceedAndAFailingTestFailsTheBuild()
		{
			string folder = Folder("greeter");
			WritePom(folder, "Greeter", "dotnet:library", "");
			File.WriteAllText(Path.Combine(folder, "Greeter.cs"), "public class Greeter { public string Greet() { return \"Hello\"; } }");
			string test = Path.Combine(Folder("greeter/Test"), "GreeterTest.cs");
			string testSource = "using NUnit.Framework; [TestFixture] public class GreeterTest { [Test] public void Greets() { Assert.That(new Greeter().Greet(), Is.EqualTo(\"EXPECTED\")); } }";
			File.WriteAllText(test, testSource.Replace("EXPECTED", "Hello"));

			string output;
			Assert.That(Bdn(folder, "test", out output), Is.EqualTo(0));
			Assert.That(output, Does.Contain("Overall result: Passed"));
			Assert.That(output, Does.Contain("Build Successful"));

			// Rewrites the same test file in place, so the second run compiles and runs the
			// failing expectation.
			File.WriteAllText(test, testSource.Replace("EXPECTED", "Bye"));
			Assert.That(Bdn(folder, "test", out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("Overall result: Failed"));
			Assert.That(output, Does.Contain("Build Failed"));
		}
	}
}
