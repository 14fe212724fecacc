/*
 * Holds the settings passed to build tasks along with a project: the target platform and a set of
 * directories for the project, its sources and tests, its outputs, the artifact repository and the
 * assembly cache. Each property is a plain get and set over its own field with no checks. Any of
 * them may therefore be null until a caller assigns it.
 */
using System.IO;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
	/// <summary>
	/// Null is value zero, so a new ProjectInfo reports Platform.Null until Platform is set.
	/// </summary>
	public enum Platform
	{
		Null,
		Windows,
		WindowsMono,
		Mac,
		Linux
	}

	public sealed class ProjectInfo
	{
		private Platform platform;
		private DirectoryInfo projectDirectory;
		private DirectoryInfo sourceDirectory;
		private DirectoryInfo testSourceDirectory;
		private DirectoryInfo targetDirectory;
		private DirectoryInfo targetSourceDirectory;
		private DirectoryInfo targetTestSourceDirectory;
		private DirectoryInfo baseIntermediateOutputPath;
		private DirectoryInfo outputPath;
		private DirectoryInfo artifactRepositoryDirectory;
		private DirectoryInfo globalAssemblyCacheDirectory;

		/// <summary>
		/// Assigns nothing, so every directory starts as null.
		/// </summary>
		public ProjectInfo ()
		{
		}

		public Platform Platform {
			get { return platform; }
			set { platform = value; }
		}

		public DirectoryInfo GlobalAssemblyCacheDirectory {
			get { return globalAssemblyCacheDirectory; }
			set { globalAssemblyCacheDirectory = value; }
		}

		public DirectoryInfo ArtifactRepositoryDirectory {
			get { return artifactRepositoryDirectory; }
			set { artifactRepositoryDirectory = value; }
		}

		public DirectoryInfo OutputPath {
			get { return outputPath; }
			set { outputPath = value; }
		}

		/// <summary>
		/// No property here is derived from another; BaseIntermediateOutputPath, OutputPath and
		/// TargetDirectory are each set on their own.
		/// </summary>
		public DirectoryInfo BaseIntermediateOutputPath {
			get { return baseIntermediateOutputPath; }
			set { baseIntermediateOutputPath = value; }
		}

		public DirectoryInfo SourceDirectory {
			get { return sourceDirectory; }
			set { sourceDirectory = value; }
		}

		public DirectoryInfo TestSourceDirectory {
			get { return testSourceDirectory; }
			set { testSourceDirectory = value; }
		}

		public DirectoryInfo TargetSourceDirectory {
			get { return targetSourceDirectory; }
			set { targetSourceDirectory = value; }
		}

		public DirectoryInfo TargetTestSourceDirectory {
			get { return targetTestSourceDirectory; }
			set { targetTestSourceDirectory = value; }
		}

		public DirectoryInfo TargetDirectory {
			get { return targetDirectory; }
			set { targetDirectory = value; }
		}

		public DirectoryInfo ProjectDirectory {
			get { return projectDirectory; }
			set { projectDirectory = value; }
		}
	}
}
