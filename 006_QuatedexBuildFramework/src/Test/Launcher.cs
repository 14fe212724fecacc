using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Runs one of the root's launchers (bdn, blydan) in a folder, as a user would, and keeps what
	/// it prints.
	/// </summary>
	public static class Launcher
	{
		public static string Root
		{
			get
			{
				var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				while (!File.Exists(Path.Combine(dir.FullName, "bdn")))
				{
					dir = dir.Parent;
				}
				return dir.FullName;
			}
		}

		/// <summary>Returns the exit code; output holds stdout and stderr.</summary>
		public static int Run(string launcher, string folder, IDictionary<string, string> environment, out string output, params string[] args)
		{
			var startInfo = new ProcessStartInfo("bash", "\"" + Path.Combine(Root, launcher) + "\" " + string.Join(" ", args));
			startInfo.WorkingDirectory = folder;
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.EnvironmentVariables.Remove("USERPROFILE");
			foreach (KeyValuePair<string, string> variable in environment)
			{
				startInfo.EnvironmentVariables[variable.Key] = variable.Value;
			}
			using (Process process = Process.Start(startInfo))
			{
				var error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd() + error.Result;
				process.WaitForExit();
				Console.WriteLine(output);
				return process.ExitCode;
			}
		}
	}
}
