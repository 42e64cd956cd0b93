namespace Daltetec.Framework.Shared.Core.SharedFunctions
{ 
    /// <summary>
    /// Interface INavigationContext
    /// </summary>
    public interface INavigationContext : IContext 
    { 
        // ***********************************************************************
        /// <summary>
        /// Gets a value indicating whether this instance is administrative context.
        /// </summary>
        /// <value><c>true</c> if this instance is administrative context; otherwise, <c>false</c>.</value>
        bool IsAdministrativeContext { get; }

        // ***********************************************************************
        /// <summary>
        /// Gets a value indicating whether this instance is ambient context.
        /// </summary>
        /// <value><c>true</c> if this instance is ambient context; otherwise, <c>false</c>.</value>
        bool IsAmbientContext { get; }

        // ***********************************************************************
        /// <summary>
        /// Gets a value indicating whether this instance is server context.
        /// </summary>
        /// <value><c>true</c> if this instance is server context; otherwise, <c>false</c>.</value>
        bool IsServerContext { get; } 
    } 
} 
