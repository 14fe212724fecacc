using System.IO;

namespace Archivist.Tar
{
    /// <summary>
    /// Each value is the ASCII octal digit written in the mode field, so a byte cast gives the
    /// stored character.
    /// </summary>
    public enum AccessRights : int
    {
        All_Denied = '0',
        Execute = '1',
        Write = '2',
        Write_Execute = '3',
        Read = '4',
        Read_Execute = '5',
        Read_Write = '6',
        Read_Write_Execute = '7',
    }

    /// <summary>
    /// Bit values: 4 is set-uid, 2 is set-gid and 1 is sticky. Reading always yields All_Cleared.
    /// </summary>
    public enum SpecialAccessRights : int
    {
        All_Cleared = 0,
        Sticky = 1,
        Gid = 2,
        Gid_Sticky = 3,
        Uid = 4,
        Uid_Sticky = 5,
        Uid_Gid = 6,
        Uid_Gid_Sticky = 7,
    }

    /// <summary>
    /// These values are enum ordinals, not stored bytes. WriteFileModeToStream maps each one to its
    /// two characters.
    /// </summary>
    public enum FileTypeForFileMode : int
    {
        /// <summary>
        /// Stored as 14
        /// </summary>
        Socket = 0,
        /// <summary>
        /// Stored as 12
        /// </summary>
        Symbolic_Link = 1,
        /// <summary>
        /// Stored as 10
        /// </summary>
        Regular_File = 2,
        /// <summary>
        /// Stored as 06
        /// </summary>
        Block_Device = 3,
        /// <summary>
        /// Stored as 04
        /// </summary>
        Directory = 4,
        /// <summary>
        /// Stored as 02
        /// </summary>
        Character_Device = 5,
        /// <summary>
        /// Stored as 01
        /// </summary>
        Fifo = 6,
        /// <summary>
        /// No fileMode attached
        /// </summary>
        Null = 7,
    }

    /// <summary>
    /// Each value is the exact typeflag byte written at header offset 156.
    /// </summary>
    public enum FileType : byte
    {
        /// <summary>
        /// Stored as '0'.
        /// </summary>
        Normal_File = (byte)'0',
        /// <summary>
        /// Stored as '1'.
        /// </summary>
        Hard_Link = (byte)'1',
        /// <summary>
        /// Stored as '2'.
        /// </summary>
        Symbolic_Link = (byte)'2',
        /// <summary>
        /// Stored as '3'.
        /// </summary>
        Character_Special = (byte)'3',
        /// <summary>
        /// Stored as '4'.
        /// </summary>
        Block_Special = (byte)'4',
        /// <summary>
        /// Stored as '5'.
        /// </summary>
        Directory = (byte)'5',
        /// <summary>
        /// Stored as '6'.
        /// </summary>
        Fifo = (byte)'6',
        /// <summary>
        /// Stored as '7'.
        /// </summary>
        Contiguous_File = (byte)'7',
        /// <summary>
        /// Stored as 'L'
        /// </summary>
        Long_Link = (byte)'L',
        /// <summary>
        /// No istance is created
        /// </summary>
        Null = (byte)'M',
    }

    /// <summary>
    /// The kinds of problem VerifyTarEntry reports.
    /// </summary>
    public enum TarEntryExceptions : int
    {
        FileNameEmptyOrNull = 0,
        ChecksumEmptyOrNull = 1,
        InvalidLinkIndicator = 2,
        LinkedFileContainsData = 3,
        MissingFileNameForLinkIndicator = 4,
    }
}
