/*
 * Runs caller code under Enterprise Library exception policies and decides whether a failure is
 * rethrown, replaced or swallowed. Each Process overload picks one of two paths using the same
 * test: a server context with no current WCF OperationContext. On that path, failures pass through
 * the General and Unhandled policies, are logged and become the default result. Elsewhere the
 * chosen policy, General by default, decides through RethrowRecommended. The action overloads
 * return true on success and false when a failure was swallowed.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    internal class ExceptionManagerImpl : IExceptionManager
    {
        private Microsoft.Practices.ServiceLocation.IServiceLocator _ServiceLocator;
        private Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionManager _Manager;
        /// <summary>
        /// Resolved from the service locator on the first Context read, so the provider need not be
        /// available when this object is constructed.
        /// </summary>
        private Lazy<INavigationContextProvider> _NavigationContextProvider;

        private INavigationContext Context
        {
            get { return _NavigationContextProvider.Value.Context; }
        }

        public ExceptionManagerImpl(Microsoft.Practices.ServiceLocation.IServiceLocator serviceLocator, Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionManager manager)
        {
            _ServiceLocator = serviceLocator;
            _Manager = manager;
            _NavigationContextProvider = new Lazy<INavigationContextProvider>(() => _ServiceLocator.GetInstance<INavigationContextProvider>());
        }

        public bool Process(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return Process(() =>
            {
                action();
                return true;
            }, false);
        }

        public TResult Process<TResult>(Func<TResult> func, TResult defaultResult)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // Only the server-without-OperationContext case is handled here. Every other case goes
            // to the policy overload with General, which sends this case back, so the two call
            // each other at most once while the context is unchanged.
            if (!(Context.IsServerContext && OperationContext.Current == null))
            {
                return Process(func, defaultResult, ExceptionPolicy.General);
            }

            TResult result;
            try
            {
                result = func();
            }
            catch (Exception exception)
            {
                var handled = exception;

                // General runs first, and any replacement it returns is what Unhandled then sees.
                // For example, if General swaps an exception for another, Unhandled handles and
                // logs the swapped one. The rethrow flags are ignored here.
                var recommendation = RethrowRecommended(handled, ExceptionPolicy.General);
                handled = recommendation.Item2 ?? handled;

                recommendation = RethrowRecommended(handled, ExceptionPolicy.Unhandled);
                handled = recommendation.Item2 ?? handled;

                LoggingHelper.Write(TraceEventType.Verbose, "Interne Exception (keine Clientkommunikation) vom Typ {0}.", new object[] { handled.GetType().FullName });
                LoggingHelper.Write(TraceEventType.Error, handled);
                result = defaultResult;
            }
            return result;
        }

        public bool Process(Action action, ExceptionPolicy policy)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return Process(() =>
            {
                action();
                return true;
            }, false, policy);
        }

        public TResult Process<TResult>(Func<TResult> func, TResult defaultResult, ExceptionPolicy policy)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // The given policy is not applied in this case: the two-argument overload uses General
            // and Unhandled and never rethrows.
            if (Context.IsServerContext && OperationContext.Current == null)
            {
                return Process(func, defaultResult);
            }

            try
            {
                return func();
            }
            catch (Exception exception)
            {
                var recommendation = RethrowRecommended(exception, policy);
                if (recommendation.Item1)
                {
                    // A replacement from the policy is thrown in place of the original; without
                    // one, the bare throw keeps the original stack trace.
                    if (recommendation.Item2 != null)
                    {
                        LoggingHelper.Write(TraceEventType.Verbose, "The Policy {0} recommended to throw the Exception of type {1} instead of type {2}", new object[] { policy, recommendation.Item2.GetType().FullName, exception.GetType().FullName });
                        throw recommendation.Item2;
                    }

                    LoggingHelper.Write(TraceEventType.Verbose, "The Policy {0} recommended to rethrow the Exception of type {1}", new object[] { policy, exception.GetType().FullName });
                    throw;
                }
            }
            // Reached only when the policy recommends swallowing the exception.
            return defaultResult;
        }

        public Tuple<bool, Exception> RethrowRecommended(Exception exceptionToHandle, ExceptionPolicy policy)
        {
            if (exceptionToHandle == null)
            {
                throw new ArgumentNullException(nameof(exceptionToHandle));
            }
            if (policy == ExceptionPolicy.None)
            {
                throw new ArgumentException("None ist kein gültiger Wert für ExceptionPolicy");
            }

            exceptionToHandle = exceptionToHandle.ExtendedFlatten();
            // The policy name is built from the enum text, for example ExceptionPolicy.General
            // selects the policy named "General Policy".
            var policyName = policy.ToString() + " Policy";

            Exception exceptionToThrow;
            var rethrow = _Manager.HandleException(exceptionToHandle, policyName, out exceptionToThrow);

            // Whatever the policy recommends, a server context without an OperationContext gets
            // false, although a replacement exception may still be returned.
            if (Context.IsServerContext && OperationContext.Current == null)
            {
                rethrow = false;
            }

            return Tuple.Create(rethrow, exceptionToThrow);
        }
    }
}
