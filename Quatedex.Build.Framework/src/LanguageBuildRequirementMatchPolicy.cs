/*
 * Checks a fixed language name against a project's build requirements. A null or empty policy
 * language never matches, null requirements always match, and otherwise the names must be equal,
 * case-sensitively.
 */
using System;
using Quatedex.Build.Model;

namespace Quatedex.Build.Framework
{
    public sealed class LanguageBuildRequirementMatchPolicy : IBuildRequirementMatchPolicy
    {
        private string language;

        public LanguageBuildRequirementMatchPolicy(string language)
        {
            this.language = language;
        }

        public bool Match(ProjectBuildRequirements buildRequirements)
        {
            if (string.IsNullOrEmpty(language))
            {
                return false;
            }

            if (buildRequirements == null)
            {
                return true;
            }

            return language.Equals(buildRequirements.Language);
        }
    }
}
