/*
 * Holds one tar archive entry as a plain record, with every header field and the entry's bytes
 * kept in private fields behind get/set properties that do no checks and derive nothing. Nothing
 * here computes or cross-checks Length, PaddedLength, Checksum or Data, so whoever fills an entry
 * must keep them consistent.
 */
namespace Archivist.Tar
{
	using System;

	public class TarEntry
	{
		private byte[] data;
		private string fileName;
		/// <summary>
		/// Length and PaddedLength are set independently, and neither setter updates the other or
		/// Data.
		/// </summary>
		private long length;
		private long paddedLength;
		private FileType fileType;
		private AccessRights ownerAccessRights;
		private AccessRights groupAccessRights;
		private AccessRights otherAccessRights;
		private SpecialAccessRights specialAccessRights;
		private DateTime modificationTime;
		private string ownerId;
		private string groupId;
		/// <summary>
		/// The checksum is stored as given and is never recomputed from the other fields.
		/// </summary>
		private long checksum;
		private string nameOfLinkedFile;
		private FileTypeForFileMode fileTypeForFileMode;

		public FileTypeForFileMode FileTypeForFileMode {
			get { return fileTypeForFileMode; }
			set { fileTypeForFileMode = value; }
		}

		public SpecialAccessRights SpecialAccessRights {
			get { return specialAccessRights; }
			set { specialAccessRights = value; }
		}

		public string NameOfLinkedFile {
			get { return nameOfLinkedFile; }
			set { nameOfLinkedFile = value; }
		}

		public long Checksum {
			get { return checksum; }
			set { checksum = value; }
		}

		/// <summary>
		/// UserId reads and writes the ownerId field, and no separate user field exists.
		/// </summary>
		public string UserId {
			get { return ownerId; }
			set { ownerId = value; }
		}

		public string GroupId {
			get { return groupId; }
			set { groupId = value; }
		}

		public DateTime ModificationTime {
			get { return modificationTime; }
			set { modificationTime = value; }
		}

		public AccessRights OwnerAccessRights {
			get { return ownerAccessRights; }
			set { ownerAccessRights = value; }
		}

		public AccessRights GroupAccessRights {
			get { return groupAccessRights; }
			set { groupAccessRights = value; }
		}

		public AccessRights OtherAccessRights {
			get { return otherAccessRights; }
			set { otherAccessRights = value; }
		}

		public FileType FileType {
			get { return fileType; }
			set { fileType = value; }
		}

		public long Length {
			get { return length; }
			set { length = value; }
		}

		public long PaddedLength {
			get { return paddedLength; }
			set { paddedLength = value; }
		}

		public string FileName {
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>
		/// The getter and setter pass the array reference itself, so later changes to the array are
		/// seen by both this entry and the caller.
		/// </summary>
		public byte[] Data {
			get { return data; }
			set { data = value; }
		}
	}
}
