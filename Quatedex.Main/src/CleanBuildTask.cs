/*
 * Built-in clean step: recursively deletes the base directory's target folder, with all build
 * output, if that folder exists.
 */
using Quatedex.Build.Model;
using System.IO;

namespace Quatedex.Main
{

    class CleanBuildTask : BuildTask
    {

        public void Execute(Project project, DirectoryInfo basedir)
        {
            DirectoryInfo targetDir = new DirectoryInfo(basedir.FullName + "\\target");
            if (targetDir.Exists)
            {
                targetDir.Delete(true);
            }
        }

    }

}
