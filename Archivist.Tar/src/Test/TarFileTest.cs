/*
 * Round-trip tests for TarFile. Archives are built in three ways: from a directory, from chosen
 * files under a base folder, or from hand-made TarEntry objects. Each is written with
 * WriteTarFileToStream, read back by a new TarFile, and checked by name, type, length, content and
 * header fields. Setup gives each test a fresh temporary folder and TearDown deletes it with
 * everything in it, so WriteFile and WriteArchive paths are relative to that folder. One test
 * reads an archive made by the system tar program, and the last checks the coded messages for null
 * and empty input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;

namespace Archivist.Tar.Test
{
	/// <summary>
	/// Tests for Archivist.Tar.TarFile: each archive is written by TarFile and read back by TarFile.
	/// </summary>
	[TestFixture]
	public class TarFileTest
	{
		/// <summary>
		/// Set by Setup before each test and removed with all its contents by TearDown, so every
		/// helper depends on Setup having run.
		/// </summary>
		private DirectoryInfo work;

		[SetUp]
		public void Setup()
		{
			// The GUID in the folder name keeps each run from sharing or reusing another run's
			// folder.
			work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tar-test-" + Guid.NewGuid().ToString("N")));
		}

		[TearDown]
		public void TearDown()
		{
			work.Delete(true);
		}

		private FileInfo WriteFile(string relativePath, string text)
		{
			var file = new FileInfo(Path.Combine(work.FullName, relativePath));
			file.Directory.Create();
			File.WriteAllText(file.FullName, text);
			return file;
		}

		private FileInfo WriteArchive(TarFile tarFile)
		{
			// Always the same path, work/out.tar, so a second call in one test replaces the first
			// archive with FileMode.Create.
			var archive = new FileInfo(Path.Combine(work.FullName, "out.tar"));
			tarFile.WriteTarFileToStream(new FileStream(archive.FullName, FileMode.Create));
			return archive;
		}

		private static Dictionary<string, TarEntry> ByName(TarFile tarFile)
		{
			// ToDictionary throws on a repeated FileName, so every test using this also requires
			// the names in the archive to be unique.
			return tarFile.GetTarEntries().ToDictionary(e => e.FileName);
		}

		private static string Text(TarEntry entry)
		{
			// Decodes only the first Length bytes because Data can be longer than the file; in the
			// stream test a 700-byte entry comes back with 1024 bytes of Data.
			return Encoding.ASCII.GetString(entry.Data, 0, (int)entry.Length);
		}

		[Test]
		public void DirectoryIsTarredUnderItsOwnName()
		{
			WriteFile("docs/a.txt", "alpha");
			WriteFile("docs/sub/b.txt", "bravo!");

			// The directory itself becomes an entry, and every name is built under the directory's
			// own name with '/' separators, not under the full temporary path.
			FileInfo archive = WriteArchive(new TarFile(new DirectoryInfo(Path.Combine(work.FullName, "docs"))));
			Dictionary<string, TarEntry> entries = ByName(new TarFile(archive));

			// EquivalentTo ignores order, so this checks the set of names and not the order in
			// which the directory was walked.
			Assert.That(entries.Keys, Is.EquivalentTo(new[] { "docs", "docs/a.txt", "docs/sub", "docs/sub/b.txt" }));
			Assert.That(entries["docs/sub"].FileType, Is.EqualTo(FileType.Directory));
			Assert.That(entries["docs/sub"].FileTypeForFileMode, Is.EqualTo(FileTypeForFileMode.Directory));
			Assert.That(entries["docs/sub/b.txt"].FileType, Is.EqualTo(FileType.Normal_File));
			Assert.That(entries["docs/sub/b.txt"].Length, Is.EqualTo(6));
			Assert.That(Text(entries["docs/sub/b.txt"]), Is.EqualTo("bravo!"));
		}

		[Test]
		public void ChosenFilesAndFoldersAreNamedFromTheBaseFolder()
		{
			FileInfo picked = WriteFile("base/picked.txt", "picked");
			WriteFile("base/left-out.txt", "not this one");
			WriteFile("base/folder/inner.txt", "inner");

			var chosen = new List<FileSystemInfo> { picked, new DirectoryInfo(Path.Combine(work.FullName, "base/folder")) };
			FileInfo archive = WriteArchive(new TarFile(chosen, new DirectoryInfo(Path.Combine(work.FullName, "base"))));
			Dictionary<string, TarEntry> entries = ByName(new TarFile(archive));

			// left-out.txt is not in the chosen list, so only the picked file and the chosen
			// folder with its contents appear, named relative to base.
			Assert.That(entries.Keys, Is.EquivalentTo(new[] { "picked.txt", "folder", "folder/inner.txt" }));
			Assert.That(Text(entries["folder/inner.txt"]), Is.EqualTo("inner"));

			// A base folder given with its trailing separator names the entries alike.
			archive = WriteArchive(new TarFile(chosen, new DirectoryInfo(Path.Combine(work.FullName, "base") + Path.DirectorySeparatorChar)));
			Assert.That(ByName(new TarFile(archive)).Keys, Is.EquivalentTo(entries.Keys));
		}

		private static TarEntry NewEntry(string name, string text)
		{
			var entry = new TarEntry();
			entry.FileName = name;
			entry.Data = Encoding.ASCII.GetBytes(text);
			entry.Length = entry.Data.Length;
			// Rounds Length up to a whole number of 512-byte blocks: 5 bytes gives (5 + 511) / 512
			// * 512 = 512, and 700 gives 1211 / 512 * 512 = 1024.
			entry.PaddedLength = (entry.Length + 511) / 512 * 512;
			entry.FileType = FileType.Normal_File;
			entry.FileTypeForFileMode = FileTypeForFileMode.Regular_File;
			entry.OwnerAccessRights = AccessRights.Read_Write;
			entry.GroupAccessRights = AccessRights.Read;
			entry.OtherAccessRights = AccessRights.All_Denied;
			entry.ModificationTime = new DateTime(2020, 5, 17, 10, 30, 15);
			return entry;
		}

		[Test]
		public void EntriesAreWrittenAndReadBackFromAStream()
		{
			// 5 + 120 + 4 = 129 characters, longer than the 100-byte name field of a tar header,
			// so the name must survive the round trip some other way.
			string longName = "long/" + new string('n', 120) + ".txt";
			var tarFile = new TarFile();
			tarFile.AddTarEntry(NewEntry("one.txt", "first"));
			tarFile.AddTarEntries(new List<TarEntry> { NewEntry(longName, new string('x', 700)), NewEntry("LongLink-notes.txt", "third") });
			// Changes made through GetTarEntries persist into the written archive, and the first
			// entry is one.txt because entries keep the order in which they were added.
			tarFile.GetTarEntries().First().UserId = "1750";
			tarFile.GetTarEntries().First().GroupId = "144";

			var stream = new MemoryStream();
			tarFile.WriteTarFileToStream(stream, true);
			// The mode field holds the file type, then the owner, group and other rights, in octal.
			Assert.That(Encoding.ASCII.GetString(stream.ToArray(), 100, 6), Is.EqualTo("100640"));
			// Rewinds so the reader starts at the first header. The mode asserted above reads as
			// 100 for a regular file, then 6 for Read_Write, 4 for Read and 0 for All_Denied.
			stream.Position = 0;
			List<TarEntry> entries = new TarFile(stream).GetTarEntries().ToList();

			// Order is checked here with EqualTo, and the name beginning with LongLink must come
			// back as an ordinary file name.
			Assert.That(entries.Select(e => e.FileName), Is.EqualTo(new[] { "one.txt", longName, "LongLink-notes.txt" }));
			Assert.That(entries[1].Length, Is.EqualTo(700));
			// Data holds the padded 1024 bytes, which is why Text cuts at Length.
			Assert.That(entries[1].Data.Length, Is.EqualTo(1024));
			Assert.That(Text(entries[1]), Is.EqualTo(new string('x', 700)));
			Assert.That(Text(entries[2]), Is.EqualTo("third"));
			Assert.That(entries[0].OwnerAccessRights, Is.EqualTo(AccessRights.Read_Write));
			Assert.That(entries[0].GroupAccessRights, Is.EqualTo(AccessRights.Read));
			Assert.That(entries[0].OtherAccessRights, Is.EqualTo(AccessRights.All_Denied));
			// Whole seconds are used, so the time can be compared exactly after it passes through
			// the header.
			Assert.That(entries[0].ModificationTime, Is.EqualTo(new DateTime(2020, 5, 17, 10, 30, 15)));
			Assert.That(entries[0].UserId, Is.EqualTo("1750"));
			Assert.That(entries[0].GroupId, Is.EqualTo("144"));
		}

		[Test]
		public void ArchiveWrittenByTheTarToolIsRead()
		{
			WriteFile("docs/a.txt", "alpha");
			// --mode=754 gives every member rwx for the owner, r-x for the group and r-- for
			// others, which are the three rights checked below.
			var tar = Process.Start(new ProcessStartInfo("tar", "-cf out.tar --mode=754 docs") { WorkingDirectory = work.FullName, UseShellExecute = false });
			tar.WaitForExit();
			Assert.That(tar.ExitCode, Is.EqualTo(0));

			Dictionary<string, TarEntry> entries = ByName(new TarFile(new FileInfo(Path.Combine(work.FullName, "out.tar"))));

			// The tar program names the directory entry with a trailing slash, unlike the plain
			// "docs" that TarFile writes.
			Assert.That(entries.Keys, Is.EquivalentTo(new[] { "docs/", "docs/a.txt" }));
			Assert.That(Text(entries["docs/a.txt"]), Is.EqualTo("alpha"));
			Assert.That(entries["docs/a.txt"].OwnerAccessRights, Is.EqualTo(AccessRights.Read_Write_Execute));
			Assert.That(entries["docs/a.txt"].GroupAccessRights, Is.EqualTo(AccessRights.Read_Execute));
			Assert.That(entries["docs/a.txt"].OtherAccessRights, Is.EqualTo(AccessRights.Read));
		}

		[Test]
		public void MissingOrEmptyInputIsRefused()
		{
			// The casts choose the FileInfo and Stream constructor overloads. The message codes
			// are ARC-000-000 for a null file, ARC-000-001 for a null stream and ARC-000-003 for
			// an empty file.
			var nullFile = Assert.Throws<ArgumentNullException>(() => new TarFile((FileInfo)null));
			Assert.That(nullFile.Message, Does.StartWith("ARC-000-000"));
			var nullStream = Assert.Throws<ArgumentNullException>(() => new TarFile((Stream)null));
			Assert.That(nullStream.Message, Does.StartWith("ARC-000-001"));

			FileInfo empty = WriteFile("empty.tar", "");
			var emptyFile = Assert.Throws<IOException>(() => new TarFile(empty));
			Assert.That(emptyFile.Message, Does.StartWith("ARC-000-003"));
		}
	}
}
