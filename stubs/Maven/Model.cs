// Stand-in for the Maven model classes that Quatedex calls (NuGet does not serve them): it parses
// a pom.xml into (URI, value) properties, where an element's URI is its parent's URI, a slash and
// its own name, and groups the properties of each repeated element, such as a dependency, into a
// container. Only the members that Quatedex calls, and those they need, are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using java.io;
using java.util;

namespace org.apache.maven.shared.model
{
	public class ModelProperty
	{
		private readonly string uri;
		private readonly string value;

		public ModelProperty(string uri, string value)
		{
			this.uri = uri;
			this.value = value;
		}

		public string getUri()
		{
			return uri;
		}

		/// <summary>The element's text, or null for an element that opens a container.</summary>
		public string getValue()
		{
			return value;
		}
	}

	public class ModelContainer
	{
		private readonly java.util.List properties;

		public ModelContainer(java.util.List properties)
		{
			this.properties = properties;
		}

		public java.util.List getProperties()
		{
			return properties;
		}
	}

	public interface ModelContainerFactory
	{
		/// <summary>The URIs of the repeated elements whose properties this factory groups.</summary>
		string[] getUris();

		ModelContainer create(java.util.List properties);
	}

	public interface DomainModel
	{
		java.util.List getModelProperties();
	}

	public interface DomainModelFactory
	{
		DomainModel createDomainModel(java.util.List modelProperties);
	}

	public interface ModelTransformer
	{
		java.util.List transformToModelProperties(java.util.List domainModels);

		DomainModel transformToDomainModel(java.util.List properties);
	}

	public class ModelTransformerContext
	{
		/// <summary>
		/// The container factories would tell how to merge several models; Quatedex transforms one
		/// model at a time, so none is kept.
		/// </summary>
		public ModelTransformerContext(java.util.List containerFactories)
		{
		}

		/// <summary>
		/// Reads the domain models into properties with one transformer and builds the resulting
		/// model from them with the other.
		/// </summary>
		public DomainModel transform(java.util.List domainModels, ModelTransformer fromTransformer, ModelTransformer toTransformer)
		{
			return toTransformer.transformToDomainModel(fromTransformer.transformToModelProperties(domainModels));
		}
	}

	public class ModelMarshaller
	{
		/// <summary>
		/// One property for each element that holds text, in document order. Each element whose URI
		/// is one of collectionUris also gets a property of its own, with no value, before its
		/// children, so that its occurrences can be told apart.
		/// </summary>
		public static java.util.List marshallXmlToModelProperties(InputStream inputStream, string baseUri, java.util.List collectionUris)
		{
			var collections = new HashSet<string>();
			for (int i = 0; i < collectionUris.size(); i++)
			{
				collections.Add((string)collectionUris.get(i));
			}

			var content = new MemoryStream();
			for (int b = inputStream.read(); b != -1; b = inputStream.read())
			{
				content.WriteByte((byte)b);
			}
			inputStream.close();
			content.Position = 0;

			java.util.List properties = new ArrayList();
			var uris = new Stack<string>();
			using (XmlReader reader = XmlReader.Create(content))
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						string uri = uris.Count == 0 ? baseUri : uris.Peek() + "/" + reader.LocalName;
						if (collections.Contains(uri))
						{
							properties.add(new ModelProperty(uri, null));
						}
						if (!reader.IsEmptyElement)
						{
							uris.Push(uri);
						}
					}
					else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
					{
						properties.add(new ModelProperty(uris.Peek(), reader.Value.Trim()));
					}
					else if (reader.NodeType == XmlNodeType.EndElement)
					{
						uris.Pop();
					}
				}
			}
			return properties;
		}
	}
}

namespace org.apache.maven.shared.model.impl
{
	public class DefaultModelDataSource
	{
		private java.util.List properties;
		private java.util.List containerFactories;

		public void init(java.util.List properties, java.util.List containerFactories)
		{
			this.properties = properties;
			this.containerFactories = containerFactories;
		}

		/// <summary>
		/// One container for each occurrence of the element at uri, holding that element's
		/// property and the properties of everything inside it.
		/// </summary>
		public java.util.List queryFor(string uri)
		{
			ModelContainerFactory factory = GetFactoryFor(uri);
			java.util.List containers = new ArrayList();
			java.util.List current = null;
			for (int i = 0; i < properties.size(); i++)
			{
				var property = (ModelProperty)properties.get(i);
				if (property.getUri().Equals(uri))
				{
					current = new ArrayList();
					containers.add(factory.create(current));
				}
				else if (!property.getUri().StartsWith(uri + "/"))
				{
					current = null;
				}
				if (current != null)
				{
					current.add(property);
				}
			}
			return containers;
		}

		private ModelContainerFactory GetFactoryFor(string uri)
		{
			for (int i = 0; i < containerFactories.size(); i++)
			{
				var factory = (ModelContainerFactory)containerFactories.get(i);
				if (Array.IndexOf(factory.getUris(), uri) >= 0)
				{
					return factory;
				}
			}
			throw new ArgumentException("No container factory for URI: " + uri);
		}
	}
}

namespace org.apache.maven.project.builder
{
	using org.apache.maven.shared.model;

	/// <summary>The URIs of the pom.xml elements that Quatedex reads.</summary>
	public static class ProjectUri
	{
		public const string baseUri = "project";
		public const string groupId = baseUri + "/groupId";
		public const string artifactId = baseUri + "/artifactId";
		public const string version = baseUri + "/version";
		public const string packaging = baseUri + "/packaging";

		public static class Modules
		{
			public const string module = baseUri + "/modules/module";
		}

		public static class Dependencies
		{
			public static class Dependency
			{
				public const string xUri = baseUri + "/dependencies/dependency";
				public const string groupId = xUri + "/groupId";
				public const string artifactId = xUri + "/artifactId";
				public const string version = xUri + "/version";
				public const string type = xUri + "/type";
			}
		}
	}

	/// <summary>Groups the properties of each dependency.</summary>
	public class ArtifactModelContainerFactory : ModelContainerFactory
	{
		public string[] getUris()
		{
			return new[] { ProjectUri.Dependencies.Dependency.xUri };
		}

		public ModelContainer create(java.util.List properties)
		{
			return new ModelContainer(properties);
		}
	}

	/// <summary>Groups elements told apart by an id; none of the URIs that Quatedex reads is one.</summary>
	public class IdModelContainerFactory : ModelContainerFactory
	{
		public string[] getUris()
		{
			return new string[0];
		}

		public ModelContainer create(java.util.List properties)
		{
			return new ModelContainer(properties);
		}
	}

	public class PomTransformer : ModelTransformer
	{
		/// <summary>The URIs of the repeated elements that hold other elements.</summary>
		public static readonly java.util.List URIS = Arrays.asList(new object[] { ProjectUri.Dependencies.Dependency.xUri });

		private readonly DomainModelFactory factory;

		public PomTransformer(DomainModelFactory factory)
		{
			this.factory = factory;
		}

		/// <summary>The properties of every model, one model after the other.</summary>
		public java.util.List transformToModelProperties(java.util.List domainModels)
		{
			java.util.List properties = new ArrayList();
			for (int i = 0; i < domainModels.size(); i++)
			{
				java.util.List modelProperties = ((DomainModel)domainModels.get(i)).getModelProperties();
				for (int j = 0; j < modelProperties.size(); j++)
				{
					properties.add(modelProperties.get(j));
				}
			}
			return properties;
		}

		public DomainModel transformToDomainModel(java.util.List properties)
		{
			return factory.createDomainModel(properties);
		}
	}
}
