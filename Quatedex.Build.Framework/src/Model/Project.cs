namespace Quatedex.Build.Model
{
	/// <summary>
	/// A project as its descriptor gives it: bdn reads pom.xml into it, Blydan reads project.xml
	/// with XmlSerializer.
	/// </summary>
	public class Project
	{
		public string GroupId { get; set; }

		public string ArtifactId { get; set; }

		public string Version { get; set; }

		/// <summary>The packaging, such as dotnet:library, or project for a parent of modules.</summary>
		public string Type { get; set; }

		public string PublicKeyToken { get; set; }

		/// <summary>The module folders of a project of type project.</summary>
		public string[] Modules { get; set; }

		public ProjectDependency[] Dependencies { get; set; }

		public ProjectBuildTask[] BuildTasks { get; set; }

		public ProjectBuildRequirements BuildRequirements { get; set; }
	}

	public class ProjectDependency
	{
		public string GroupId { get; set; }

		public string ArtifactId { get; set; }

		public string Version { get; set; }

		public string Type { get; set; }

		public string PublicKeyToken { get; set; }
	}

	/// <summary>A build task assembly that the project declares, with the goals to run from it.</summary>
	public class ProjectBuildTask
	{
		public string GroupId { get; set; }

		public string ArtifactId { get; set; }

		public string Version { get; set; }

		public ProjectBuildTaskGoal[] Goals { get; set; }

		public ProjectBuildTaskParameter[] Parameters { get; set; }
	}

	/// <summary>A goal of a build task and the phase it runs in.</summary>
	public class ProjectBuildTaskGoal
	{
		public string Name { get; set; }

		public string Phase { get; set; }
	}

	/// <summary>A parameter handed to a build task's Init.</summary>
	public class ProjectBuildTaskParameter
	{
	}

	public class ProjectBuildRequirements
	{
		/// <summary>The build language, such as csharp or java.</summary>
		public string Language { get; set; }
	}
}
