using System;
using System.IO;
using Quatedex.Build.Model;
using NUnit.Framework;

namespace Quatedex.Build.Framework.Test
{
	/// <summary>
	/// Tests for Quatedex.Build.Framework.GlobalAssemblyCache.
	/// </summary>
	[TestFixture]
	public class GlobalAssemblyCacheTest
	{
		/// <summary>
		/// Required setup when testing.
		/// </summary>
		[SetUp]
		public void Setup()
		{
			// Creates the repository folder before each test so GetArtifactPathFor sees an
			// existing directory; Create is skipped when it already exists.
			DirectoryInfo artifactRepository = new DirectoryInfo(Environment.CurrentDirectory + "\\target\\repository");
			if ( !artifactRepository.Exists )
			{
				artifactRepository.Create();
			}
		}		

		/// <summary>
		/// Test that a correct path for an artifact in the repository is returned.
		/// </summary>
		[Test]
		public void GetArtifactPathFor_CorrectValues()
		{
			GlobalAssemblyCache gac = new GlobalAssemblyCache();

			DirectoryInfo repository = new DirectoryInfo(Environment.CurrentDirectory + "\\target\\repository");
						
			FileInfo artifactFile = gac.GetArtifactPathFor(repository, "abcd", "Quatedex.Framework.TestArtifact", "1.0", "library");

			// Expected layout: repository\<name>\<version>__<token>\<name>.dll, so "1.0" and
			// "abcd" give folder "1.0__abcd" and type "library" gives the ".dll" extension.
			string path = Environment.CurrentDirectory + "\\target\\repository\\Quatedex.Framework.TestArtifact\\1.0__abcd\\Quatedex.Framework.TestArtifact.dll".Replace('\\', Path.DirectorySeparatorChar);
			// Compares FullName strings, so case and separators must match exactly what
			// GetArtifactPathFor builds from the current directory.
			Assert.That(artifactFile.FullName, Is.EqualTo(path), "Incorrect artifact path for GAC.");
		}

		/// <summary>
		/// GetArtifactPathFor should throw an exception for a null parameter.
		/// </summary>
		[Test]
		public void GetArtifactPathFor_WithNullPublicKeyToken()
		{
			GlobalAssemblyCache gac = new GlobalAssemblyCache();

			DirectoryInfo repository = new DirectoryInfo(Environment.CurrentDirectory + "\\target\\repository");

			try
			{
				gac.GetArtifactPathFor(repository, null, "Quatedex.Framework.TestArtifact", "1.0", "library");
			}
			catch ( ArgumentNullException )
			{
				// Returning here passes the test; any other exception type escapes and fails it.
				return;
			}
			Assert.Fail("Method should throw exception if parameter is null");
		}


		
		/// <summary>
		/// GetArtifactPathFor should throw an exception for a null parameter.
		/// </summary>
		[Test]
		public void GetArtifactPathFor_WithNullArtifactRepository()
		{
			GlobalAssemblyCache gac = new GlobalAssemblyCache();

			try
			{
				// The key token is valid here so that only the null repository can trigger the
				// exception.
				gac.GetArtifactPathFor(null, "abc", "Quatedex.Framework.TestArtifact", "1.0", "library");
			}
			catch ( ArgumentNullException )
			{
				return;
			}
			Assert.Fail("Method should throw exception if artifact repository is null");
		}
	}
}
