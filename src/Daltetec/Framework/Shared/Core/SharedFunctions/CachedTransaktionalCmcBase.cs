using System.Collections.Generic;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <typeparam name="TPoco">The type of poco.</typeparam>
    public abstract class CachedTransaktionalCmcBase<TService, TPoco> : CmcBaseTransactional<TService>
    {
        /// <summary>
        /// The list starts empty rather than null. The setter replaces the list outright and
        /// accepts null.
        /// </summary>
        private List<TPoco> _CmcPocos = new List<TPoco>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedTransaktionalCmcBase&lt;TService, TPoco&gt;" /> class.
        /// </summary>
        /// <param name="serviceLocator">The service locator.</param>
        protected CachedTransaktionalCmcBase(Microsoft.Practices.ServiceLocation.IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
        }

        /// <summary>
        /// Gets or sets the CMC POCOs.
        /// </summary>
        /// <value>The CMC POCOs.</value>
        public List<TPoco> CmcPocos
        {
            get { return _CmcPocos; }
            set { _CmcPocos = value; }
        }
    }
}
