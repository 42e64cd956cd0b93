namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    /// Interface IContainerInitialized
    /// </summary>
    public interface IContainerInitialized 
    { 
        /// <summary>
        /// Starts execution at the end of container initialization process.
        /// </summary>
        void ContainerInitializeInstance(); 
    } 
} 
