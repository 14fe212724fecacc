using System;
using System.IO;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
    /// <summary>
    /// One vertex in the project graph, pairing a Project with the descriptor file it came from.
    /// FileInfo is null for nodes made from dependencies.
    /// </summary>
    public class ProjectNode
    {
        private Project project;
        private FileInfo fileInfo;
		TimeSpan executionTime;
       
        public ProjectNode(Project project, FileInfo fileInfo)
        {
            this.project = project;
            this.fileInfo = fileInfo;
        }

		/// <summary>
		/// Starts true; a new node counts as a project until told otherwise.
		/// </summary>
		bool isProject = true;

		public bool IsProject {
			get { return this.isProject; }
			set { this.isProject = value; }
		}

		/// <summary>
		/// Starts false, so a node reads as failed until a build marks it successful.
		/// </summary>
		bool isSuccessfulBuild = false;

		public bool IsSuccessfulBuild {
			get { return this.isSuccessfulBuild; }
			set { this.isSuccessfulBuild = value; }
		}

		public TimeSpan ExecutionTime {
			get { return this.executionTime; }
			set { this.executionTime = value; }
		}

		/// <summary>
		/// Gets Project from Project Node.
		/// </summary>
		/// <value>
		/// The Project.
		/// </value>
        public Project Project
        {
            get { return project; }
			set { this.project = value; }
        }

		/// <summary>
		/// Gets or sets the file info of the project. The file info represents
		/// the full path name of the project file.
		/// </summary>
		/// <value>
		/// The file info for the project file.
		/// </value>
        public FileInfo FileInfo
        {
            get { return fileInfo; }
			set { this.fileInfo = value; }
        }
    }
}
