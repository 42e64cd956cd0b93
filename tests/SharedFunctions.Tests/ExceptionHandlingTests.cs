/*
 * Tests how the exception manager handles errors. It covers running work under exception policies,
 * unwrapping wrapper exceptions, handling faulted tasks, executing actions over sequences and
 * trees with and without a policy, and wrapping a task queue so that its errors pass through a
 * policy. Each manager comes from a fresh service locator with the test's navigation context
 * provider registered, so a test can switch the shared context to server mode.
 * ScriptedExceptionManager lets a test fix the rethrow recommendation for each policy.
 * RecordingTaskQueue logs every call forwarded to it by name and lets the test raise its events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Shared.Core.SharedFunctions.Architecture;
using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;
using Microsoft.Practices.Composite;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace SharedFunctions.Tests
{
    /// <summary>
    /// A plain settable context. Tests flip IsServerContext on the instance that the provider
    /// holds.
    /// </summary>
    public class TestNavigationContext : INavigationContext
    {
        public Guid ContextId { get; set; }
        public bool IsAdministrativeContext { get; set; }
        public bool IsAmbientContext { get; set; }
        public bool IsServerContext { get; set; }
    }

    public class TestNavigationContextProvider : INavigationContextProvider
    {
        /// <summary>
        /// The test changes this object after the manager is created and expects the manager to act
        /// on the change.
        /// </summary>
        public INavigationContext Context { get; set; } = new TestNavigationContext();
    }

    /// <summary>
    /// ExtendedFlattenUnwrapsToTheCause registers this type as a framework exception type, and
    /// ExtendedFlatten is then expected to look through it.
    /// </summary>
    public class WrapperException : Exception
    {
        public WrapperException(Exception inner) : base("wrapper", inner)
        {
        }
    }

    /// <summary>
    /// An exception manager whose recommendation per policy the test sets.
    /// </summary>
    internal class ScriptedExceptionManager : IExceptionManager
    {
        /// <summary>
        /// Keyed by policy. A policy without an entry makes RethrowRecommended throw
        /// KeyNotFoundException, so each test sets every policy that the code it calls asks about.
        /// </summary>
        public Dictionary<ExceptionPolicy, Tuple<bool, Exception>> Recommendations = new Dictionary<ExceptionPolicy, Tuple<bool, Exception>>();

        public Tuple<bool, Exception> RethrowRecommended(Exception exceptionToHandle, ExceptionPolicy policy) => Recommendations[policy];
        public bool Process(Action action) => throw new NotSupportedException();
        public bool Process(Action action, ExceptionPolicy policy) => throw new NotSupportedException();
        public TResult Process<TResult>(Func<TResult> func, TResult defaultResult) => throw new NotSupportedException();
        public TResult Process<TResult>(Func<TResult> func, TResult defaultResult, ExceptionPolicy policy) => throw new NotSupportedException();
    }

    internal class RecordingTaskQueue : ITaskQueue
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// One shared completed task, so Assert.Same can check that the wrapper returns the queue's
        /// task unchanged.
        /// </summary>
        public readonly Task Result = Task.FromResult(0);
        /// <summary>
        /// Counts Dispose calls, so the test can check that disposing the wrapper twice reaches the
        /// queue only once.
        /// </summary>
        public int Disposed;

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler ReleasedByMaster;

        public ITaskQueue Master { get; set; }
        /// <summary>
        /// Reading Completion is logged as well, so the recorded sequence shows that the wrapper
        /// forwarded the getter.
        /// </summary>
        public Task Completion { get { Calls.Add("Completion"); return Result; } }

        public void RaiseError(Exception error) => Error?.Invoke(this, new ErrorEventArgs(error));
        public void RaiseReleased() => ReleasedByMaster?.Invoke(this, EventArgs.Empty);

        public Task AppendAsync(Action<CancellationToken> action) { Calls.Add("Append"); return Result; }
        /// <summary>
        /// Appends the number of actions so that forwarding of params arrays can be checked. For
        /// example, two actions log "ParallelAppend2".
        /// </summary>
        public Task ParallelAppendAsync(params Action<CancellationToken>[] actions) { Calls.Add("ParallelAppend" + actions.Length); return Result; }
        public Task OptionalAppendAsync(Action<CancellationToken> action) { Calls.Add("OptionalAppend"); return Result; }
        public Task OptionalParallelAppendAsync(params Action<CancellationToken>[] actions) { Calls.Add("OptionalParallelAppend" + actions.Length); return Result; }
        public Task CancelAppendAsync(Action<CancellationToken> action) { Calls.Add("CancelAppend"); return Result; }
        public Task OptionalCancelAppendAsync(Action<CancellationToken> action) { Calls.Add("OptionalCancelAppend"); return Result; }
        public Task CancelAsync() { Calls.Add("Cancel"); return Result; }
        public void Complete(bool cancel) => Calls.Add("Complete" + cancel);
        public void Dispose() => Disposed++;
    }

    public class ExceptionHandlingTests
    {
        /// <summary>
        /// Shared by every manager this test instance creates. xUnit builds a new test class
        /// instance for each test, so changes to the context stay within one test.
        /// </summary>
        private readonly TestNavigationContextProvider _Navigation = new TestNavigationContextProvider();

        public ExceptionHandlingTests()
        {
            Assert.NotNull(TestEnvironment.Log);
        }

        /// <summary>
        /// The exception manager as the program gets it: from a locator, reading the navigation
        /// context that the application registers.
        /// </summary>
        private IExceptionManager CreateExceptionManager()
        {
            IExceptionManager manager = null;
            // The locator and manager are built inside TestThread.Run, and the manager is passed
            // out through the captured variable.
            TestThread.Run(() =>
            {
                var locator = ServiceLocatorFactory.CreateServiceLocator(false);
                // Registers this test's provider instance, so the resolved manager reads the
                // test's context.
                locator.RegisterInstance<INavigationContextProvider>(_Navigation, LifetimePolicy.ContainerControlled);
                manager = locator.GetInstance<IExceptionManager>();
            });
            return manager;
        }

        /// <summary>
        /// NoInlining keeps Fail as a stack frame of its own, so the StackTrace check below can
        /// find its name after the rethrow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Fail(Exception exception)
        {
            throw exception;
        }

        [Fact]
        public void ProcessRunsWorkUnderThePolicies()
        {
            var manager = CreateExceptionManager();
            var original = new ArgumentException("failed");

            Assert.True(manager.Process(() => { }));
            Assert.Equal(5, manager.Process(() => 5, 0));
            // With no policy given, the same exception object is rethrown, and its stack trace
            // still contains Fail.
            var rethrown = Assert.Throws<ArgumentException>(() => manager.Process(() => Fail(original), 0));
            Assert.Same(original, rethrown);
            Assert.Contains(nameof(Fail), rethrown.StackTrace);
            Assert.Same(original, Assert.Throws<ArgumentException>(() => manager.Process(() => { Fail(original); }, ExceptionPolicy.General)));
            // The Logon policy wraps the original in an InvalidOperationException. IgnoreException
            // swallows it, so Process returns false, or the given default of 7.
            Assert.Same(original, Assert.Throws<InvalidOperationException>(() => manager.Process(() => { Fail(original); }, ExceptionPolicy.Logon)).InnerException);
            Assert.False(manager.Process(() => { Fail(original); }, ExceptionPolicy.IgnoreException));
            Assert.Equal(7, manager.Process(() => Fail(original), 7, ExceptionPolicy.IgnoreException));
            // Every Process overload rejects a null delegate with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => manager.Process((Action)null));
            Assert.Throws<ArgumentNullException>(() => manager.Process((Action)null, ExceptionPolicy.General));
            Assert.Throws<ArgumentNullException>(() => manager.Process((Func<int>)null, 0));
            Assert.Throws<ArgumentNullException>(() => manager.Process((Func<int>)null, 0, ExceptionPolicy.General));
            // RethrowRecommended rejects ExceptionPolicy.None. A TargetInvocationException is
            // unwrapped, so under Logon the inner exception of the suggested exception is the
            // original, not the invocation wrapper.
            Assert.Throws<ArgumentException>(() => manager.RethrowRecommended(original, ExceptionPolicy.None));
            var recommendation = manager.RethrowRecommended(new TargetInvocationException(original), ExceptionPolicy.Logon);
            Assert.True(recommendation.Item1);
            Assert.Same(original, recommendation.Item2.InnerException);
        }

        [Fact]
        public void InAServerContextWithoutOperationNothingIsRethrown()
        {
            var manager = CreateExceptionManager();
            ((TestNavigationContext)_Navigation.Context).IsServerContext = true;

            // In a server context nothing is rethrown: Process returns the default 3 or false, and
            // RethrowRecommended declines. Both failures still reach the log, which the waits
            // below check.
            Assert.Equal(3, manager.Process(() => Fail(new ArgumentException("server")), 3, ExceptionPolicy.Logon));
            Assert.False(manager.Process(() => { Fail(new FormatException("server")); }));
            Assert.False(manager.RethrowRecommended(new ArgumentException(), ExceptionPolicy.General).Item1);
            Assert.True(TestEnvironment.Log.WaitFor(l => l.EndsWith("Interne Exception (keine Clientkommunikation) vom Typ System.ArgumentException.")));
            Assert.True(TestEnvironment.Log.WaitFor(l => l.Contains("FehlerTyp:    System.FormatException")));
        }

        [Fact]
        public void ExtendedFlattenUnwrapsToTheCause()
        {
            var cause = new FormatException();
            ExceptionExtensions.RegisterFrameworkExceptionType(typeof(WrapperException));
            // Traced cases: a TargetInvocationException, a registered wrapper around one, and
            // nested AggregateExceptions with a single inner exception all flatten to cause. An
            // AggregateException with two inner exceptions, and an outer exception whose type is
            // not registered, are returned unchanged.
            Assert.Same(cause, new TargetInvocationException(cause).ExtendedFlatten());
            Assert.Same(cause, new WrapperException(new TargetInvocationException(cause)).ExtendedFlatten());
            Assert.Same(cause, new AggregateException(cause).ExtendedFlatten());
            Assert.Same(cause, new AggregateException(new AggregateException(cause)).ExtendedFlatten());
            var two = new AggregateException(cause, new FormatException());
            Assert.Same(two, two.ExtendedFlatten());
            var unregistered = new InvalidOperationException("outer", cause);
            Assert.Same(unregistered, unregistered.ExtendedFlatten());
        }

        [Fact]
        public void TaskExceptionsAreRethrownOnlyWhenBothPoliciesRecommendIt()
        {
            // A faulted task that the checks below share. Wait surfaces its failure as an
            // AggregateException.
            var failed = Task.Run(() => Fail(new FormatException()));
            Assert.Throws<AggregateException>(() => failed.Wait());
            // A task that has not finished is rejected with InvalidOperationException. With the
            // real manager, the faulted task comes back as an AggregateException.
            Assert.Throws<InvalidOperationException>(() => new TaskCompletionSource<int>().Task.HandleExceptions(CreateExceptionManager()));
            Assert.IsType<AggregateException>(Record.Exception(() => failed.HandleExceptions(CreateExceptionManager())));

            var scripted = new ScriptedExceptionManager();
            var replacement = new TimeoutException();
            // Both the General and the Unhandled policy are asked. In the first two setups one of
            // them declines, and HandleExceptions returns without throwing. Only when both
            // recommend a rethrow is the replacement from Unhandled thrown.
            scripted.Recommendations[ExceptionPolicy.General] = Tuple.Create(true, (Exception)null);
            scripted.Recommendations[ExceptionPolicy.Unhandled] = Tuple.Create(false, (Exception)null);
            failed.HandleExceptions(scripted);
            scripted.Recommendations[ExceptionPolicy.General] = Tuple.Create(false, (Exception)null);
            scripted.Recommendations[ExceptionPolicy.Unhandled] = Tuple.Create(true, (Exception)null);
            failed.HandleExceptions(scripted);
            scripted.Recommendations[ExceptionPolicy.General] = Tuple.Create(true, (Exception)null);
            scripted.Recommendations[ExceptionPolicy.Unhandled] = Tuple.Create(true, (Exception)replacement);
            Assert.Same(replacement, Record.Exception(() => failed.HandleExceptions(scripted)));

            // ContinueWith with the manager faults the continuation with the replacement, and a
            // successful task passes its result 4 through. Once Unhandled declines, the
            // continuation finishes without a fault within 5 s.
            Assert.Same(replacement, Assert.Throws<AggregateException>(() => ((Task)failed).ContinueWith(scripted).Wait()).InnerException);
            Assert.Same(replacement, Assert.Throws<AggregateException>(() => failed.ContinueWith(scripted).Wait()).InnerException);
            Assert.Equal(4, Task.FromResult(4).ContinueWith(scripted).Result);
            scripted.Recommendations[ExceptionPolicy.Unhandled] = Tuple.Create(false, (Exception)null);
            Assert.True(((Task)failed).ContinueWith(scripted).Wait(5000));
        }

        [Fact]
        public void AllExecuteRunsSeriallyOrInParallelWithAndWithoutPolicy()
        {
            var manager = CreateExceptionManager();
            // In this tree, 1 has children 2 and 3, and 2 has child 4. Leaves return null, which
            // AllExecute and Traverse must accept.
            var tree = new Dictionary<int, int[]> { { 1, new[] { 2, 3 } }, { 2, new[] { 4 } } };
            Func<int, IEnumerable<int>> children = i => tree.ContainsKey(i) ? tree[i] : null;

            var serial = new List<int>();
            new[] { 1, 5 }.AllExecute(children, serial.Add);
            // The serial walk is depth-first pre-order: 1, 2, 4, 3, then the next root, 5.
            Assert.Equal(new[] { 1, 2, 4, 3, 5 }, serial);
            Assert.Equal(new[] { 1, 2, 4, 3, 5 }, new[] { 1, 5 }.Traverse(children));

            var parallel = new ConcurrentQueue<int>();
            new[] { 1, 5 }.AllExecute(ExecutionMode.Parallel, children, parallel.Enqueue);
            var order = parallel.ToList();
            // Parallel mode may interleave items, so the test checks only the set of items and
            // that each parent comes before its children.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, order.OrderBy(i => i));
            Assert.True(order.IndexOf(1) < order.IndexOf(2) && order.IndexOf(2) < order.IndexOf(4) && order.IndexOf(1) < order.IndexOf(3));

            var flat = new ConcurrentQueue<int>();
            Enumerable.Range(1, 20).AllExecute(ExecutionMode.Parallel, flat.Enqueue);
            Assert.Equal(Enumerable.Range(1, 20), flat.OrderBy(i => i));

            Action<int> failOnTwo = i => { if (i == 2) { Fail(new FormatException()); } };
            var survivors = new ConcurrentQueue<int>();
            // Under IgnoreException the failing item 2 is skipped and the other items continue.
            // Each of the three runs adds 1 and 3, the tree run also adds 5, and 4, a child of 2,
            // is never reached.
            new[] { 1, 2, 3 }.AllExecute(manager, ExceptionPolicy.IgnoreException, ExecutionMode.Serial, i => { failOnTwo(i); survivors.Enqueue(i); });
            new[] { 1, 2, 3 }.AllExecute(manager, ExceptionPolicy.IgnoreException, ExecutionMode.Parallel, i => { failOnTwo(i); survivors.Enqueue(i); });
            new[] { 1, 5 }.AllExecute(manager, ExceptionPolicy.IgnoreException, children, i => { failOnTwo(i); survivors.Enqueue(i); });
            Assert.Equal(new[] { 1, 1, 1, 3, 3, 3, 5 }, survivors.OrderBy(i => i));

            var stopped = new List<int>();
            // Without a manager, the first failure stops serial execution after item 1. Under
            // General the failure is rethrown. Parallel mode gathers it into an AggregateException
            // that holds the single FormatException.
            Assert.Throws<FormatException>(() => new[] { 1, 2, 3 }.AllExecute(i => { failOnTwo(i); stopped.Add(i); }));
            Assert.Equal(new[] { 1 }, stopped);
            Assert.Throws<FormatException>(() => new[] { 1, 2, 3 }.AllExecute(manager, ExceptionPolicy.General, ExecutionMode.Serial, failOnTwo));
            Assert.IsType<FormatException>(Assert.Throws<AggregateException>(() => new[] { 1, 2, 3 }.AllExecute(ExecutionMode.Parallel, failOnTwo)).InnerExceptions.Single());

            // A null action or a null manager throws ArgumentNullException. The exception is
            // ExceptionPolicy.None, where a null manager is accepted.
            Assert.Throws<ArgumentNullException>(() => new[] { 1 }.AllExecute((Action<int>)null));
            Assert.Throws<ArgumentNullException>(() => new[] { 1 }.AllExecute(ExecutionMode.Serial, children, null));
            Assert.Throws<ArgumentNullException>(() => new[] { 1 }.AllExecute(null, ExceptionPolicy.General, ExecutionMode.Serial, i => { }));
            Assert.Throws<ArgumentNullException>(() => new[] { 1 }.AllExecute(null, ExceptionPolicy.General, children, i => { }));
            new[] { 1 }.AllExecute(null, ExceptionPolicy.None, ExecutionMode.Serial, i => { });
        }

        [Fact]
        public void ParallelAllExecuteReportsCompletionCancellationAndFailures()
        {
            var done = new ConcurrentQueue<int>();
            // Returns true when every item ran. A token cancelled beforehand makes it return
            // false, and failures from all items come back as one AggregateException.
            Assert.True(Enumerable.Range(1, 10).ParallelAllExecute(CancellationToken.None, done.Enqueue));
            Assert.Equal(10, done.Count);
            using (var cancelled = new CancellationTokenSource())
            {
                cancelled.Cancel();
                Assert.False(Enumerable.Range(1, 10).ParallelAllExecute(cancelled.Token, i => { }));
            }
            var failure = Assert.Throws<AggregateException>(() => new[] { 1, 2 }.ParallelAllExecute(CancellationToken.None, i => Fail(new FormatException(i.ToString()))));
            Assert.All(failure.InnerExceptions, e => Assert.IsType<FormatException>(e));
        }

        [Fact]
        public void TaskQueueWrapperForwardsToItsQueueAndHandlesItsErrors()
        {
            var queue = new RecordingTaskQueue();
            // Each wrapper member is expected to forward to the queue and return the queue's task
            // unchanged, producing one log entry per call, in order.
            var wrapper = new TaskQueueWrapperWithExceptionManager(queue, CreateExceptionManager(), ExceptionPolicy.Logon);
            Action<CancellationToken> work = t => { };
            Assert.Same(queue.Result, wrapper.AppendAsync(work));
            Assert.Same(queue.Result, wrapper.ParallelAppendAsync(work, work));
            Assert.Same(queue.Result, wrapper.OptionalAppendAsync(work));
            Assert.Same(queue.Result, wrapper.OptionalParallelAppendAsync(work));
            Assert.Same(queue.Result, wrapper.CancelAppendAsync(work));
            Assert.Same(queue.Result, wrapper.OptionalCancelAppendAsync(work));
            Assert.Same(queue.Result, wrapper.CancelAsync());
            Assert.Same(queue.Result, wrapper.Completion);
            wrapper.Complete(true);
            Assert.Equal(new[] { "Append", "ParallelAppend2", "OptionalAppend", "OptionalParallelAppend1", "CancelAppend", "OptionalCancelAppend", "Cancel", "Completion", "CompleteTrue" }, queue.Calls);
            var released = 0;
            wrapper.ReleasedByMaster += (s, e) => released++;
            // A ReleasedByMaster event from the queue is raised again on the wrapper.
            queue.RaiseReleased();
            Assert.Equal(1, released);

            var original = new FormatException();
            // Under Logon with no Error subscriber, the queue's error is thrown out of RaiseError,
            // wrapped in InvalidOperationException. Once a subscriber exists, it receives the
            // wrapped exception instead.
            Assert.Same(original, Assert.Throws<InvalidOperationException>(() => queue.RaiseError(original)).InnerException);
            Exception raised = null;
            wrapper.Error += (s, e) => raised = e.Error;
            queue.RaiseError(original);
            Assert.Same(original, raised.InnerException);

            var generalQueue = new RecordingTaskQueue();
            var general = new TaskQueueWrapperWithExceptionManager(generalQueue, CreateExceptionManager(), ExceptionPolicy.General);
            general.Error += (s, e) => raised = e.Error;
            // Under General the subscriber receives the original exception unwrapped. Under
            // IgnoreException, raising an error with no subscriber does not throw.
            generalQueue.RaiseError(original);
            Assert.Same(original, raised);

            var ignoringQueue = new RecordingTaskQueue();
            new TaskQueueWrapperWithExceptionManager(ignoringQueue, CreateExceptionManager(), ExceptionPolicy.IgnoreException);
            ignoringQueue.RaiseError(original);

            // Setting the wrapper's Master sets the queue's Master to the queue that general
            // wraps.
            wrapper.Master = general;
            Assert.Same(general, wrapper.Master);
            Assert.Same(generalQueue, queue.Master);
            // Disposing twice reaches the queue only once, and raising an error afterwards must
            // not throw.
            wrapper.Dispose();
            wrapper.Dispose();
            Assert.Equal(1, queue.Disposed);
            queue.RaiseError(original);
        }
    }
}
