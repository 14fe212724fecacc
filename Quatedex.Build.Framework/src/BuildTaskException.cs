using System;

namespace Quatedex.Build.Framework
{
	/// <summary>
	/// A build failure: the program prints its message and ends with Build Failed.
	/// </summary>
	public class BuildTaskException : Exception
	{
		public BuildTaskException(string message) : base(message)
		{
		}

		public BuildTaskException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
