// Stand-in for NGenerics' Graph<T>, Vertex<T> and Edge<T> (NuGet does not serve NGenerics): only
// the members that Quatedex calls, for directed graphs. The cycle check and the topological sort
// are handed to QuikGraph.
using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph;
using QuikGraph.Algorithms;

namespace NGenerics.DataStructures.General
{
	public class Vertex<T>
	{
		private readonly List<Edge<T>> emanatingEdges = new List<Edge<T>>();

		public Vertex(T data)
		{
			Data = data;
		}

		public T Data { get; set; }

		/// <summary>The edges that start at this vertex.</summary>
		public List<Edge<T>> EmanatingEdges
		{
			get { return emanatingEdges; }
		}
	}

	public class Edge<T> : IEdge<Vertex<T>>
	{
		public Edge(Vertex<T> fromVertex, Vertex<T> toVertex, bool isDirected)
		{
			if (!isDirected)
			{
				throw new NotSupportedException("This stand-in holds directed edges only.");
			}
			FromVertex = fromVertex;
			ToVertex = toVertex;
		}

		public Vertex<T> FromVertex { get; private set; }

		public Vertex<T> ToVertex { get; private set; }

		Vertex<T> IEdge<Vertex<T>>.Source
		{
			get { return FromVertex; }
		}

		Vertex<T> IEdge<Vertex<T>>.Target
		{
			get { return ToVertex; }
		}
	}

	public class Graph<T>
	{
		private readonly AdjacencyGraph<Vertex<T>, Edge<T>> graph = new AdjacencyGraph<Vertex<T>, Edge<T>>();

		public Graph(bool isDirected)
		{
			if (!isDirected)
			{
				throw new NotSupportedException("This stand-in holds directed graphs only.");
			}
		}

		public ICollection<Vertex<T>> Vertices
		{
			get { return graph.Vertices.ToList(); }
		}

		public Vertex<T> AddVertex(T data)
		{
			var vertex = new Vertex<T>(data);
			graph.AddVertex(vertex);
			return vertex;
		}

		public void AddEdge(Edge<T> edge)
		{
			graph.AddEdge(edge);
			edge.FromVertex.EmanatingEdges.Add(edge);
		}

		public bool IsCyclic()
		{
			return !graph.IsDirectedAcyclicGraph();
		}

		/// <summary>
		/// Every vertex comes before the vertices that its edges lead to.
		/// </summary>
		public IList<Vertex<T>> TopologicalSort()
		{
			return graph.TopologicalSort().ToList();
		}
	}
}
