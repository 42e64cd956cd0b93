namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions 
{ 
    /// <summary>
    /// Defines the lifetime policy to use in a inversion of control container.
    /// </summary>
    public enum LifetimePolicy 
    { 
        /// <summary>
        /// The none
        /// </summary>
        None,
        /// <summary>
        /// A new instance is created for each requested service
        /// </summary>
        Transient,

        /// <summary>
        /// One instance is created in a parent container and used in all child containers
        /// </summary>
        ContainerControlled,

        /// <summary>
        /// One instance is created in each container, and all calls to resolve get requests
        /// go to this container
        /// </summary>
        Hierarchical,

    } 
} 
