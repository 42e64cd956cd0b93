/*
 * Lists the modes a reader-writer lock can be held in, plus None.
 */
namespace System.Threading
{
    public enum ReaderWriterLockSlimMode
    {
        None,
        Read,
        Write,
        UpgradeableRead,
    }
}
