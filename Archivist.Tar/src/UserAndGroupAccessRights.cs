namespace Archivist.Tar
{
    /// <summary>
    /// Combinations of the set-uid, set-gid and sticky special access rights.
    /// </summary>
    public enum UserAndGroupAccessRights : int
    {
        /// <summary>
        /// The values are sequence numbers, not bit flags.
        /// </summary>
        None = 0,
        SetGid = 1,
        SetGid_Sticky = 2,
        SetUid = 3,
        SetUid_Sticky = 4,
        SetUid_SetGid = 5,
        SetUid_SetGid_Sticky = 6,
    }
}
