namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{
    // ***********************************************************************
    /// <summary>
    /// Provides type safe access to primary key values.
    /// </summary>
    /// <typeparam name="T">Must have the type of the primary key.</typeparam>
    public interface IPrimaryKeyInfo<T> 
    { 
        // ***********************************************************************
        /// <summary>
        /// Gets primary key value for a specified key (=field/column).
        /// </summary>
        /// <param name="key">The key (=field/column).</param>
        /// <returns>T.</returns>
        T this[int key] { get; }
    } 
} 
