namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    /// Represents a method to be called when a message is to be dispatched to a synchronization context.
    /// </summary>
    /// <typeparam name="T">Returns type of the argument object.</typeparam>
    /// <param name="id">Id of the WCF-service instance doing the procedure.</param>
    /// <param name="args">Method arguments.</param>
    /// <returns>The return value from the delegate being invoked.</returns>
    public delegate T DoWorkCallback<T>(object id, params object[] args);
} 
