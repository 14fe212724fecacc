using System;
using System.Text;
using System.IO;

using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
	///<summary>
	/// Maps DOTNET artifacts (Required Project Dependencies) to a physical location on a file system so that
	/// they may be used during the build process.  This object is loosely-coupled to the Maven 
	/// local repository, but is similar.
	///</summary>
	/// <remarks>
	/// 
	/// <code>
	/// 
	///			global assembly cache
	///			+- artifact id (artifact id)
	///			   +- version__token (version)
	///			         +- file name (artifact id).dll
	///			         
	/// </code>
	/// 
	/// </remarks>
	public sealed class GlobalAssemblyCache
	{
		///<summary>
		/// Constructs a new assembly cache to path translator.
		///</summary>
		public GlobalAssemblyCache()
		{
		}

		/// <summary>
		/// Maps an artifact to a physical location on the file system.
		/// </summary>
		/// <param name="artifactRepository">The directory that corresponds to the location of the GAC.</param>
		/// <param name="publicKeyToken">The artifact's version unique id/token (public key).</param>
		/// <param name="artifactId">The ID of the artifact within the artifact group.</param>
		/// <param name="version">The artifact version.</param>
		/// <param name="type">The type of artifact.</param>
		/// <returns>The physical location of the artifact on the file system.</returns>
		/// <exception cref="System.ArgumentNullException">If any parameter is null, or
		/// any string is empty.</exception>
		/// <exception cref="System.ArgumentException">
		/// If the specified repository does not exist.
		/// </exception>
		public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, string publicKeyToken, string artifactId, string version, string type)
		{
			if(artifactRepository == null)
			{
				throw new ArgumentNullException("artifactRepository");
			}

			// The cache directory must exist, whereas the artifact repository path is never
			// checked for existence.
			if(artifactRepository.Exists.Equals(false))
			{
				throw new ArgumentException("The artifact repository does not exist: Path = " + artifactRepository.FullName, "artifactRepository");
			}

			if(string.IsNullOrEmpty(publicKeyToken))
			{
				throw new ArgumentNullException("publicKeyToken");
			}
			
			if(string.IsNullOrEmpty(artifactId))
			{
				throw new ArgumentNullException("artifactId");
			}
			
			if(string.IsNullOrEmpty(version))
			{
				throw new ArgumentNullException("version");
			}
			
			if(string.IsNullOrEmpty(type))
			{
				throw new ArgumentNullException("type");
			}
			
			var path = new StringBuilder();
			
			path.Append(artifactRepository.FullName).Append(Path.DirectorySeparatorChar);
			path.Append(artifactId).Append(Path.DirectorySeparatorChar);
			path.Append(version).Append("__").Append(publicKeyToken).Append(Path.DirectorySeparatorChar);
			// The file always ends in .dll. The type is only checked for being non-empty.
			path.Append(artifactId).Append(".dll");

			return new FileInfo(path.ToString());
		}

		
		/// 
		/// <summary>Gets the path that is representative of a project object.</summary>
		/// <param name="artifactRepository">The directory that corresponds to the location of the GAC.</param>
		/// <param name="project">The project that the path will be relative to.</param>
		/// <returns>The physical location that corresponds to the project.</returns>
		/// <exception cref="System.ArgumentNullException">If any parameter is null, or
		/// any string is empty.</exception>
		/// <exception cref="System.ArgumentException">		 
		/// If the specified repository does not exist.
		/// 
		/// </exception>
		public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, Project project)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			
			// The project's group id fills the public key token slot, so it must hold the token
			// for the path to match the cache layout.
			return GetArtifactPathFor(artifactRepository, project.GroupId, project.ArtifactId, project.Version, project.Type);
		}
		
		
		/// 
		/// <summary>Gets the path that is representative of a project dependency.</summary>
		/// <param name="artifactRepository">The directory that corresponds to the location of the GAC.</param>
		/// <param name="projectDependency">The dependency that the path will be relative to.</param>
		/// <returns>The physical location that corresponds to the project.</returns>
		/// <exception cref="System.ArgumentNullException">If any parameter is null, or
		/// any string is empty.</exception>
		/// <exception cref="System.ArgumentException">		 
		/// If the specified repository does not exist.
		/// </exception>
		public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, ProjectDependency projectDependency)
		{
			if (projectDependency == null)
			{
				throw new ArgumentNullException("projectDependency");
			}
			
			// The dependency's group id is passed as the public key token, so for gac-typed
			// dependencies it must carry the token. CompilerContext routes every type starting
			// with gac here.
			return GetArtifactPathFor(artifactRepository, projectDependency.GroupId, projectDependency.ArtifactId, projectDependency.Version, projectDependency.Type);
		}
	}
}
