/*
 * Reads and writes tar archives as an in-memory list of TarEntry objects, each holding the header
 * values and, for files, the whole content. An archive is built either from the file system or by
 * parsing a stream. From the file system, directories are walked depth-first and each file is read
 * fully. From a stream, ReadTarEntry turns each 512-byte header and its padded content into one
 * entry, and a GNU "L" entry renames the entry after it. WriteTarFileToStream writes the same list
 * in order: WriteTarEntry puts an "L" entry before any name of 100 or more characters, then the
 * checksummed header, then the content padded to a multiple of 512 bytes. Reading and writing
 * share the field widths and the mode-field positions used by WriteFileModeToStream and
 * GetFileTypeForFileMode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Archivist.Tar
{
    /// <summary>
    /// The tar file format The TAR file format stores information
    /// about a file before the file. The entry information includes
    /// the file name, owner, mode, length, and checksum. Hard and
    /// symbolic links are supported.
    ///
    /// The header block:
    /// <pre>
    /// 100 -> FileName
    /// 8 -> FileMode
    /// 8 -> OwnerId
    /// 8 -> Group Id
    /// 12 -> Length
    /// 12 -> ModificationTime
    /// 8 -> Checksum
    /// 1 -> FileType
    /// 100 -> nameOfLinkedFile Link name
    /// 255 -> Garbage
    ///</pre>
    /// </summary>
    public sealed class TarFile
    {
        /// <summary>
        /// Base for the modification-time field, which holds whole seconds after this instant as
        /// octal text; ReadTarEntry adds the parsed seconds to it and WriteTarEntry subtracts it.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);
        /// <summary>
        /// Entries in archive order; every constructor sets it, the stream constructor fills it in
        /// read order and WriteTarFileToStream writes it in that same order.
        /// </summary>
        private List<TarEntry> tarEntries;

        /// <summary>
        /// Initializes a new instance of the <see cref="TarFile"/> class.
        /// </summary>
        /// <param name="fileInfo">The tar file info</param>
        public TarFile(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException("fileInfo", "ARC-000-000: File info is null");
            }

            // Begin the TarFile reader
            this.tarEntries = new TarFile(new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read)).tarEntries;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TarFile"/> class.
        /// </summary>
        /// <param name="files">Files to be tarred</param>
        /// <param name="baseDirectory">Base directory of the associated files to be tarred</param>
        public TarFile(ICollection<FileSystemInfo> files, DirectoryInfo baseDirectory)
        {
            this.tarEntries = new List<TarEntry>();
            // Each directory adds itself and everything beneath it, and any other item adds one
            // entry. Names are cut from the full path by the length of baseDirectory's path, so
            // every item must lie below baseDirectory.
            foreach (FileSystemInfo fileSystemInfo in files)
            {
                if (fileSystemInfo is DirectoryInfo)
                {
                    this.tarEntries.AddRange(CreateTarEntriesFromDirectory(baseDirectory, (DirectoryInfo)fileSystemInfo));
                }
                else
                {
                    tarEntries.Add(CreateTarEntryFromFile(baseDirectory, fileSystemInfo));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TarFile"/> class.
        /// </summary>
        /// <param name="directoryInfo">Directory to create a tarfile from</param>
        public TarFile(DirectoryInfo directoryInfo)
        {
            this.tarEntries = new List<TarEntry>();
            // Using the parent as the base keeps the directory's own name at the front of every
            // entry name; for C:\data\logs the entries are named "logs", "logs\a.txt" and so on.
            this.tarEntries.AddRange(CreateTarEntriesFromDirectory(directoryInfo.Parent, directoryInfo));
        }

        ///<summary>
        /// Creates tarentries from the provided directory
        ///</summary>
        ///<param name="baseDirectory">Base directory used to set the TarEntry fileName</param>
        ///<param name="currentDirectory">Current directory</param>
        ///<returns>A list of TarEntries</returns>
        private static List<TarEntry> CreateTarEntriesFromDirectory(DirectoryInfo baseDirectory, DirectoryInfo currentDirectory)
        {
            var tarEntries = new List<TarEntry>();

            // Entries come out in pre-order: the directory itself, then its files, then each
            // subdirectory with its contents, so a directory entry always comes before what it
            // contains.
            tarEntries.Add(CreateTarEntryFromFile(baseDirectory, currentDirectory));

            if (currentDirectory.GetFiles() != null)
            {
                foreach (FileInfo file in currentDirectory.GetFiles())
                {
                    Console.WriteLine("Create file: {0}", file.FullName);
                    tarEntries.Add(CreateTarEntryFromFile(baseDirectory, file));
                }
            }

            if (currentDirectory.GetDirectories() != null)
            {
                foreach (DirectoryInfo childDirectory in currentDirectory.GetDirectories())
                {
                    tarEntries.AddRange(CreateTarEntriesFromDirectory(baseDirectory, childDirectory));
                }
            }

            return tarEntries;
        }

        /// <summary>
        /// Builds one entry from a file or a directory. The name is the path relative to
        /// baseDirectory and keeps the platform's separator characters.
        /// </summary>
        private static TarEntry CreateTarEntryFromFile(DirectoryInfo baseDirectory, FileSystemInfo tarFileInfo)
        {
            TarEntry tarEntry = new TarEntry();
            // The + 1 skips the path separator after the base path, which a base such as C:\ already
            // ends with. For example, base C:\a and C:\a\b.txt give "b.txt".
            tarEntry.FileName = tarFileInfo.FullName.Substring(baseDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);

            // Every entry built from the file system gets id "0" and read-write rights for owner,
            // group and others, whatever the file's own permissions are.
            tarEntry.UserId = "0";
            tarEntry.GroupId = "0";
            tarEntry.OwnerAccessRights = AccessRights.Read_Write;
            tarEntry.OtherAccessRights = AccessRights.Read_Write;
            tarEntry.GroupAccessRights = AccessRights.Read_Write;

            tarEntry.ModificationTime = tarFileInfo.LastWriteTimeUtc;

            // Directories get no Data and keep Length and PaddedLength at their defaults, so
            // WriteTarEntry writes only their header.
            if (tarFileInfo is DirectoryInfo)
            {
                tarEntry.FileType = FileType.Directory;
                tarEntry.FileTypeForFileMode = FileTypeForFileMode.Directory;
            }
            else
            {
                // The whole file is loaded into memory, so Data holds the content and Length its
                // size in bytes.
                FileStream fileStream = new FileStream(tarFileInfo.FullName, FileMode.Open, FileAccess.Read);
                try
                {
                    byte[] byteArray = new byte[fileStream.Length];
                    fileStream.Read(byteArray, 0, (int)fileStream.Length);
                    tarEntry.Data = byteArray;
                    tarEntry.Length = byteArray.Length;
                }
                finally
                {
                    fileStream.Close();
                }

                tarEntry.FileType = FileType.Normal_File;
                tarEntry.FileTypeForFileMode = FileTypeForFileMode.Regular_File;

                // Padding
                long remainder = (tarEntry.Length % 512);
                // Content occupies whole 512-byte blocks: a 1000-byte file has remainder 488 and
                // gets 1000 + 24 = 1024, while a 1024-byte file stays at 1024.
                tarEntry.PaddedLength = tarEntry.Length + (remainder == 0 ? 0 : 512 - remainder);
            }

            return tarEntry;
        }

        ///<summary>
        /// Initializes a new instance of the <see cref="TarFile" /> class from the
        /// given system.io.stream.
        ///</summary>
        ///<param name="inputStream">Stream to convert into a TarFile type.</param>
        public TarFile(Stream inputStream)
        {

            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream", "ARC-000-001: Input stream is null");
            }

            if (!inputStream.CanRead)
            {
                throw new IOException("ARC-000-002: Cannot read the stream.");
            }

            // Only FileStream lengths are checked here, since other streams need not support
            // Length; an empty stream of another kind ends in the read loop instead.
            if ((inputStream is FileStream) && inputStream.Length <= 0)
            {
                throw new IOException("ARC-000-003: Stream is empty");
            }

            this.tarEntries = new List<TarEntry>();

            try
            {
                // The loop continues while the last ReadTarEntry call returned a positive count.
                // An exception in the first read of a pass leaves bytesRead at 0 and ends the
                // loop. This covers both the all-zero end-of-archive block and the end of the
                // stream, because an empty name field makes GetBytesAsAsciiString throw.
                while (true)
                {
                    int bytesRead = 0;

                    try
                    {
                        var tarEntry = new TarEntry();
                        bytesRead = this.ReadTarEntry(inputStream, tarEntry);

                        // It is a "GNULongLinkFile" that contains the original tarEntry's original fileName.
                        if (tarEntry.FileType == FileType.Long_Link)
                        {
                            TarEntry originalTarEntry = new TarEntry();

                            // Finds the tarEntry that this "GNULongLinkFile" modifies.
                            bytesRead = this.ReadTarEntry(inputStream, originalTarEntry);
                            // The "L" entry's data is the full name padded with NULs to 512 bytes.
                            // GetBytesAsAsciiString trims the NULs, and the result replaces the
                            // 99-character name stored in the following header.
                            originalTarEntry.FileName = GetBytesAsAsciiString(tarEntry.Data, "data");

                            // Add the file
                            this.tarEntries.Add(originalTarEntry);
                        }
                        else
                        {
                            // Add the file
                            this.tarEntries.Add(tarEntry);
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are only logged here. The printed range starts at the current
                        // position, which lies after whatever part of the entry was already read.
                        if (inputStream is FileStream)
                        {
                            Console.WriteLine("Skipping unreadable block: Range = {0}-{1}, Message = {2}", inputStream.Position, inputStream.Position + 512, e.Message);
                        }
                        else
                        {
                            Console.WriteLine("Skipping unreadable block: Message = {0}", e.Message);
                        }
                    }

                    if (bytesRead <= 0)
                    {
                        break;
                    }

                }
            }
            finally
            {
                // The input stream is closed whichever way the loop ends, so callers cannot go on
                // reading from it.
                inputStream.Close();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TarFile"/> class.
        /// </summary>
        public TarFile()
        {
            tarEntries = new List<TarEntry>();
        }

        ///<summary>
        /// Adding a single <see cref="TarEntry"/> to the collection of TarEntries
        ///</summary>
        ///<param name="tarEntry">A <see cref="TarEntry"/> to be added</param>
        public void AddTarEntry(TarEntry tarEntry)
        {
            if (tarEntry == null)
            {
                throw new ArgumentNullException("tarEntry");
            }
            // Entries added directly must keep Data, Length and PaddedLength consistent, since
            // WriteTarEntry writes Length bytes of Data followed by PaddedLength minus Length zero
            // bytes.
            tarEntries.Add(tarEntry);
        }

        ///<summary>
        /// Adding multiple <see cref="TarEntry"/>'s to the collection of TarEntries
        ///</summary>
        ///<param name="newTarEntries">A collection of <see cref="TarEntry"/>'s to be added</param>
        public void AddTarEntries(ICollection<TarEntry> newTarEntries)
        {
            if (newTarEntries == null)
            {
                throw new ArgumentNullException("newTarEntries");
            }

            // The elements are not checked here; a null element fails later, when WriteTarEntry
            // reads its properties.
            tarEntries.AddRange(newTarEntries);
        }

        ///<summary>
        /// Returns a collection of <see cref="TarEntry"/>.
        ///</summary>
        public ICollection<TarEntry> GetTarEntries()
        {
            // The internal list itself is returned, so adding or removing through it changes what
            // WriteTarFileToStream writes.
            return tarEntries;
        }

        ///<summary>
        /// Writes the collection of TarEntries to the given <see cref="Stream"/>
        ///</summary>
        ///<param name="outputStream">The <see cref="Stream"/> that will recieve the TarEntrie's information</param>
        public void WriteTarFileToStream(Stream outputStream)
        {
            // With leaveOpen false, outputStream is closed once the archive has been written.
            WriteTarFileToStream(outputStream, false);
        }

        ///<summary>
        /// Writes the collection of TarEntries to the given <see cref="Stream"/>
        ///</summary>
        ///<param name="outputStream">The <see cref="Stream"/> that will recieve the TarEntrie's information</param>
        /// <param name="leaveOpen">Leave the stream open after writing to the stream</param>
        public void WriteTarFileToStream(Stream outputStream, bool leaveOpen)
        {

            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }


            try
            {
                // WriteTarEntry may change the entries it writes: empty ids become "0", and an
                // entry without Data gets Length 0.
                foreach (TarEntry tarEntry in tarEntries)
                {
                    Console.WriteLine(tarEntry.FileName);
                    WriteTarEntry(outputStream, tarEntry);
                }

            }
            finally
            {
                // The trailing zero bytes are written in the finally block, so they follow
                // whatever was written even when an entry throws. The stream constructor stops at
                // the first all-zero header.
                outputStream.WriteByte(0);
                outputStream.WriteByte(0);
                outputStream.Write(new byte[1024], 0, 1024);

                if (!leaveOpen)
                {
                    outputStream.Close();
                }
            }
        }

        /// <summary>
        /// Writes the 8-byte mode field as ASCII. Bytes 0-1 hold the type code, byte 2 is '0', and
        /// bytes 3, 4 and 5 take owner, group and other rights in that order. Byte 6 is a space and
        /// byte 7 is 0. GetFileTypeForFileMode and the read side use the same positions, and the read
        /// side also takes the seven mode digits that the tar tool writes.
        /// </summary>
        internal static void WriteFileModeToStream(Stream stream, TarEntry tarEntry)
        {
            var modeField = new byte[8];

            FileTypeForFileMode fileMode = tarEntry.FileTypeForFileMode;
            // Set file mode type.
            if (fileMode.Equals(FileTypeForFileMode.Regular_File))
            {
                modeField[0] = (byte)'1';
                modeField[1] = (byte)'0';
            }
            else if (fileMode.Equals(FileTypeForFileMode.Symbolic_Link))
            {
                modeField[0] = (byte)'1';
                modeField[1] = (byte)'2';
            }
            else if (fileMode.Equals(FileTypeForFileMode.Socket))
            {
                modeField[0] = (byte)'1';
                modeField[1] = (byte)'4';
            }
            else if (fileMode.Equals(FileTypeForFileMode.Fifo))
            {
                modeField[0] = (byte)' ';
                modeField[1] = (byte)'1';
            }
            else if (fileMode.Equals(FileTypeForFileMode.Character_Device))
            {
                modeField[0] = (byte)' ';
                modeField[1] = (byte)'2';
            }
            else if (fileMode.Equals(FileTypeForFileMode.Directory))
            {
                modeField[0] = (byte)' ';
                modeField[1] = (byte)'4';
            }
            else if (fileMode.Equals(FileTypeForFileMode.Block_Device))
            {
                modeField[0] = (byte)' ';
                modeField[1] = (byte)'6';
            }
            else
            {
                // Null and any unlisted value get two spaces, which GetFileTypeForFileMode reads
                // back as Null.
                modeField[0] = (byte)' ';
                modeField[1] = (byte)' ';
            }

            modeField[2] = (byte)'0';

            // AccessRights values are the ASCII digits themselves, so the cast writes the
            // character directly; Read_Write becomes '6'.
            modeField[3] = (byte)tarEntry.OwnerAccessRights;
            modeField[4] = (byte)tarEntry.GroupAccessRights;
            modeField[5] = (byte)tarEntry.OtherAccessRights;

            // The 7th char is a space, the last one stays 0.
            modeField[6] = (byte)' ';

            stream.Write(modeField, 0, 8);
        }
        /// <summary>
        /// Parses an octal length field. Only digits, spaces and NUL bytes are accepted. For example,
        /// "00000001750 " and "00000001750" + NUL give 1000.
        /// </summary>
        internal static long GetFileLength(byte[] length)
        {
            if (length == null)
            {
                throw new ArgumentNullException("length", "ARC-000-009: File length is null");
            }

            if (length.Length == 0)
            {
                throw new ArgumentException("ARC-000-012: Length field is empty.");
            }

            if (!IsNumber(length))
            {
                throw new ArgumentException("ARC-000-011: Length field contain non-numeric characters.");
            }

            // The field is trimmed of spaces, then of NUL bytes, before the base-8 conversion.
            // IsNumber lets the digits 8 and 9 through, and Convert.ToInt64 then rejects them with
            // a FormatException.
            return Convert.ToInt64(Encoding.ASCII.GetString(length).Trim().Trim(new[] { (char)0 }), 8);
        }



        /// <summary>
        /// Trims NUL bytes first and whitespace second, so a padded id field such as "     0 "
        /// followed by NUL yields "0". Bytes above 127 are rejected before decoding, and an all-NUL
        /// field ends up empty and throws.
        /// </summary>
        internal static string GetBytesAsAsciiString(byte[] value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "ARC-000-004: Name = " + name);
            }

            if (IsAscii(value) == false)
            {
                throw new ArgumentException("ARC-000-006: Non-ascii value. Name = " + name);
            }

            string returnValue = Encoding.ASCII.GetString(value).Trim(new[] { (char)0 }).Trim();

            if (String.IsNullOrEmpty(returnValue))
            {
                throw new ArgumentException("ARC-000-005: Value is empty. Name = " + name);
            }
            return returnValue;
        }

        /// <summary>
        /// Reads one 512-byte header (nine fields of 257 bytes, then 255 unused bytes) and then the
        /// padded content, filling tarEntry field by field. It returns the number of content bytes
        /// read, or, for an entry without content, the count from reading the last 255 header
        /// bytes. Any exception other than a bad rights digit reaches the caller.
        /// </summary>
        internal int ReadTarEntry(Stream stream, TarEntry tarEntry)
        {
            var fileName = new byte[100];
            var fileMode = new byte[8];
            var userId = new byte[8];
            var groupId = new byte[8];
            var length = new byte[12];
            var modificationTime = new byte[12];
            var checksum = new byte[8];
            var linkIndicator = new byte[1];
            var nameOfLinkedFile = new byte[100];
            var garbage = new byte[255];

            // Fields are read in header order, so the widths fix the offsets: the checksum starts
            // at byte 148, the type byte at 156 and the linked name at 157.
            int returnValue = stream.Read(fileName, 0, 100);
            returnValue = stream.Read(fileMode, 0, 8);
            returnValue = stream.Read(userId, 0, 8);
            returnValue = stream.Read(groupId, 0, 8);
            returnValue = stream.Read(length, 0, 12);
            returnValue = stream.Read(modificationTime, 0, 12);
            returnValue = stream.Read(checksum, 0, 8);
            returnValue = stream.Read(linkIndicator, 0, 1);
            returnValue = stream.Read(nameOfLinkedFile, 0, 100);
            returnValue = stream.Read(garbage, 0, 255);

            // An empty name throws here, before any other field is parsed.
            tarEntry.FileName = GetBytesAsAsciiString(fileName, "fileName");

            // A bad rights digit makes GetAccessRightsFor throw IOException. It is logged, and the
            // entry keeps whatever rights were set before the failing digit.
            try
            {

                tarEntry.FileTypeForFileMode = GetFileTypeForFileMode(fileMode[0], fileMode[1]);
                tarEntry.SpecialAccessRights = GetSpecialAccessRightsFor(fileMode[2]);
                // Seven mode digits, as the tar tool writes them, put the rights one byte further on.
                int rights = (fileMode[6] >= '0' && fileMode[6] <= '7') ? 4 : 3;
                // For tar's "0000644" plus NUL, byte 6 is '4', so the rights start at byte 4 and
                // read 6, 4, 4. For this writer's "100666 " byte 6 is a space, so they start at
                // byte 3.
                tarEntry.OwnerAccessRights = GetAccessRightsFor(fileMode[rights]);
                tarEntry.GroupAccessRights = GetAccessRightsFor(fileMode[rights + 1]);
                tarEntry.OtherAccessRights = GetAccessRightsFor(fileMode[rights + 2]);

            }
            catch (IOException ioe)
            {
                Console.WriteLine(ioe.Message + ":" + tarEntry.FileName);
            }

            // Both id fields must hold some ASCII text other than NULs and spaces; otherwise
            // GetBytesAsAsciiString throws and the entry is not added.
            tarEntry.UserId = GetBytesAsAsciiString(userId, "ownerId");
            tarEntry.GroupId = GetBytesAsAsciiString(groupId, "groupId");
            tarEntry.Length = GetFileLength(length);

            // Add padding
            long remainder = (tarEntry.Length % 512);
            // This is the same 512-byte rounding the writer uses; a 150-byte long-name entry gets
            // PaddedLength 512.
            tarEntry.PaddedLength = tarEntry.Length + (remainder == 0 ? 0 : 512 - remainder);

            // Both fields are octal text: the time counts seconds after UnixEpoch, and the
            // checksum is kept as read.
            tarEntry.ModificationTime = UnixEpoch.AddSeconds(Convert.ToInt64(Encoding.ASCII.GetString(modificationTime).Trim().Trim(new[] { (char)0 }), 8));
            tarEntry.Checksum = Convert.ToInt64(Encoding.ASCII.GetString(checksum).Trim().Trim(new[] { (char)0 }), 8);

            // An unknown type byte is logged and treated as a normal file.
            tarEntry.FileType = GetFileTypeFor(linkIndicator[0]);

            // Content is read only when Length is non-zero. The size check rejects a PaddedLength
            // that cannot serve as a byte-array length or, on a seekable stream, that runs past
            // the end of the stream.
            if (tarEntry.Length != 0)
            {
                // get content
                if (tarEntry.PaddedLength > int.MaxValue || (stream.CanSeek && tarEntry.PaddedLength > stream.Length - stream.Position))
                {
                    throw new IOException("ARC-000-013: Length field exceeds the available data: Length = " + tarEntry.Length);
                }

                byte[] data;
                using (var content = new MemoryStream())
                {
                    // Reads in 8192-byte chunks until PaddedLength bytes arrive or the stream
                    // ends; a 1000-byte entry asks for min(8192, 1024) = 1024 bytes in a single
                    // read.
                    var buffer = new byte[8192];
                    long remaining = tarEntry.PaddedLength;
                    int read;
                    while (remaining > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0)
                    {
                        content.Write(buffer, 0, read);
                        remaining -= read;
                    }

                    // Missing padding alone is accepted. Only a shortfall below Length throws, and
                    // SetLength fills any missing padding with zeros, so Data always has
                    // PaddedLength bytes.
                    if (content.Length < tarEntry.Length)
                    {
                        throw new IOException("ARC-000-014: Entry data is incomplete: Name = " + tarEntry.FileName);
                    }

                    content.SetLength(tarEntry.PaddedLength);
                    data = content.ToArray();
                    // The count is what was actually read, and the stream constructor uses it to
                    // decide whether to go on.
                    returnValue = (int)(tarEntry.PaddedLength - remaining);
                }
                tarEntry.Data = data;
            }
            else
            {
                tarEntry.Data = new byte[0];
            }

            return returnValue;
        }

        /// <summary>
        /// Names under 100 characters are copied as they are. Longer ones are cut to 99 characters
        /// so the last byte stays NUL, and the preceding "L" entry carries the full name.
        /// Characters outside ASCII are encoded as '?'.
        /// </summary>
        internal static void WriteFileNameToStream(Stream stream, string fileName)
        {
            var encodedFileNameFixedSize = new byte[100];

            if (fileName.Length < 100)
            {
                Encoding.ASCII.GetBytes(fileName).CopyTo(encodedFileNameFixedSize, 0);
            }
            else
            {
                Encoding.ASCII.GetBytes(fileName.Substring(0, 99)).CopyTo(encodedFileNameFixedSize, 0);
            }

            stream.Write(encodedFileNameFixedSize, 0, 100);
        }

        private static void CopyFromDecimalToOctal(Int32 srcValue, byte[] destArray)
        {
            // Writes the octal digits right-aligned in 11 characters, followed by a space: 1000
            // gives "       1750 ".
            Encoding.ASCII.GetBytes(Convert.ToString(srcValue, 8).PadLeft(11).PadRight(12)).CopyTo(destArray, 0);
        }

        private static void WriteIdToStream(Stream stream, string id)
        {
            var idField = new byte[8];

            if (id.Length > 7)
            {
                throw new ArgumentException("The owner or group id is more than 7 characters: ID = " + id);
            }

            // The id is right-aligned in six characters and followed by a space, and the eighth
            // byte stays NUL; "0" gives "     0 " then NUL. Ids over seven characters throw above.
            Encoding.UTF8.GetBytes(id.PadLeft(6).PadRight(7)).CopyTo(idField, 0);
            stream.Write(idField, 0, 8);
        }

        /// <summary>
        /// Writes one entry: an optional "L" entry for a long name, then a header built in
        /// headerStream, checksummed and copied out, then 255 NUL bytes and the padded content.
        /// </summary>
        private void WriteTarEntry(Stream stream, TarEntry tarEntry)
        {
            // Missing ids are set to "0" on the entry itself, because WriteIdToStream needs a
            // non-null string.
            if (String.IsNullOrEmpty(tarEntry.GroupId))
            {
                tarEntry.GroupId = "0";
            }

            if (String.IsNullOrEmpty(tarEntry.UserId))
            {
                tarEntry.UserId = "0";
            }

            // An entry without content is written with length 0, so no data blocks follow its
            // header.
            if (tarEntry.Data == null || tarEntry.Data.Length == 0)
            {
                tarEntry.Length = 0;
            }

            Stream headerStream = new MemoryStream();

            // Special tar file
            if (tarEntry.FileName.Length >= 100 && tarEntry.FileType != FileType.Long_Link)
            {
                // A name of 100 or more characters gets a preceding "././@LongLink" entry of type
                // "L" whose data is the full name. The recursive call writes it as an ordinary
                // entry; its short name and Long_Link type stop any further recursion. A
                // 150-character name gives Length 150 and PaddedLength 512.
                TarEntry longTarEntry = new TarEntry();

                longTarEntry.FileName = "././@LongLink";
                longTarEntry.FileType = tarEntry.FileType;
                longTarEntry.FileTypeForFileMode = tarEntry.FileTypeForFileMode;
                longTarEntry.GroupAccessRights = tarEntry.GroupAccessRights;
                longTarEntry.GroupId = tarEntry.GroupId;
                longTarEntry.ModificationTime = DateTime.Now;
                longTarEntry.OtherAccessRights = tarEntry.OtherAccessRights;
                longTarEntry.OwnerAccessRights = tarEntry.OwnerAccessRights;
                longTarEntry.SpecialAccessRights = tarEntry.SpecialAccessRights;
                longTarEntry.UserId = tarEntry.UserId;
                longTarEntry.Length = tarEntry.FileName.Length;
                longTarEntry.FileType = FileType.Long_Link;

                // Add padding
                long remainder = (longTarEntry.Length % 512);
                longTarEntry.PaddedLength = longTarEntry.Length + (remainder == 0 ? 0 : 512 - remainder);

                longTarEntry.Data = Encoding.ASCII.GetBytes(tarEntry.FileName); // Data needs to preserve the filename, not the content

                WriteTarEntry(stream, longTarEntry);
            }
            WriteFileNameToStream(headerStream, tarEntry.FileName);
            WriteFileModeToStream(headerStream, tarEntry);

            WriteIdToStream(headerStream, tarEntry.UserId);
            WriteIdToStream(headerStream, tarEntry.GroupId);

            Console.WriteLine("A");
            byte[] encodedLength = new byte[12];
            // The length goes through the same octal formatting as the time: 11 characters, then a
            // space, with no NUL.
            CopyFromDecimalToOctal((Int32)tarEntry.Length, encodedLength);
              
            headerStream.Write(encodedLength, 0, 12);

            byte[] modTimeEncoded = new byte[12];

            TimeSpan ts = tarEntry.ModificationTime - UnixEpoch;

            // Days, hours, minutes and seconds add up to the whole seconds since the epoch,
            // dropping any fraction; one day and 5 seconds gives 86405.
            long modificationTimeInSeconds = ((((ts.Days * 24 + ts.Hours) * 60) + ts.Minutes) * 60) + ts.Seconds;

            CopyFromDecimalToOctal((Int32)modificationTimeInSeconds, modTimeEncoded);
            headerStream.Write(modTimeEncoded, 0, 12);

            byte[] checksumField = new[] { (byte)0x20, (byte)0x20, (byte)0x20, (byte)0x20, (byte)0x20, (byte)0x20, (byte)0x20, (byte)0x20 }; // checksum field is filled with spaces for calculating, see tar specification p.12
            // The eight spaces stand in for the checksum while the header is summed, adding 8 × 32
            // = 256.
            headerStream.Write(checksumField, 0, 8);
            Console.WriteLine("B");

            byte[] fileType = new byte[1];
            // The type byte is the FileType value itself, such as '0' for a normal file or 'L' for
            // a long name.
            fileType[0] = (byte)tarEntry.FileType;
            headerStream.Write(fileType, 0, 1);

            byte[] nameOfLinkedFile = new byte[100];

            if (!String.IsNullOrEmpty(tarEntry.NameOfLinkedFile))
            {
                Encoding.ASCII.GetBytes(tarEntry.NameOfLinkedFile).CopyTo(nameOfLinkedFile, 0);
            }

            headerStream.Write(nameOfLinkedFile, 0, 100);
            Console.WriteLine("C");

            // Get the scratch file filled with the header file values
            byte[] rawBytes = new byte[headerStream.Length];
            // The checksum is the sum of the 257 header bytes as unsigned values; the 255 NUL
            // bytes written afterwards add nothing to it.
            int checksum = 0;

            // The writes left the position at the end, so the stream is rewound before the bytes
            // are summed.
            headerStream.Position = 0;

            for (int i = 0; i < rawBytes.Length; i++)
            {
                int result = headerStream.ReadByte();

                rawBytes[i] = (byte)result;
                checksum += result;
            }
            Console.WriteLine("D");

            // The checksum is stored as octal digits right-aligned in six characters, then NUL and
            // a space; a sum of 5000 gives " 11610".
            Encoding.ASCII.GetBytes(Convert.ToString(checksum, 8).PadLeft(6)).CopyTo(checksumField, 0);
            checksumField[6] = (byte)0;
            checksumField[7] = (byte)' ';
            checksumField.CopyTo(rawBytes, 148); // offset of the checksum field in the header

            // output the header
            stream.Write(rawBytes, 0, rawBytes.Length); // copy the scratch MemoryStream to the main output stream.

            // The 255 NUL bytes complete the 512-byte header block after the 257 bytes written
            // above.
            byte[] workspace255FilledWithNulls = new byte[255];
            stream.Write(workspace255FilledWithNulls, 0, 255);

            Console.WriteLine("E");
            // output the content of the file.
            if (tarEntry.Data != null)
            {
                // Only entries with Data get content: Length bytes of Data, then zeros up to
                // PaddedLength. So PaddedLength must be at least Length, and Data must hold at
                // least Length bytes.
                int paddingBytesRequired = (int)(tarEntry.PaddedLength - tarEntry.Length);
                stream.Write(tarEntry.Data, 0, (int)tarEntry.Length);
                stream.Write(new byte[paddingBytesRequired], 0, paddingBytesRequired);
            }

            Console.WriteLine("H");
            stream.Flush();
            Console.WriteLine("G");
        }

        private ICollection<TarEntryExceptions> VerifyTarEntry(TarEntry tarEntry)
        {
            var returnValue = new List<TarEntryExceptions>();

            if (String.IsNullOrEmpty(tarEntry.FileName))
            {
                returnValue.Add(TarEntryExceptions.FileNameEmptyOrNull);
            }

            if (!(tarEntry.FileType.Equals(FileType.Null)) && String.IsNullOrEmpty(tarEntry.NameOfLinkedFile))
            {
                returnValue.Add(TarEntryExceptions.MissingFileNameForLinkIndicator);
            }

            if (!(tarEntry.FileType.Equals(FileType.Null)) && tarEntry.Length != 0)
            {
                returnValue.Add(TarEntryExceptions.LinkedFileContainsData);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads back the two-byte type code that WriteFileModeToStream writes. Any other pair,
        /// including "00" from tar's seven-digit modes, yields Null.
        /// </summary>
        private static FileTypeForFileMode GetFileTypeForFileMode(byte value, byte value2)
        {
            if (value == (byte)'1')
            {
                switch (value2)
                {
                    case (byte)'0':
                        return FileTypeForFileMode.Regular_File;
                    case (byte)'2':
                        return FileTypeForFileMode.Symbolic_Link;
                    case (byte)'4':
                        return FileTypeForFileMode.Socket;
                }
            }
            else if (value == (byte)' ')
            {
                switch (value2)
                {
                    case (byte)'1':
                        return FileTypeForFileMode.Fifo;
                    case (byte)'2':
                        return FileTypeForFileMode.Character_Device;
                    case (byte)'4':
                        return FileTypeForFileMode.Directory;
                    case (byte)'6':
                        return FileTypeForFileMode.Block_Device;
                }
            }
            return FileTypeForFileMode.Null;
        }

        private static SpecialAccessRights GetSpecialAccessRightsFor(byte value)
        {
            // Special rights are ignored by this tar handling implementation.
            return SpecialAccessRights.All_Cleared;
        }

        /// <summary>
        /// Maps one ASCII octal digit to the matching rights. Any other byte throws IOException,
        /// which ReadTarEntry catches.
        /// </summary>
        private static AccessRights GetAccessRightsFor(byte value)
        {
            switch (value)
            {
                case (byte)'0':
                    return AccessRights.All_Denied;
                case (byte)'1':
                    return AccessRights.Execute;
                case (byte)'2':
                    return AccessRights.Write;
                case (byte)'3':
                    return AccessRights.Write_Execute;
                case (byte)'4':
                    return AccessRights.Read;
                case (byte)'5':
                    return AccessRights.Read_Execute;
                case (byte)'6':
                    return AccessRights.Read_Write;
                case (byte)'7':
                    return AccessRights.Read_Write_Execute;
                default:
                    throw new IOException("ARC-000-008: Unrecognized file access: Value = " + value);
            }
        }

        /// <summary>
        /// Maps the header type byte, '0' to '7' or 'L', to FileType.
        /// </summary>
        private static FileType GetFileTypeFor(byte value)
        {
            switch (value)
            {
                case (byte)'0':
                    return FileType.Normal_File;
                case (byte)'1':
                    return FileType.Hard_Link;
                case (byte)'2':
                    return FileType.Symbolic_Link;
                case (byte)'3':
                    return FileType.Character_Special;
                case (byte)'4':
                    return FileType.Block_Special;
                case (byte)'5':
                    return FileType.Directory;
                case (byte)'6':
                    return FileType.Fifo;
                case (byte)'7':
                    return FileType.Contiguous_File;
                case (byte)'L':
                    return FileType.Long_Link;
                default:
                    Console.Error.WriteLine("Unknown File Type");
                    return FileType.Normal_File;
            }
        }

        /// <summary>
        /// A byte above 127 fails the check; an empty array passes.
        /// </summary>
        private static bool IsAscii(byte[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] > 127)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Spaces and NUL bytes are skipped and every other byte must be an ASCII digit.
        /// </summary>
        private static bool IsNumber(byte[] value)
        {
            // An empty field, or one made only of spaces and NULs, also passes.
            for (int i = 0; i < value.Length; i++)
            {
                int checkValue = value[i];

                if (checkValue == ' ' || checkValue == 0)
                {
                    continue;
                }

                if (checkValue < '0' || checkValue > '9')
                {
                    return false;
                }
            }

            return true;
        }
    }
}
