/*
 * Built-in compile step that copies the project's top-level .cs files into target\classes and runs
 * csc on them, throwing when csc fails. The output name, target kind and repository references
 * passed to csc come from the project. Whether or not there were sources, it then mirrors the Test
 * folder tree into target\test-classes. Reference paths come from ArtifactRepository, so
 * dependencies resolve only to files an earlier install put in the per-user repository.
 */
using Quatedex.Build.Framework;
using Quatedex.Build.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Quatedex.Main
{
    
    class CompileBuildTask : BuildTask
    {

        public void Execute(Project project, DirectoryInfo basedir)
        {
            DirectoryInfo targetDir = new DirectoryInfo(basedir.FullName + "\\target");
            if (!targetDir.Exists)
            {
                targetDir.Create();
            }
            //Copy the source files to the target
            String[] sourceFiles = Directory.GetFiles(basedir.FullName, "*.cs");
            // Only the base directory itself is searched, not its subfolders. With no files there,
            // no compile happens and no error is raised.
            if (sourceFiles.Length > 0)
            {
                // The trailing backslash lets the copy below append a file name directly to this
                // directory's text.
                DirectoryInfo targetSourceDir = new DirectoryInfo(basedir.FullName + "\\target\\classes\\");
                if (!targetSourceDir.Exists)
                {
                    targetSourceDir.Create();
                }
                foreach (String sourceFile in sourceFiles)
                {
                    FileInfo sourceFileInfo = new FileInfo(sourceFile);
                    File.Copy(sourceFile, targetSourceDir + sourceFileInfo.Name, true);
                }
                StringBuilder arguments = new StringBuilder();
                // The project type is passed to csc unchanged, so it has to be one of csc's target
                // kinds: library, exe, winexe or module.
                arguments.Append("/target:").Append(project.Type);
                // Example: artifact Core of type library writes target\Core.dll under the base
                // directory, the same file InstallBuildTask later copies.
                arguments.Append(" \"/out:").Append(targetDir.FullName).Append("\\").Append(project.ArtifactId).Append(".").Append(GetExtensionFromType(project.Type)).Append("\"");
                arguments.Append(" \"/recurse:").Append(targetSourceDir.FullName).Append("\\").Append("**.cs\"");
                // This is null when there are no dependencies, and then no reference switch is
                // added.
                String referencesArg = GetReferencePaths(project);
                if(referencesArg != null) {
                    arguments.Append(" \"").Append(referencesArg).Append("\"");
                }
                Console.WriteLine("Command Line = csc " + arguments.ToString());
                ProcessStartInfo info = new ProcessStartInfo("csc", arguments.ToString());
                // With the shell off, csc is started directly and has to be found on the PATH. Its
                // output is not redirected, so it appears on this console.
                info.UseShellExecute = false;
                // A failed compile stops the build, before the test and install phases.
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new BuildTaskException("Compile failed.");
                    }
                }
            }
            //Copy the test source files to the target test directory
            DirectoryInfo testSourceDir = new DirectoryInfo(basedir.FullName + "\\Test");
            if (testSourceDir.Exists)
            {
                // Each test file keeps its path below Test, so same-named files in different
                // subfolders are all kept.
                String[] testSourceFiles = Directory.GetFiles(testSourceDir.FullName, "*.cs", SearchOption.AllDirectories);
                DirectoryInfo testTargetSourceDir = new DirectoryInfo(basedir.FullName + "\\target\\test-classes");
                if (!testTargetSourceDir.Exists)
                {
                    testTargetSourceDir.Create();
                }
                foreach (String sourceFile in testSourceFiles)
                {
                    // Example: basedir\Test\Unit\A.cs becomes
                    // basedir\target\test-classes\Unit\A.cs, because the Test folder's prefix is
                    // cut off and the remainder appended.
                    FileInfo targetFileInfo = new FileInfo(testTargetSourceDir.FullName + sourceFile.Substring(testSourceDir.FullName.Length));
                    Console.WriteLine("LI: " + sourceFile);
                    // Creates any missing subfolders and leaves existing ones as they are.
                    targetFileInfo.Directory.Create();
                    File.Copy(sourceFile, targetFileInfo.FullName, true);
                }
            }
        }

        private String GetReferencePaths(Project project)
        {
            // Null or empty dependencies give null, which tells Execute to leave out the
            // /reference switch.
            if (project.Dependencies == null || project.Dependencies.Length == 0)
            {
                return null;
            }
            DirectoryInfo artifactRepository = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE") + "\\.quatedex");
            ArtifactRepository repo = new ArtifactRepository();
            StringBuilder references = new StringBuilder();
            references.Append("/reference:");
            foreach (ProjectDependency dependency in project.Dependencies)
            {
                // The default is written back onto the project's dependency object, so later
                // readers of it see library as well.
                if (dependency.Type == null)
                {
                    dependency.Type = "library";
                }
                FileInfo artifactFile = repo.GetArtifactPathFor(artifactRepository, dependency);
                references.Append(artifactFile.FullName).Append(";");
            }
            // Example: two dependencies give /reference:C:\...\A.dll;C:\...\B.dll, with the
            // trailing separator trimmed.
            return references.ToString().TrimEnd(';');
        }

        /// <summary>
        /// Same mapping as ArtifactRepository.GetExtensionFromType. An unknown type gives null,
        /// which is appended as nothing.
        /// </summary>
        private String GetExtensionFromType(String type)
        {
            if (type.Equals("library"))
            {
                return "dll";
            }
            else if (type.Equals("exe") || type.Equals("winexe"))
            {
                return "exe";
            }
            else if (type.Equals("module"))
            {
                return "netmodule";
            }

            return null;
        }

    }

}
