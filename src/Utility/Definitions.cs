namespace Privevex.Noah.ActionConverters.Utility
{
    /// <summary>
    /// Both switches are true, so unread and unrecognised data is kept unless changed here.
    /// </summary>
    public static class Definitions
    {
        //whether to remove the data that has not been read in the GetXXXData() operation after removing the temp directory from disk
        // in case of generic event
        public static readonly bool bDontStripUnusedData = true;
        // in case of unrecognised event
        public static readonly bool bDontStripUndefinedData = true;
        // the unset value of a short
        public const short notassignedS = -32767;

    }
}
