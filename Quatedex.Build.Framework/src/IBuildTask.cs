/*
 * Declares the per-project build task contract, with Init taking its parameters and Execute
 * running it on one project, plus an ordered list of build phases.
 */
using System.Collections.Generic;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
	public interface IBuildTask
	{
		/// <summary>
		/// Executes the build task.
		/// </summary>
		void Execute (Project project, ProjectInfo projectInfo);

		/// <summary>
		/// Initializes the build task.
		/// </summary>
		void Init (List<ProjectBuildTaskParameter> parameters);
	}

	public enum Phase
	{
		/// <summary>
		/// Null has value zero, so it is the value of any Phase that was never set.
		/// </summary>
		Null,
		Validate,
		Initialize,
		GenerateSources,
		ProcessSources,
		GenerateResources,
		ProcessResources,
		Compile,
		ProcessClasses,
		GenerateTestSources,
		ProcessTestSources,
		GenerateTestResources,
		ProcessTestResources,
		Test,
		PreparePackage,
		Package,
		PreIntegrationTest,
		IntegrationTest,
		PostIntegrationTest,
		Verify,
		Install,
		Deploy
	}
}
