/*
 * Names how work is run: none, serially or in parallel.
 */
namespace System.Linq
{   
    public enum ExecutionMode
    {
        None,
        Serial,
        Parallel,
    }
}
