/*
 * Checks how ProjectContext reads a pom.xml and joins projects into a graph. The first test reads
 * one pom with a parent section and two dependencies, and checks the defaults filled in for what
 * the pom leaves out. The second writes a parent with two modules, where App depends on Lib and
 * Ext and Lib depends on Ext. It then checks each vertex's outgoing edges, that Ext has no pom of
 * its own, and that the graph has no cycle.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using NGenerics.DataStructures.General;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Tests for ProjectContext: reading pom.xml and joining the project graph.
	/// </summary>
	[TestFixture]
	public class ProjectContextTest : BdnTestBase
	{
		[Test]
		public void GetProjectForReadsThePomAndFillsInDefaults()
		{
			string folder = Folder("lib");
			// This pom has no packaging, modules or build language, so the assertions see the
			// defaults. The parent's group and version are not taken; the project's own
			// org.example and 2.1 are.
			File.WriteAllText(Path.Combine(folder, "pom.xml"),
				"<project xmlns=\"http://maven.apache.org/POM/4.0.0\"><modelVersion>4.0.0</modelVersion>" +
				"<parent><groupId>org.parent</groupId><artifactId>Parent</artifactId><version>9</version></parent>" +
				"<groupId>org.example</groupId><artifactId>Lib</artifactId><version>2.1</version><dependencies>" +
				"<dependency><groupId>org.a</groupId><artifactId>A</artifactId><version>1</version><type>dotnet:exe</type></dependency>" +
				"<dependency><groupId>org.b</groupId><artifactId>B</artifactId><version>2</version></dependency></dependencies></project>");

			Project project = ProjectContext.GetProjectFor(new FileInfo(Path.Combine(folder, "pom.xml")));

			Assert.That(new[] { project.GroupId, project.ArtifactId, project.Version }, Is.EqualTo(new[] { "org.example", "Lib", "2.1" }));
			Assert.That(project.Type, Is.EqualTo("dotnet:library"));
			Assert.That(project.BuildRequirements.Language, Is.EqualTo("csharp"));
			Assert.That(project.Modules, Is.Empty);
			// B declares no type, so its Type joins as nothing and leaves the trailing colon in
			// "org.b:B:2:".
			Assert.That(project.Dependencies.Select(d => d.GroupId + ":" + d.ArtifactId + ":" + d.Version + ":" + d.Type),
				Is.EqualTo(new[] { "org.a:A:1:dotnet:exe", "org.b:B:2:" }));
		}

		[Test]
		public void GraphLeadsFromProjectsToTheirModulesAndDependencies()
		{
			string parent = Folder("suite");
			WritePom(parent, "Suite", "project", "<module>App</module><module>Lib</module>");
			WritePom(Folder("suite/App"), "App", "dotnet:library", "", "Lib", "Ext");
			WritePom(Folder("suite/Lib"), "Lib", "dotnet:library", "", "Ext");
			var pom = new FileInfo(Path.Combine(parent, "pom.xml"));

			Graph<ProjectNode> graph;
			string previous = Environment.CurrentDirectory;
			// The graph is built with the parent as the current directory, as bdn runs in it, and
			// finally restores the earlier directory even when the call throws.
			Environment.CurrentDirectory = parent;
			try
			{
				graph = new ProjectContext().GetGraphFor(new ProjectNode(ProjectContext.GetProjectFor(pom), pom));
			}
			finally
			{
				Environment.CurrentDirectory = previous;
			}

			// Edge targets are sorted so the comparison does not depend on the order in which
			// ProjectContext added them.
			var edges = graph.Vertices.ToDictionary(v => v.Data.Project.ArtifactId,
				v => v.EmanatingEdges.Select(e => e.ToVertex.Data.Project.ArtifactId).OrderBy(n => n).ToArray());
			Assert.That(edges["Suite"], Is.EqualTo(new[] { "App", "Lib" }));
			Assert.That(edges["App"], Is.EqualTo(new[] { "Ext", "Lib" }));
			Assert.That(edges["Lib"], Is.EqualTo(new[] { "Ext" }));
			Assert.That(edges["Ext"], Is.Empty);
			// Ext is only a dependency with no module folder, so it is a vertex that is not a
			// project and has no pom file.
			ProjectNode ext = graph.Vertices.Single(v => v.Data.Project.ArtifactId == "Ext").Data;
			Assert.That(ext.IsProject, Is.False);
			Assert.That(ext.FileInfo, Is.Null);
			Assert.That(graph.IsCyclic(), Is.False);
		}
	}
}
