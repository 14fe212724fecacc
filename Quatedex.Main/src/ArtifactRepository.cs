/*
 * Maps a project's or dependency's coordinates to a file path in a local artifact repository. The
 * layout is artifactId\version__groupId\artifactId.extension, and the extension comes from the
 * project type. The Project and ProjectDependency overloads only unpack their coordinates into the
 * string overload.
 */
using Quatedex.Build.Model;
using System;
using System.IO;
using System.Text;

namespace Quatedex.Main
{

    class ArtifactRepository
    {

        /// <summary>
        /// Example: repository C:\repo, group org.x, artifact Core, version 1.0 and type library
        /// give C:\repo\Core\1.0__org.x\Core.dll. Nothing is created or checked on disk here.
        /// </summary>
        public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, string groupId, string artifactId, string version, string type)
        {
            StringBuilder path = new StringBuilder();
            path.Append(artifactRepository.FullName).Append("\\");
            path.Append(artifactId).Append("\\");
            path.Append(version).Append("__").Append(groupId).Append("\\");
            path.Append(artifactId).Append(".").Append(GetExtensionFromType(type));
            return new FileInfo(path.ToString());
        }

        public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, Project project)
        {
            return GetArtifactPathFor(artifactRepository, project.GroupId, project.ArtifactId, project.Version, project.Type);
        }

        public FileInfo GetArtifactPathFor(DirectoryInfo artifactRepository, ProjectDependency project)
        {
            return GetArtifactPathFor(artifactRepository, project.GroupId, project.ArtifactId, project.Version, project.Type);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. An unknown type returns null, and a null type
        /// throws.
        /// </summary>
        public String GetExtensionFromType(String type)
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
