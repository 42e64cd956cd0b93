using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// Base clase for implemenations of wrapping WCF channels, provides a full lifetime
    /// management. The base class ensures correct use of the OperationContextScope.
    /// </summary>
    /// <typeparam name="TService">Type of the WCF service to be wrapped.</typeparam>
    public abstract class CmcBaseTransactional<TService> : CmcBase<TService>
    {
        /// <summary>
        /// Each subclass decides how a channel token is created for a given ChannelTransactionMode.
        /// </summary>
        protected abstract ChannelTokenBase<TService> CreateChannelToken(ChannelTransactionMode mode);

        /// <summary>
        /// Initializes a new instance of the <see cref="CmcBaseTransactional&lt;TService&gt;" /> class.
        /// </summary>
        /// <param name="serviceLocator">The service locator.</param>
        protected CmcBaseTransactional(Microsoft.Practices.ServiceLocation.IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }
    }
}
