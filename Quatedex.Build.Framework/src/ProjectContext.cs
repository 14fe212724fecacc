using System;
using System.Collections.Generic;
using System.IO;
using java.io;
using java.util;
using org.apache.maven.project.builder;
using org.apache.maven.shared.model;
using org.apache.maven.shared.model.impl;
using Quatedex.Build.Model;
using NGenerics.DataStructures.General;

namespace Quatedex.Build.Framework
{
	/// <summary>
	/// ProjectContext represents the context of the project for which to build.
	/// This could be a single, simple project or
	/// a complex, multi-project project.
	/// </summary>
	public sealed class ProjectContext
	{
		/// <summary>
		/// A graph of ProjectNodes which represents the project to build.
		/// </summary>
		private Graph<ProjectNode> projectGraph;

		/// <summary>
		/// Replaced by the constructor; the field initializer and the constructor both create an
		/// empty list, so either can go without changing behaviour.
		/// </summary>
		private List<ProjectDependency> projectDependencies = new List<ProjectDependency>();

		public ProjectContext ()
		{
			// The argument true makes the graph directed, so edges run from a project to what it
			// depends on or contains.
			projectGraph = new Graph<ProjectNode> (true);
			projectDependencies = new List<ProjectDependency> ();
		}

		/// <summary>
		/// Two edges count as equal when their target projects share artifact id, group id and
		/// version; the source vertex is ignored. A null id on a target project throws.
		/// </summary>
		private static bool ContainsProjectEdge (Edge<ProjectNode> projectEdge, 
		                                         List<Edge<ProjectNode>> projectEdges)
		{
			Project edgeProject = projectEdge.ToVertex.Data.Project;

			foreach (Edge<ProjectNode> e in projectEdges) {
				Project project = e.ToVertex.Data.Project;
				if (edgeProject.ArtifactId.Equals (project.ArtifactId)
				    && edgeProject.GroupId.Equals (project.GroupId)
				    && edgeProject.Version.Equals (project.Version)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reads a project descriptor into a Project and fills in defaults for the type and the
		/// build language when the descriptor omits them.
		/// </summary>
		public static Project GetProjectFor (FileInfo projectFileInfo)
		{
			// Checked first so a missing file reports its full path instead of failing inside the
			// Java stream.
			if (!projectFileInfo.Exists) {
				throw new BuildTaskException ("Project file does not exist: File Name = " + projectFileInfo.FullName);
			}

			List list = new ArrayList ();
			list.add (new QuatedexProjectDomainModel (new FileInputStream (projectFileInfo.FullName)));
			List supportedModelTags = Arrays.asList (
				new object[] { new ArtifactModelContainerFactory (), new IdModelContainerFactory () }
			);
			ModelTransformerContext transformerContext = new ModelTransformerContext (supportedModelTags);
			// The same descriptor list is passed through two transformers built from
			// PomDomainModelFactory, so the result is always a QuatedexProjectDomainModel and the
			// cast holds.
			QuatedexProjectDomainModel domainModel = (QuatedexProjectDomainModel)transformerContext.transform (list, new PomTransformer (new PomDomainModelFactory ()), new PomTransformer (new PomDomainModelFactory ()));

			Project project = domainModel.getProject ();
			
			// A descriptor without packaging is treated as a library.
			if (project.Type == null) {
				project.Type = "dotnet:library";
			}

			if (project.BuildRequirements == null) {
				ProjectBuildRequirements buildRequirements = new ProjectBuildRequirements ();
				buildRequirements.Language = "csharp";
				project.BuildRequirements = buildRequirements;
			}
			
			return project;
		}
		
		/// <summary>
		/// Builds a bare Project from a dependency's coordinates; modules, dependencies and build
		/// requirements stay unset.
		/// </summary>
		public Project CreateProjectFromProjectDependency (ProjectDependency projectDependency)
		{
			Project project = new Project ();
			project.GroupId = projectDependency.GroupId;
			project.ArtifactId = projectDependency.ArtifactId;
			project.Version = projectDependency.Version;
			project.PublicKeyToken = projectDependency.PublicKeyToken;
			project.Type = projectDependency.Type;
			return project;
		}

		/// <summary>
		/// Each project vertex with the nodes of its dependencies, which GetGraphFor joins once
		/// every module is in the graph.
		/// </summary>
		private List<KeyValuePair<Vertex<ProjectNode>, ProjectNode>> dependencyNodes = new List<KeyValuePair<Vertex<ProjectNode>, ProjectNode>> ();

		/// <summary>
		/// Builds the graph of the project and its modules, with an edge from a project of type
		/// "project" to each module and from each project to each dependency: to the module's
		/// vertex where the dependency is a module of this build, else to the dependency's own node.
		/// </summary>
		public Graph<ProjectNode> GetGraphFor (ProjectNode projectNode)
		{
			AddProjectAndProjectDependenciesToContext (projectNode);
			foreach (KeyValuePair<Vertex<ProjectNode>, ProjectNode> dependency in dependencyNodes) {
				Vertex<ProjectNode> vertex = GetVertexFor (dependency.Value.Project);
				AddProjectEdge (dependency.Key, vertex ?? projectGraph.AddVertex (dependency.Value));
			}
			return projectGraph;
		}

		/// <summary>
		/// The vertex whose project has the same group id, artifact id and version, or null.
		/// </summary>
		private Vertex<ProjectNode> GetVertexFor (Project project)
		{
			foreach (Vertex<ProjectNode> vertex in projectGraph.Vertices) {
				Project vertexProject = vertex.Data.Project;
				if (String.Equals (vertexProject.ArtifactId, project.ArtifactId)
				    && String.Equals (vertexProject.GroupId, project.GroupId)
				    && String.Equals (vertexProject.Version, project.Version)) {
					return vertex;
				}
			}
			return null;
		}

		private void AddProjectEdge (Vertex<ProjectNode> fromVertex, Vertex<ProjectNode> toVertex)
		{
			Edge<ProjectNode> edge = new Edge<ProjectNode> (fromVertex, toVertex, true);
			if (!ContainsProjectEdge (edge, fromVertex.EmanatingEdges)) {
				projectGraph.AddEdge (edge);
			}
		}

		/// <summary>
		/// Recursive: a project of type "project" pulls in each module's descriptor and adds it
		/// too. A module cycle would recurse without end.
		/// </summary>
		private Vertex<ProjectNode> AddProjectAndProjectDependenciesToContext (ProjectNode projectNode)
		{		
			Vertex<ProjectNode> vertex = projectGraph.AddVertex (projectNode);

			Project project = projectNode.Project;
			if (project.Dependencies != null) {			
				foreach (ProjectDependency projectDependency in project.Dependencies) {
					ProjectNode node = new ProjectNode (CreateProjectFromProjectDependency (projectDependency),
					                                    null);
					node.IsProject = false;
					dependencyNodes.Add (new KeyValuePair<Vertex<ProjectNode>, ProjectNode> (vertex, node));
				}
			}

			// Type is never null here for projects read through GetProjectFor, which defaults it.
			if (project.Type.Equals ("project")) {
				foreach (string moduleName in project.Modules) {
					// Module paths resolve against the folder of the parent descriptor.
					FileInfo fileInfo = new FileInfo (projectNode.FileInfo.DirectoryName +
						Path.DirectorySeparatorChar + moduleName +
						Path.DirectorySeparatorChar + "pom.xml");
					ProjectNode node = new ProjectNode (GetProjectFor (fileInfo), fileInfo);
					AddProjectEdge (vertex, AddProjectAndProjectDependenciesToContext (node));
				}
			}
			return vertex;
		}
	}
}
