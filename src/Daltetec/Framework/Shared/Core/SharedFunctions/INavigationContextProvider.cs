namespace Daltetec.Framework.Shared.Core.SharedFunctions
{ 
    /// <summary>
    /// Interface INavigationContextProvider
    /// </summary>
    public interface INavigationContextProvider 
    { 
        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        INavigationContext Context { get; set; } 
    } 
} 
