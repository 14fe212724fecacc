using NUnit.Framework;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Test for Quatedex.Build.Framework.ArtifactRepository.
	/// </summary>
	[TestFixture]
	public class ArtifactRepositoryTest
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ArtifactRepositoryTest class.
		/// </summary>
		public ArtifactRepositoryTest()
		{
		}

		#endregion
	}
}
