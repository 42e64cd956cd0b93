using System; 
namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    /// Interface IContext
    /// </summary>
    public interface IContext
    {
        // ***********************************************************************
        /// <summary>
        /// Gets the context id.
        /// </summary>
        /// <value>The context id.</value>
        Guid ContextId { get; } 
    } 
} 
