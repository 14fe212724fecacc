/*
 * Command-line entry point that reads project.xml from the working directory and runs the one
 * named phase through TaskRunner. It runs the phase on that project, or, when the type is
 * "project", on each listed module's own project.xml in turn. Project files are loaded by XML
 * deserialization, and a missing type becomes library. The exit code is 1 for a wrong argument
 * count or a BuildTaskException and 0 otherwise. The elapsed time is printed from the finally
 * block, so it appears on every return and when an exception escapes.
 */
using Quatedex.Build.Framework;
using Quatedex.Build.Model;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Quatedex.Main
{

    public class Blydan
    {

        public static int Main(String[] args)
        {
            DateTime startTime = DateTime.Now;
            try
            {
                // Exactly one argument is accepted. These early returns still pass through the
                // finally block, so the time is printed for usage errors too.
                if (args.Length == 0)
                {
                    Console.WriteLine("You must specify 'compile' or 'install' as the phase: bdn compile");
                    return 1;
                }
                else if (args.Length > 1)
                {
                    Console.WriteLine("Too many arguments. You must specify 'compile' OR 'install' as the phase: bdn compile");
                    return 1;
                }
                FileInfo projectFileInfo = new FileInfo("project.xml");
                Project project = GetProjectFor(projectFileInfo);
                String phase = args[0];
                if (project.Type.Equals("project"))
                {
                    // One runner is shared by all modules, so plug-in assemblies loaded for one
                    // module are reused; each run queues only its own module's tasks.
                    TaskRunner runner = new TaskRunner();
                    foreach (String module in project.Modules)
                    {
                        // Module names are treated as folders under the working directory. For
                        // example, module Core reads .\Core\project.xml and builds with .\Core as
                        // its base directory.
                        FileInfo moduleProjectFileInfo = new FileInfo(Directory.GetCurrentDirectory() + "\\" + module + "\\" + "project.xml");
                        Project moduleProject = GetProjectFor(moduleProjectFileInfo);
                        runner.Run(phase, moduleProject, moduleProjectFileInfo.Directory);
                    }
                }
                else
                {
                    new TaskRunner().Run(phase, project, new DirectoryInfo(Directory.GetCurrentDirectory()));
                }
            }
            catch (BuildTaskException ex)
            {
                // Only this exception type becomes a printed message and exit code 1. Any other
                // exception leaves Main after the time is printed.
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                Console.WriteLine("Execution Time = " + (int)(DateTime.Now - startTime).TotalMilliseconds);
            }
            return 0;
        }

        private static Project GetProjectFor(FileInfo projectFileInfo)
        {
            if (!projectFileInfo.Exists)
            {
                throw new BuildTaskException("Project file does not exist: File Name = " + projectFileInfo.FullName);
            }
            using (XmlReader reader = XmlReader.Create(projectFileInfo.FullName))
            {
                XmlSerializer ser = new XmlSerializer(typeof(Project));
                Project project = null;
                // CanDeserialize checks whether the reader's root element is one the Project
                // serializer accepts, so a file with another root is reported with this message
                // rather than failing inside Deserialize.
                if (ser.CanDeserialize(reader))
                {
                    project = (Project)ser.Deserialize(reader);
                }
                else
                {
                    throw new BuildTaskException("Cannot read the project file: File Name = " + projectFileInfo.FullName);
                }
                // A project file without a type, the top one or a module's, is built as a library.
                if (project.Type == null)
                {
                    project.Type = "library";
                }
                return project;
            }
        }

    }

}
