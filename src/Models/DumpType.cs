namespace WebApiDCS.Models
{
    /// <summary>
    /// The kind of a log dump (LogDump.Type); no caller names a member, so it has none.
    /// </summary>
    public enum DumpType
    {
    }
}
