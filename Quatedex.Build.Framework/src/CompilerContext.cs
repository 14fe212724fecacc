using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;

using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
	///
	/// <summary>
	/// Provides a context in which the compiler will execute during the build process and holds
	/// all of the necessary information used by the compiler.
	/// </summary>
	///
	public sealed class CompilerContext {
	    private string paths;
        private string testPaths;
		private List<FileInfo> dependencyFileInfos;
        private List<FileInfo> testDependencyFileInfos;

        /// <summary>Constructs the context.</summary>
		public CompilerContext()
		{
            
		}

        /// <summary>Gets the physical files corresponding to the dependencies of the project.</summary>
        public ICollection<FileInfo> DependencyFiles { get { return dependencyFileInfos;}}

        public ICollection<FileInfo> TestDependencyFiles { get { return testDependencyFileInfos; } }

        /// <summary>Gets the formattted string of executable paths suitable for the compiler to use.</summary>
        public string TestReferencePaths
        {
            get
            {
                return testPaths;
            }
        }

        /// <summary>Gets the formattted string of executable paths suitable for the compiler to use.</summary>
        public string ReferencePaths{
			get
			{
				return paths;
			}
		}
		
		///
		/// <summary>
		/// Builds the paths that are used by the compiler to resolve the location of the project's dependencies.
		/// </summary>
		/// <param name="project">The project instance.</param>
		/// <param name="projectInfo">The build information for the project.</param>
		///
		public void Init(Project project, ProjectInfo projectInfo)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (projectInfo == null)
            {
                throw new ArgumentNullException("projectInfo");
            }
            // The lists are rebuilt on every Init, so a second call discards earlier results.
            dependencyFileInfos = new List<FileInfo>();
            testDependencyFileInfos = new List<FileInfo>();

            DirectoryInfo artifactRepository = projectInfo.ArtifactRepositoryDirectory;
            DirectoryInfo globalAssemblyCache = projectInfo.GlobalAssemblyCacheDirectory;

            var artifactRepo = new ArtifactRepository();
            var gacRepo = new GlobalAssemblyCache();

            // Include all dependencies
            var refPaths = new StringBuilder();
            refPaths.Append("/reference:");

            bool hasDependencies = project.Dependencies != null && project.Dependencies.Length > 0;

            if (hasDependencies)
            {
                foreach (ProjectDependency projectDependency in project.Dependencies)
                {
                    // A missing type is written back to the dependency as dotnet:library, so the
                    // change stays on the model.
                    if (projectDependency.Type == null)
                    {
                        projectDependency.Type = "dotnet:library";
                    }
                    // Types starting with gac resolve through the global assembly cache layout,
                    // and all others through the artifact repository.
                    FileInfo file = !projectDependency.Type.StartsWith("gac")
                                        ? artifactRepo.GetArtifactPathFor(artifactRepository, projectDependency)
                                        : gacRepo.GetArtifactPathFor(globalAssemblyCache, projectDependency);

                    // Any unresolved dependency aborts Init with FileNotFoundException, leaving
                    // the lists partly filled.
                    if (file.Exists.Equals(false))
                    {
                        throw new FileNotFoundException("Could not find reference: File = " + file.FullName);
                    }

                    dependencyFileInfos.Add(file);

                    refPaths.Append(file.FullName).Append(",");
                }
            }

            // Example: two dependencies give "/reference:C:\r\a.dll,C:\r\b.dll". With no
            // dependencies ReferencePaths is null.
            paths = hasDependencies == false ? null : refPaths.ToString().TrimEnd(',');

            FileInfo projectBuildResultFile = new FileInfo(projectInfo.TargetDirectory.FullName + project.ArtifactId + ".dll");
            testDependencyFileInfos.Add(projectBuildResultFile);

            testPaths = (paths == null ? "/reference:" : paths + ",") + projectBuildResultFile.FullName;

            // A plain substring test: if any reference path contains nunit.framework, the nunit
            // copy beside the tool is not added.
            if(testPaths.Contains("nunit.framework").Equals(false))
            {
               var framework = new FileInfo(Assembly.GetExecutingAssembly().Location);
               var nunit = new FileInfo(framework.Directory.FullName + Path.DirectorySeparatorChar + "nunit.framework.dll");
               testDependencyFileInfos.Add(nunit);
               testPaths = testPaths + ";" + nunit.FullName;
            }

            // Test dependencies hold the build result first, then nunit if added, then the project
            // dependencies.
            testDependencyFileInfos.AddRange(dependencyFileInfos);
        }
	}
}
