/*
 * Built-in test step does nothing, so tests come only from plug-in goals.
 */
using Quatedex.Build.Model;
using System.IO;

namespace Quatedex.Main
{
    class TestBuildTask : BuildTask
    {

        public void Execute(Project project, DirectoryInfo basedir)
        {
        }
    }
}
