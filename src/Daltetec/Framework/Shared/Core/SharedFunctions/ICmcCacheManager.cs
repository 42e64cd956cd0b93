using System; 
namespace Daltetec.Framework.Shared.Core.SharedFunctions
{ 
    /// <summary>
    /// A sender registers a callback that takes a bool. Each sender can register its own action for
    /// cache invalidation.
    /// </summary>
    public interface ICmcCacheManager 
    { 
        /// <summary>
        /// Registers the cache action. This registered method is invoked if a certain amount of time has exceeded
        /// that cache data is to be invalidated.
        /// </summary>
        /// <param name="sender">The sender of the action.</param>
        /// <param name="cacheAction">The cache action that should be performed.</param>
        /// <product>S+ E8</product>
        void RegisterCacheAction(object sender, Action<bool> cacheAction);
    } 
} 
