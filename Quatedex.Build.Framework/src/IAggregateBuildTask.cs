using Quatedex.Build.Model;
using NGenerics.DataStructures.General;

namespace Quatedex.Build.Framework
{
    /// <summary>
    /// Interface to implement by aggregate build tasks.
    /// </summary>
    public interface IAggregateBuildTask
    {
        /// <summary>
        /// Receives the whole project graph, so one task can act across all modules at once.
        /// </summary>
        void Execute(Graph<ProjectNode> projectGraph, ProjectInfo projectInfo);
    }


	/// <summary>
	/// Interface for build requirement match policies.
	/// </summary>
	public interface IBuildRequirementMatchPolicy
	{
		/// <summary>
		/// Returns true when a task's requirements fit this build; used to filter task lookup.
		/// </summary>
		bool Match(ProjectBuildRequirements buildRequirements);
	}
}
