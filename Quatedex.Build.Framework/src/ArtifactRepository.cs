using System;
using System.Text;
using System.IO;

using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
    /// <summary>
    /// Maps DOTNET artifacts (Required Project Dependencies) to a physical location on a file system so that
    /// they may be used during the build process.  This object is loosely-coupled to the Maven
    /// local repository, but is similar.
    /// </summary>
    /// <remarks>
    /// 
    /// The groupId element is filtered in that:
    /// 
    /// <code>
    /// 
    ///			The all '.' group id separators will me mapped to the local operating system directory separator, e.g. '/' for Unix-based systems.
    ///			
    /// </code>
    /// 
    ///	then
    ///	
    /// <code>
    /// 
    ///			artifact repository
    ///			+- group (group id)
    ///			   +- artifact id (artifact id)
    ///			      +- version (version)
    ///			         +- file name (artifact id).type extension (.dll, .netmodule, .jar, .exe )
    ///			         
    /// </code>
    /// 
    /// </remarks>
    public sealed class ArtifactRepository
    {
        ///<summary>
        /// Constructs a new localrepository pathtranslator.
        ///</summary>
        public ArtifactRepository()
        {
        }

        /// <summary>
        /// Maps an artifact to a physical location on the file system.
        /// </summary>
        /// <param name="artifactRepository">The directory that corresponds to the location of the artifacts.</param>
        /// <param name="groupId">The ID of the group to which the artifact pertains.</param>
        /// <param name="artifactId">The ID of the artifact within the artifact group.</param>
        /// <param name="version">The artifact version.</param>
        /// <param name="type">The type of artifact.</param>
        /// <returns>The physical location of the artifact on the file system.</returns>
        /// <exception cref="ArgumentNullException">If any parameter is null, or any string is empty.</exception>
        public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, string groupId, string artifactId, string version, string type)
        {
            // All five arguments are checked before any path is built, so a partial path is never
            // returned.
            if (artifactRepository == null)
            {
                throw new ArgumentNullException("artifactRepository");
            }

            if (string.IsNullOrEmpty(groupId))
            {
                throw new ArgumentNullException("groupId");
            }

            if (string.IsNullOrEmpty(artifactId))
            {
                throw new ArgumentNullException("artifactId");
            }

            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentNullException("version");
            }

            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }

            var path = new StringBuilder();

            path.Append(artifactRepository.FullName).Append(Path.DirectorySeparatorChar);

            string group;
            // Each dot-separated part of the group id becomes one directory level. An empty part,
            // as in "a..b" or a trailing dot, yields two separators in a row.
            var idParts = groupId.Split('.');

            foreach (string t in idParts)
            {
                group = t;
                path.Append(group).Append(Path.DirectorySeparatorChar);
            }

            path.Append(artifactId).Append(Path.DirectorySeparatorChar);
            path.Append(version).Append(Path.DirectorySeparatorChar);
            // The file name repeats the artifact id, and the version appears only as a directory.
            // An unknown type throws here after the prefix is built, so no path is returned for
            // it.
            path.Append(artifactId).Append(".").Append(GetExtensionFromType(type));

            return new FileInfo(path.ToString());
        }

        /// 
        /// <summary>Gets the path that is representative of a project object.</summary>
        /// <param name="artifactRepository">The directory that corresponds to the location of the artifacts.</param>
        /// <param name="project">The project that the path will be relative to.</param>
        /// <returns>The physical location that corresponds to the project.</returns>
        /// <exception cref="ArgumentNullException">If any parameter is null, or any string is empty.</exception>
        public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            // A null repository or an empty project field is rejected by the five-argument
            // overload with ArgumentNullException.
            return GetArtifactPathFor(artifactRepository, project.GroupId, project.ArtifactId, project.Version,
                                      project.Type);
        }

        /// 
        /// <summary>Gets the path that is representative of a project dependency.</summary>
        /// <param name="artifactRepository">The directory that corresponds to the location of the artifacts.</param>
        /// <param name="projectDependency">The dependency that the path will be relative to.</param>
        /// <returns>The physical location that corresponds to the project.</returns>
        /// <exception cref="ArgumentNullException">If any parameter is null, or any string is empty.</exception>
        public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, ProjectDependency projectDependency)
        {
            if (projectDependency == null)
            {
                throw new ArgumentNullException("projectDependency");
            }

            return GetArtifactPathFor(artifactRepository, projectDependency.GroupId, projectDependency.ArtifactId,
                                      projectDependency.Version, projectDependency.Type);
        }

        /// <summary>
        /// Maps a project type to a file extension without the dot. Comparison is exact and
        /// case-sensitive, so "Dotnet:Library" is rejected. Both exe and winexe give "exe", and
        /// "jar" maps to itself.
        /// </summary>
        public static string GetExtensionFromType(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }
            if (type.Equals("dotnet:library"))
            {
                return "dll";
            }

            if (type.Equals("dotnet:exe") ||
                type.Equals("dotnet:winexe"))
            {
                return "exe";
            }

            if (type.Equals("dotnet:module"))
            {
                return "netmodule";
            }

            if (type.Equals("jar"))
            {
                return "jar";
            }

            throw new ArgumentException("Artifact Type is not recognized: Type = " + type);
        }
    }
}
