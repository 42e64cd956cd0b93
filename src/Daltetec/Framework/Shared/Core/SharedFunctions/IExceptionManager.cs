using System; 

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    ///	Defines the signature for a manager that allows consumers to propagate and replace exceptions.
    /// <remarks>
    /// The exception manager takes exceptions and executes a policy that may choose to propagate either the 
    /// exception itself, a chain of exceptions or a replacement exception.
    /// </remarks>
    /// </summary>
    /// <product>$root$</product>
    public interface IExceptionManager 
    { 
        /// <summary>
        /// Processes in the default policy the specified action and returns a value indicating whether the action succeeds.
        /// </summary>
        /// <param name="action">The action to handle.</param>
        /// <returns><c>True</c> when an exception is handled inside of an policy of the type Notifying(= set Handled true), otherwise <c>false</c>.</returns>
        /// <product>$root$</product>
        bool Process(Action action);

        /// <summary>
        /// Processes the specified policy for the action and returns a value indicating whether the action succeeds.
        /// </summary>
        /// <param name="action">The action to handle.</param>
        /// <param name="policy">The policy.</param>
        /// <returns><c>True</c> when an exception is handled inside of an policy of the type Notifying(= set Handled true), otherwise <c>false</c>.</returns>
        /// <product>$root$</product>
        bool Process(Action action, ExceptionPolicy policy);

        /// <summary>
        /// Processes in the default policy the specified function and returns a value indicating whether the function succeeds.
        /// </summary>
        /// <typeparam name="TResult">The type being returned.</typeparam>
        /// <param name="func">The function to handle.</param>
        /// <param name="defaultResult">Default value of the result. null for reference types (=class).</param>
        /// <returns>In case a no exception occured func's result will be returned. Otherwise the defaultResult.</returns>
        /// <product>$root$</product>
        TResult Process<TResult>(Func<TResult> func, TResult defaultResult);

        /// <summary>
        /// Processes the specified policy for the function and returns a value indicating whether the function succeeds.
        /// </summary>
        /// <typeparam name="TResult">The type being returned.</typeparam>
        /// <param name="func">The function to handle.</param>
        /// <param name="defaultResult">Default value of the result. null for reference types (=class).</param>
        /// <param name="policy">The policy.</param>
        /// <returns>In case a no exception occured func's result will be returned. Otherwise the defaultResult.</returns>
        /// <product>$root$</product>
        TResult Process<TResult>(Func<TResult> func, TResult defaultResult, ExceptionPolicy policy);

        // ***********************************************************************
        /// <summary>
        /// Rethrows the recommended.
        /// </summary>
        /// <param name="exceptionToHandle">The exception to handle.</param>
        /// <param name="policy">The policy.</param>
        /// <returns>Tuple&lt;System.Boolean, System.Exception&gt;.</returns>
        Tuple<bool, Exception> RethrowRecommended(Exception exceptionToHandle, ExceptionPolicy policy);
    } 
} 
