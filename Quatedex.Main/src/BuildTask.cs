/*
 * Contract for built-in steps and plug-in goal types the runner executes.
 */
using Quatedex.Build.Model;
using System.IO;

namespace Quatedex.Main
{

    public interface BuildTask
    {

        void Execute(Project project, DirectoryInfo basedir);

    }

}
