using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Tests for bdn (QuatedexMain), run through the root's bdn launcher in folders of their own,
	/// with HOME, and so the artifact repository HOME/.m2/quatedex, private to each test.
	/// </summary>
	[TestFixture]
	public class QuatedexMainTest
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

		protected int Bdn(string folder, string argument, out string output)
		{
			return Launcher.Run("bdn", folder, environment, out output, argument);
		}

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
			WritePom(parent, "Suite", "project", "<module>Second</module><module>First</module>");
			WritePom(Folder("suite/Second"), "Second", "dotnet:library", "", "First");
			WritePom(Folder("suite/First"), "First", "dotnet:library", "");

			string output;
			Assert.That(Bdn(parent, "compile", out output), Is.EqualTo(0));
			string order = output.Substring(output.IndexOf("Build Order:"));
			Assert.That(order.IndexOf("   First"), Is.LessThan(order.IndexOf("   Second")));
		}

		[Test]
		public void ModuleCycleStopsTheBuild()
		{
			string parent = Folder("cycle");
			WritePom(parent, "Cycle", "project", "<module>A</module><module>B</module>");
			WritePom(Folder("cycle/A"), "A", "dotnet:library", "", "B");
			WritePom(Folder("cycle/B"), "B", "dotnet:library", "", "A");

			string output;
			Assert.That(Bdn(parent, "compile", out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("Detected Cycle in Project Build"));
			Assert.That(output, Does.Contain("Build Failed"));
		}

		[Test]
		public void NoArgumentGivesTheUsage()
		{
			string output;
			Assert.That(Launcher.Run("bdn", Folder("empty"), environment, out output), Is.EqualTo(1));
			Assert.That(output, Does.Contain("You must specify 'compile' or 'install' as the phase"));
		}
	}
}
