using Daltetec.Framework.Shared.Core.SharedFunctions;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using static System.Environment;

namespace System.Linq
{
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        /// <summary>
        /// At least 1, even if ProcessorCount were reported as 0. The overloads that take no
        /// explicit degree use this as their starting degree.
        /// </summary>
        public static readonly int _MaxDegreeOfParallelismDefault = Math.Max(1, ProcessorCount);

        /// <summary>
        /// Converts an <see cref="T:IEnumerable"/> to a single value element that can then be
        /// easily spun out into a linq expression that is evaluated.
        /// </summary>
        /// <param name="item">Any value to be converted into an <see cref="T:IEnumerable"/></param>
        /// <returns>Returns an <see cref="IEnumerable{T}"/> i.e. comparable with 'ItemList.ExceptBy(...)'.</returns>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            // Wraps a single value, null included, as a one-element sequence. Deferred like any
            // iterator, so nothing runs until enumeration starts.
            yield return item;
        }

        /// <summary>
        /// Provides the a minimalistic version of a tree-traversal algorithm. It works entirely
        /// in the Linq pipeline with no stack guides: just a generic anonymous type that only
        /// requires the 'recurseFunc' be provided to determine how the way into the tree goes.
        /// NOTE: In the case where circullar references exist in the tree OR if the tree is
        /// counter-traversed this function enters into infinite recursion and will overflow the
        /// stack.
        /// </summary>
        /// <typeparam name="T">The type contained in the IEnumerable sequence.</typeparam>
        /// <param name="source">The head node as an 1/<see
        /// cref="IEnumerable{T}"/>.</param> <param name="recurseFunc">The function which defines
        /// how to move to the next level down in the 'expression stack".</param> <returns>Returns
        /// an <see cref="IEnumerable{T}"/>.</returns>
        [DebuggerStepThrough]
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> recurseFunc)
        {
            // A null sequence yields nothing, so recurseFunc may return null for leaf nodes.
            if (source != null)
            {
                foreach (var item in source)
                {
                    // Pre-order, depth first: each node is yielded before its children.
                    // recurseFunc runs only as the consumer advances, and each level of depth adds
                    // one nested iterator.
                    yield return item;

                    // recurseFunc is not null-checked. A null delegate throws when the first item
                    // is reached, not when Traverse is called.
                    var seqRecurse = recurseFunc.Invoke(item);
                    foreach (var itemRecurse in Traverse(seqRecurse, recurseFunc))
                    {
                        yield return itemRecurse;
                    }
                }
            }
        }

        /// <summary>
        /// ForEach() does not exist on <see cref="IEnumerable{T}"/>, because that would violate
        /// the semantics of LINQ being side-effect free.
        /// 
        /// This method provides a terminal way to provide an <see cref="T:Action{T}"/> Delegagte
        /// that is the key to unlocking a serial execution of a whole lot of anonymous methods.
        /// </summary>
        /// <typeparam name="T">The type of the item to be provided in the list.</typeparam>
        /// <param name="source">A <see cref="IEnumerable{T}"/> containing lists to provide the
        /// anonymous method(s).</param> <param name="action">An anonymous type of 'T' to provide the
        /// execution method to whatever is doing it.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Serial, with no recursion and no exception policy.
            source.AllExecute(ExecutionMode.Serial, action);
        }

        /// <summary>
        /// ForEach() does not exist on <see cref="IEnumerable{T}"/>, because that would violate
        /// the semantics of LINQ being side-effect free.
        /// 
        /// This method provides a terminal way to provide an <see cref="T:Action{T}"/> Delegagte
        /// that is the key to unlocking a serial execution of a whole lot of anonymous methods.
        /// </summary>
        /// <typeparam name="T">The type of the item to be provided in the list.</typeparam>
        /// <param name="source">A <see cref="IEnumerable{T}"/> containing lists to provide the
        /// anonymous method(s).</param> <param name="async">A flag to indicate if the method unlock
        /// a serial or parallel execution of the request.</param> <param name="action">An anonymous
        /// type of 'T' to provide the execution method to whatever is doing it.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, ExecutionMode async, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // A null recurseFunc means a flat pass over source only.
            source.AllExecute(async, null, action);
        }

        /// <summary>
        /// ForEach() does not exist on <see cref="IEnumerable{T}"/>, because that would violate
        /// the semantics of LINQ being side-effect free.
        /// 
        /// This method provides a terminal way to provide an <see cref="T:Action{T}"/> Delegagte
        /// that is the key to unlocking a serial execution of a whole lot of anonymous methods
        /// with the provision to wrap the execution in an exception policy. In the event of an
        /// exception being thrown, if the policy configuration authorises the re-throw of this
        /// execption then the execeptions re-thrown otherwise teh exception is eaten and
        /// processing continues.
        /// </summary>
        /// <typeparam name="T">The type of the item to be provided in the list.</typeparam>
        /// <param name="source">A <see cref="IEnumerable{T}"/> containing lists to provide the
        /// anonymous method(s).</param> <param name="exceptionManager">An instance of the
        /// <see cref="IExceptionManager"/> object.</param> <param name="policy">The policy by
        /// which any Execption thrown is either re-thrown, eaten or given new life.</param>
        /// <param name="async">A flag to indicate if the method unlock a serial or parallel
        /// execution of the request.</param>
        /// <param name="action">An anonymous type of 'T' to provide the execution method to
        /// whatever is doing it.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, IExceptionManager exceptionManager, ExceptionPolicy policy, ExecutionMode async, Action<T> action)
        {
            // exceptionManager is required only when a policy is in use. With ExceptionPolicy.None
            // it may be null, because it is never touched.
            if (policy != ExceptionPolicy.None && exceptionManager == null)
            {
                throw new ArgumentNullException(nameof(exceptionManager));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The null recurseFunc makes this a flat pass.
            source.AllExecute(exceptionManager, policy, async, null, action);
        }

        /// <summary>
        /// This method provides a tree traversal by applying a function to the current node
        /// recursively so as to impose effects arising from the application of an <see
        /// cref="Action{T}"/>, i.e. Side Effects.
        /// </summary>
        /// <typeparam name="T">The type of the item being provided by the <paramref
        /// name="source"/> <see cref="IEnumerable{T}"/> operation.</typeparam>
        /// <param name="source">The <see cref="IEnumerable{T}"/> representation of the tree in
        /// the form of anonymous object.</param> <param name="recurseFunc">The recursion function
        /// applied to each succesive <see cref="Recurse"/> operation in order to recur down the
        /// tree</param> <param name="action">The <see cref="Action{T}"/> imposing its
        /// functionality on the current node.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> recurseFunc, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Serial recursion: each node's action runs before its children are visited.
            source.AllExecute(ExecutionMode.Serial, recurseFunc, action);
        }

        /// <summary>
        /// This method provides a tree traversal by applying a function to the current node
        /// recursively so as to impose effects arising from the application of an <see
        /// cref="Action{T}"/>, i.e. Side Effects.
        /// </summary>
        /// <typeparam name="T">The type of the item being provided by the <paramref
        /// name="source"/> <see cref="IEnumerable{T}"/> operation.</typeparam>
        /// <param name="source">The <see cref="IEnumerable{T}"/> representation of the tree in
        /// the form of anonymous object.</param> <param name="exceptionManager">An instance of
        /// the <see cref="IExceptionManager"/> object.</param> <param name="policy">The policy
        /// used in the event of any exception being thrown.</param> <param name="recurseFunc">The
        /// recursion function applied to each succesive <see cref="Recurse"/> operation in order
        /// to recur down the tree</param> <param name="action">The <see cref="Action{T}"/>
        /// imposing its functionality on the current node.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, IExceptionManager exceptionManager, ExceptionPolicy policy, Func<T, IEnumerable<T>> recurseFunc, Action<T> action)
        {
            if (policy != ExceptionPolicy.None && exceptionManager == null)
            {
                throw new ArgumentNullException(nameof(exceptionManager));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            source.AllExecute(exceptionManager, policy, ExecutionMode.Serial, recurseFunc, action);
        }

        /// <summary>
        /// ForEach() does not exist on <see cref="IEnumerable{T}"/>, because that would violate
        /// the semantics of LINQ being side-effect free.
        /// 
        /// This method provides a recursive descent execution which applies a function to each
        /// current element () in between each recursive call so as to enable deep traversal of a
        /// tree with the applied <see cref="Action{T}"/> in between each recursion iteration.
        /// </summary>
        /// <typeparam name="T">The type of the item being provided by the <paramref
        /// name="source"/> <see cref="IEnumerable{T}"/> operation.</typeparam>
        /// <param name="source">The <see cref="IEnumerable{T}"/> representation of the tree in
        /// the form of anonymous object.</param> <param name="async">A flag to indicate if the
        /// method unlock a serial or parallel execution of the request.</param> <param
        /// name="recurseFunc">The recursion function applied to each succesive <see
        /// cref="Recurse"/> operation in order to recur down the tree</param> <param
        /// name="action">The <see cref="Action{T}"/> imposing its functionality on the current
        /// node.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, ExecutionMode async, Func<T, IEnumerable<T>> recurseFunc, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The parallel degree starts at the processor-count default.
            source.AllExecute(async, _MaxDegreeOfParallelismDefault, recurseFunc, action);
        }

        /// <summary>
        /// ForEach() does not exist on <see cref="IEnumerable{T}"/>, because that would violate
        /// the semantics of LINQ being side-effect free.
        /// 
        /// This method provides a recursive descent execution which applies a function to each
        /// current element () in between each recursive call so as to enable deep traversal of a
        /// tree with the applied <see cref="Action{T}"/> in between each recursion iteration.
        /// </summary>
        /// <typeparam name="T">The type of the item being provided by the <paramref
        /// name="source"/> <see cref="IEnumerable{T}"/> operation.</typeparam>
        /// <param name="source">The <see cref="IEnumerable{T}"/> representation of the tree in
        /// the form of anonymous object.</param> <param name="exceptionManager">An instance of
        /// the <see cref="IExceptionManager"/> object.</param> <param name="policy">The policy
        /// used in the event of any exception being thrown.</param> <param name="async">A flag to
        /// indicate if the method unlock a serial or parallel execution of the request.</param>
        /// <param name="recurseFunc">The recursion function applied to each succesive <see
        /// cref="Recurse"/> operation in order to recur down the tree</param> <param
        /// name="action">The <see cref="Action{T}"/> imposing its functionality on the current
        /// node.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, IExceptionManager exceptionManager, ExceptionPolicy policy, ExecutionMode async, Func<T, IEnumerable<T>> recurseFunc, Action<T> action)
        {
            if (policy != ExceptionPolicy.None && exceptionManager == null)
            {
                throw new ArgumentNullException(nameof(exceptionManager));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The parallel degree starts at the processor-count default; children get a reduced
            // degree inside AllExecuteInternal.
            source.AllExecute(exceptionManager, policy, async, _MaxDegreeOfParallelismDefault, recurseFunc, action);
        }

        /// <summary>
        /// ForEach() does not exist on <see cref="IEnumerable{T}"/>, because that would violate
        /// the semantics of LINQ being side-effect free.
        /// 
        /// This method provides a recursive descent execution which applies a function to each
        /// current element () in between each recursive call so as to enable deep traversal of a
        /// tree with the applied <see cref="Action{T}"/> in between each recursion iteration.
        /// 
        /// <b>A Note about Deadlocks/Parallel Processing:</b>
        /// Due to the way that the <see cref="Parallel.ForEach{TSource}(IEnumerable{TSource},
        /// ParallelOptions, Action{TSource})"/> class uses the <see cref="ParallelOptions.MaxDegreeOfParallelism"/>
        /// parameter to calculate how many concurrent launches can be triggered at any one time, with
        /// the number being spun off separately from any physical execution constraint (as defined
        /// by the <see cref="Environment.ProcessorCount"/> MSDN explicitly notes to use the
        /// ProcessorCount as a guide but permits the flexibility of working beyond the constraint
        /// that this might impose. But that is so as to ensure that one is not blocked due to thread
        /// availability.
        /// As such a blocking condition risk might abound in a blind application of this method,
        /// so safety measures have been taken to reduce this risk whilst enabling an effective
        /// spread to the <see cref="Parallel.For(int, int, ParallelOptions, Action{int})"/> including
        /// the <see cref="Parallel.Invoke(ParallelOptions, Action[])"/> TPL dispatcher which, as we
        /// all know is how tasks get scheduled. The downside is that as we are applying effects i.e.
        /// <see cref="Action{T}"/> (as against <see cref="Func{T}"/>) quite a number of method
        /// invocations are fire-and-forget/hoover-and-eat. ANY errors can result in many failures
        /// 'behind the scenes' and whilst they are failures, what is reported is the aggregation of
        /// all exceptions thrown and not recognised as being dealt with. Be very careful.
        /// </summary>
        /// <typeparam name="T">The type of the item being provided by the <paramref
        /// name="source"/> <see cref="IEnumerable{T}"/> operation.</typeparam>
        /// <param name="source">The <see cref="IEnumerable{T}"/> representation of the tree in
        /// the form of anonymous object.</param> <param name="async">A flag to indicate if the
        /// method unlock a serial or parallel execution of the request.</param>
        /// <param name="maxDegreeOfParallelism">The maximum degree of parallelism allowable in
        /// Parallel.ForEeach() operations.</param> <param name="recurseFunc">The recursion
        /// function applied to each succesive <see cref="Recurse"/> operation in order to recur
        /// down the tree</param> <param name="action">The <see cref="Action{T}"/> imposing its
        /// functionality on the current node.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, ExecutionMode async, int maxDegreeOfParallelism, Func<T, IEnumerable<T>> recurseFunc, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // No exception policy applies. In serial mode the first exception ends the walk. In
            // parallel mode failures come back wrapped in the AggregateException thrown by
            // Parallel.ForEach.
            source.AllExecuteInternal(null, ExceptionPolicy.None, async, maxDegreeOfParallelism, recurseFunc, action);
        }

        /// <summary>
        /// ForEach() does not exist on <see cref="IEnumerable{T}"/>, because that would violate
        /// the semantics of LINQ being side-effect free.
        /// 
        /// This method provides a recursive descent execution which applies a function to each
        /// current element () in between each recursive call so as to enable deep traversal of a
        /// tree with the applied <see cref="Action{T}"/> in between each recursion iteration. It
        /// also provides an exception policy wrapper on with an optional successive numbers of
        /// exceptions before a re-throw to control excessive operations in the event of multiple
        /// issues.
        /// 
        /// <b>A Note about Deadlocks/Parallel Processing:</b>
        /// Due to the way that the <see cref="Parallel.ForEach{TSource}(IEnumerable{TSource},
        /// ParallelOptions, Action{TSource})"/> class uses the <see cref="ParallelOptions.MaxDegreeOfParallelism"/>
        /// parameter to calculate how many concurrent launches can be triggered at any one time, with
        /// the number being spun off separately from any physical execution constraint (as defined
        /// by the <see cref="Environment.ProcessorCount"/> MSDN explicitly notes to use the
        /// ProcessorCount as a guide but permits the flexibility of working beyond the constraint
        /// that this might impose. But that is so as to ensure that one is not blocked due to thread
        /// availability.
        /// As such a blocking condition risk might abound in a blind application of this method,
        /// so safety measures have been taken to reduce this risk whilst enabling an effective
        /// spread to the <see cref="Parallel.For(int, int, ParallelOptions, Action{int})"/> including
        /// the <see cref="Parallel.Invoke(ParallelOptions, Action[])"/> TPL dispatcher which, as we
        /// all know is how tasks get scheduled. The downside is that as we are applying effects i.e.
        /// <see cref="Action{T}"/> (as against <see cref="Func{T}"/>) quite a number of method
        /// invocations are fire-and-forget/hoover-and-eat. ANY errors can result in many failures
        /// 'behind the scenes' and whilst they are failures, what is reported is the aggregation of
        /// all exceptions thrown and not recognised as being dealt with. Be very careful.
        /// </summary>
        /// <typeparam name="T">The type of the item being provided by the <paramref
        /// name="source"/> <see cref="IEnumerable{T}"/> operation.</typeparam>
        /// <param name="source">The <see cref="IEnumerable{T}"/> representation of the tree in
        /// the form of anonymous object.</param> <param name="exceptionManager">The reference to
        /// the exception management policy objects to allow a 'proper policy' to be applied in
        /// the event of any exception being thrown.</param> <param name="policy">The exception
        /// policy to be applied in the event of any exception being thrown in processing.</param>
        /// <param name="async">A flag to indicate if the method unlock a serial or parallel
        /// execution of the request.</param> <param name="maxDegreeOfParallelism">The maximum
        /// degree of parallelism allowable in Parallel.ForEeach() operations.</param> <param
        /// name="recurseFunc">The recursion function applied to each succesive <see
        /// cref="Recurse"/> operation in order to recur down the tree</param> <param
        /// name="action">The <see cref="Action{T}"/> imposing its functionality on the current
        /// node.</param>
        [DebuggerStepThrough]
        public static void AllExecute<T>(this IEnumerable<T> source, IExceptionManager exceptionManager, ExceptionPolicy policy, ExecutionMode async, int maxDegreeOfParallelism, Func<T, IEnumerable<T>> recurseFunc, Action<T> action)
        {
            if (policy != ExceptionPolicy.None && exceptionManager == null)
            {
                throw new ArgumentNullException(nameof(exceptionManager));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            source.AllExecuteInternal(exceptionManager, policy, async, maxDegreeOfParallelism, recurseFunc, action);
        }

        /// <summary>
        /// Shared worker for every AllExecute overload. The callers check action, and check
        /// exceptionManager when a policy is set; this method does not repeat those checks.
        /// </summary>
        private static void AllExecuteInternal<T>(this IEnumerable<T> source, IExceptionManager exceptionManager, ExceptionPolicy policy, ExecutionMode async, int maxDegreeOfParallelism, Func<T, IEnumerable<T>> recurseFunc, Action<T> action)
        {
            //Just in case 'source' is null, when the recursive call is made with a null set there
            //is an illusion of sucessful operation.
            var recursiveAction = action;

            //This 'clever' construct cannot really be optimised for maxDegreeOfParallelism by
            //design. There are so many dimensions where the landscape can change that it's
            //impossible to allow at each node level working with a preset maxDegreeOfParallelism.
            //This implies that the application of this method has the possibility of chewing up
            //the whole machine with an infinite depth tree and a very long prime number work queue.
            if (recurseFunc != null)
            {
                // With recursion, each item's action runs first, and then its children are
                // processed by a nested call on the same thread. Each level uses the integer
                // square root of the parent's degree, e.g. 16 -> 4 -> 2 -> 1 -> 1. From a degree
                // of 1 or more it never drops below 1, while 0 stays 0 and keeps every level
                // serial.
                recursiveAction = item =>
                {
                    action(item);

                    // A null child sequence is allowed; the nested call skips it through the
                    // source null check.
                    var seqRecurse = recurseFunc(item);

                    //Given the multiplcity of possibilities created by the application of the 'clever'
                    //construct, we will need to enforce dampening of the MaxDegreeOfParallelism param
                    //internally throughout processing by reducing the value by some mathematical
                    //function to achive a pseudo self-regulating optimisation towards goodness. At
                    //least once we get to < maxDegreeOfParallelism we remove the problem and then
                    //Parallel.ForEach can spread itself about unencumbered.
                    AllExecuteInternal(seqRecurse, exceptionManager, policy, async, (int)Math.Sqrt(maxDegreeOfParallelism), recurseFunc, action);
                };
            }

            if (source != null)
            {
                // Parallel only when the mode is Parallel and the degree is positive. Any other
                // combination, including a non-positive degree, runs the serial loop below.
                if (maxDegreeOfParallelism > 0 && async == ExecutionMode.Parallel)
                {
                    if (policy != ExceptionPolicy.None)
                    {
                        // Each item goes through exceptionManager.Process, so the policy decides
                        // whether that item's exception is swallowed or rethrown. Rethrown
                        // exceptions are gathered by Parallel.ForEach into an AggregateException.
                        Parallel.ForEach(source, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, item =>
                        {
                            if (policy != ExceptionPolicy.None)
                            {
                                exceptionManager.Process(() => recursiveAction(item), policy);
                            }
                            else
                            {
                                recursiveAction(item);
                            }
                        });
                    }
                    else
                    {
                        // Without a policy, any item exception stops new items from starting and
                        // surfaces as an AggregateException.
                        Parallel.ForEach(source, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, recursiveAction);
                    }
                }
                else
                {
                    // Serial path. With a policy, each item is handled on its own and the loop
                    // continues after swallowed exceptions; without one, the first exception ends
                    // the loop.
                    foreach (var item in source)
                    {
                        if (policy != ExceptionPolicy.None)
                        {
                            exceptionManager.Process(() => recursiveAction(item), policy);
                        }
                        else
                        {
                            recursiveAction(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executes the <paramref name="body"/> of work described by the domain elements contained
        /// in the <paramref name="items"/> that are providing input to the specified <paramref
        /// name="canellationToken"/> in the form of an <see cref="IEnumerable{T}"/> object.
        /// </summary>
        /// <typeparam name="T">The type of the item which is part of the IEnumerable set.</typeparam>
        /// <param name="items">The list of items (type T) which are used as input to the described
        /// body of work. </param> <param name="canellationToken">The pre-defined cancellation
        /// token which is used to wrap up/kickstart the elapsed work unit(s).</param> <param
        /// name="body">The body the specified work (described as an <see cref="Action{T}"/>) which
        /// is to be carried out in the Parallel.Foreach() execution unit(s) operating on an
        /// instance of type T.</param> <returns>Returns true if the task was reported as completed.
        /// </returns>
        public static bool ParallelAllExecute<T>(this IEnumerable<T> items, CancellationToken canellationToken, Action<T> body)
        {
            // Concurrent queue, because worker threads add their exceptions at the same time.
            var exceptions = new ConcurrentQueue<Exception>();
            ParallelLoopResult result;

            try
            {
                // The default scheduler is named explicitly so that any ambient custom scheduler
                // is not used for the iterations.
                result = Parallel.ForEach(items, new ParallelOptions { CancellationToken = canellationToken, TaskScheduler = TaskScheduler.Default }, (item, loopState) =>
                {
                    try
                    {
                        body(item);
                    }
                    catch (Exception exception)
                    {
                        // Stop only prevents new iterations from starting. Iterations already
                        // running finish and may enqueue further exceptions.
                        loopState.Stop();
                        exceptions.Enqueue(exception);
                    }
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns false instead of throwing. Any body exceptions collected
                // before the cancellation are not reported.
                return false;
            }

            if (exceptions.Count > 0)
            {
                // All body failures surface together as one AggregateException after the loop has
                // ended.
                throw new AggregateException(exceptions);
            }
            // Stop is called only when the body throws, and that path ends in the throw above, so
            // reaching here without cancellation gives true.
            return result.IsCompleted;
        }

        /// <summary>
        /// Checks the specified flag.
        /// </summary>
        /// <param name="flag">The flag.</param>
        /// <param name="flags">The flags.</param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static bool IsFlag(this Enum flag, Enum flags)
            => flags.HasFlag(flag);
    }
}
