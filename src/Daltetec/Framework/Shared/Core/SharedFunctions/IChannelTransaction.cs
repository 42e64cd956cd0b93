using System; 
namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    /// Database transaction per channel.
    /// </summary>
    public interface IChannelTransaction : IDisposable 
    { 
        /// <summary>
        /// Rollbacks the transaction.
        /// </summary>
        void RollbackTransaction(); 
    } 
} 
