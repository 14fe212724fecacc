/*
 * Wraps a flat list of model properties from a project descriptor and turns it into a Project. The
 * stream constructor parses the XML into properties itself, and the list constructor takes
 * properties the transformers have already produced. getProject reads the top-level coordinates,
 * packaging and module names, then queries the list for dependency containers and converts each
 * one into a ProjectDependency.
 */
using System;
using System.Collections.Generic;
using org.apache.maven.shared.model;
using org.apache.maven.shared.model.impl;
using java.util;
using org.apache.maven.project.builder;
using java.io;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
    public class QuatedexProjectDomainModel : DomainModel
    {
        private java.util.List modelProperties;
        private String eventHistory;

        public QuatedexProjectDomainModel(InputStream inputStream)
        {
            // Marshals the descriptor XML into properties whose URIs are rooted at
            // ProjectUri.baseUri.
            modelProperties = ModelMarshaller.marshallXmlToModelProperties(inputStream, ProjectUri.baseUri, PomTransformer.URIS);
        }

        public QuatedexProjectDomainModel(java.util.List modelProperties)
        {
            this.modelProperties = modelProperties;
        }

        /// <summary>
        /// Builds a new Project on every call; nothing is cached, so repeated calls return separate
        /// objects.
        /// </summary>
        public Project getProject()
        {
            Project project = new Project();

			List<String> moduleNames = new List<String>();
            List<ProjectDependency> projectDependencies = new List<ProjectDependency>();

            // Each property is matched by exact URI, so dependency coordinates, whose URIs differ,
            // are never taken for the project's own; if a URI repeats, the later value overwrites
            // the earlier one.
            int max = modelProperties.size();
            for (int i = 0; i < max; i++)
            {
                ModelProperty mp = (ModelProperty)modelProperties.get(i);
                if (mp.getUri().Equals(ProjectUri.groupId))
                {
                    project.GroupId = mp.getValue();
					// The group id is also stored as the public key token, so both fields hold the
					// same string.
					project.PublicKeyToken = mp.getValue();
                }
                else if (mp.getUri().Equals(ProjectUri.artifactId))
                {
                    project.ArtifactId = mp.getValue();
                }
                else if (mp.getUri().Equals(ProjectUri.version))
                {
                    project.Version = mp.getValue();
                }
                else if (mp.getUri().Equals(ProjectUri.packaging))
                {
                    // Packaging becomes Type; with no packaging element, Type stays null.
                    project.Type = mp.getValue();
                }
				else if(mp.getUri().Equals(ProjectUri.Modules.module))
				{
					moduleNames.Add(mp.getValue());
				}
            }

            // The data source is given the artifact and id container factories and returns one
            // ModelContainer per dependency, each holding only that dependency's properties.
            DefaultModelDataSource queryHandler = new DefaultModelDataSource();
            List supportedModelTags = Arrays.asList(
                new object[] { new ArtifactModelContainerFactory(), new IdModelContainerFactory() }
            );
            queryHandler.init(modelProperties, supportedModelTags);
            java.util.List containers = queryHandler.queryFor(ProjectUri.Dependencies.Dependency.xUri);
            for (int j = 0; j < containers.size(); j++)
            {
                projectDependencies.Add(transformContainerToDependency(
                    (ModelContainer)containers.get(j)));
            }

            // With no modules or dependencies, both arrays are empty rather than null.
            project.Modules = moduleNames.ToArray();
            project.Dependencies = projectDependencies.ToArray();
            return project;
        }

        /// <summary>
        /// Fills a ProjectDependency from one container; unmatched URIs are ignored and missing
        /// ones leave their fields null.
        /// </summary>
        private static ProjectDependency transformContainerToDependency(ModelContainer modelContainer)
        {
            ProjectDependency projectDependency = new ProjectDependency();
            java.util.List properties = modelContainer.getProperties();
            for (int i = 0; i < properties.size(); i++)
            {
                ModelProperty mp = (ModelProperty)properties.get(i);
                if (mp.getUri().Equals(ProjectUri.Dependencies.Dependency.artifactId))
                {
                    projectDependency.ArtifactId = mp.getValue();
                }
                else if (mp.getUri().Equals(ProjectUri.Dependencies.Dependency.groupId))
                {
                    projectDependency.GroupId = mp.getValue();
					// As in getProject, the group id doubles as the public key token.
					projectDependency.PublicKeyToken = mp.getValue();                    
                }
                else if (mp.getUri().Equals(ProjectUri.Dependencies.Dependency.version))
                {
                    projectDependency.Version = mp.getValue();
                }
                else if (mp.getUri().Equals(ProjectUri.Dependencies.Dependency.type))
                {
					projectDependency.Type = mp.getValue();
                }
            }
			return projectDependency;
        }

        #region DomainModel Members

        public void setEventHistory(string eventHistory)
        {
        }

        public string getEventHistory()
        {
            return eventHistory;
        }

        /// <summary>
        /// Returns the list held by this model itself, not a copy.
        /// </summary>
        public java.util.List getModelProperties()
        {
            return modelProperties;
        }

        #endregion
    }
}
