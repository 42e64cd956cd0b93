/*
 * Tests for the event-based asynchronous pattern bases, the lock manager, the reader-writer lock
 * Execute extension, the once executor and the operation token. Doubler and SimpleWorker are small
 * subclasses whose work posts progress and can be held at a gate or made to throw, so the tests
 * can drive success, failure and cancellation. BlockedContext drops every posted callback, and
 * TestToken only passes its two callbacks to the token base. Most waits use
 * BlockingCollection.Take with a 5000 ms cancellation token, so an event that never arrives fails
 * with OperationCanceledException instead of hanging the run.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace SharedFunctions.Tests
{
    /// <summary>
    /// Every event accessor and both Execute forms pass the same Work method, so the handlers and
    /// the runs all name one operation of the base.
    /// </summary>
    internal class Doubler : EventbasedAsyncPatternBase
    {
        /// <summary>
        /// Starts set, so Work passes straight through; the cancellation step resets it to hold a
        /// run at Gate.Wait while a second call and CancelAsync are made.
        /// </summary>
        public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
        public object LastUserState;

        public event AsyncCompletedEventHandler<int> Completed
        {
            add { RegisterCompleted<int>(Work, value); }
            remove { UnregisterCompleted<int>(Work, value); }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add { RegisterProgressChanged<int>(Work, value); }
            remove { UnregisterProgressChanged<int>(Work, value); }
        }

        public event ProgressChangedWithMessageEventHandler ProgressChangedWithMessage
        {
            add { RegisterProgressChanged<int>(Work, value); }
            remove { UnregisterProgressChanged<int>(Work, value); }
        }

        public int Double(int value) => Execute<int>(Work, value);

        public void DoubleAsync(object userState, int value) => ExecuteAsync<int>(userState, Work, value);

        /// <summary>
        /// Negation of TaskCanceled; after the synchronous Double the test expects false here, so
        /// TaskCanceled must report true for a state whose run has ended.
        /// </summary>
        public bool Tracks(object userState) => !TaskCanceled(userState);

        private int Work(object userState, object[] args)
        {
            LastUserState = userState;
            // Progress is posted before the gate and the range check, so even a run that is later
            // held, cancelled or failing reports 50 first.
            PostProgress(userState, 50, "half");
            Gate.Wait();
            if ((int)args[0] < 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            return (int)args[0] * 2;
        }
    }

    internal class SimpleWorker : SimpleEventbasedAsyncPatternBase
    {
        public readonly Action<object> Work;
        public Exception Failure;

        /// <summary>
        /// Work is built once and kept in a field, so RegisterCompleted, RegisterProgressChanged,
        /// Execute and ExecuteAsync all receive the same delegate instance; Failure is read on each
        /// run, so a test can switch it between runs.
        /// </summary>
        public SimpleWorker(Exception failure)
        {
            Failure = failure;
            Work = userState =>
            {
                PostProgress(userState, 30);
                if (Failure != null)
                {
                    throw Failure;
                }
            };
        }

        public event AsyncCompletedEventHandler Completed
        {
            add { RegisterCompleted(Work, value); }
            remove { UnregisterCompleted(Work, value); }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add { RegisterProgressChanged(Work, value); }
            remove { UnregisterProgressChanged(Work, value); }
        }

        public void Run() => Execute(Work);

        public void RunAsync(object userState) => ExecuteAsync(userState, Work);
    }

    /// <summary>
    /// The context of a thread that is blocked: what is posted to it never runs.
    /// </summary>
    internal class BlockedContext : SynchronizationContext
    {
        /// <summary>
        /// The callback is dropped and never invoked, so anything that waits for a posted callback
        /// on this context would wait forever.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
        }
    }

    internal class TestToken : GenericOperationToken<TestToken>
    {
        public TestToken(Action<TestToken> create, Action<TestToken> dispose) : base(create, dispose)
        {
        }
    }

    public class AsyncAndLockingTests
    {
        public AsyncAndLockingTests()
        {
            // Fails each test up front if the shared test log is not available; the logging test
            // later waits on it.
            Assert.NotNull(TestEnvironment.Log);
        }

        [Fact]
        public void EventbasedAsyncPatternRunsWorkAndReportsProgressAndCompletion()
        {
            TestThread.Run(() =>
            {
                var doubler = new Doubler();
                var progress = new ConcurrentQueue<string>();
                var completed = new BlockingCollection<AsyncCompletedEventArgs<int>>();
                doubler.ProgressChanged += (s, e) => progress.Enqueue("plain " + e.ProgressPercentage);
                doubler.ProgressChangedWithMessage += (s, e) => progress.Enqueue(e.Message + " " + e.ProgressPercentage);
                doubler.Completed += (s, e) => completed.Add(e);

                // Double runs Work synchronously and returns the result directly: 4 * 2 = 8.
                Assert.Equal(8, doubler.Double(4));
                Assert.False(doubler.Tracks(doubler.LastUserState));
                // One progress post reaches both handlers, the plain one first as it was
                // subscribed first, giving "plain 50" and then "half 50".
                Assert.Equal(new[] { "plain 50", "half 50" }, progress);
                // The synchronous run also raises Completed, carrying the same result 8.
                Assert.Equal(8, completed.Take(new CancellationTokenSource(5000).Token).Result);

                doubler.DoubleAsync("first", 5);
                var first = completed.Take(new CancellationTokenSource(5000).Token);
                Assert.Equal("first", first.UserState);
                Assert.Equal(10, first.Result);
                // Progress arrives asynchronously, so the test spins until the count is 4: two
                // entries from the synchronous run plus two from "first".
                Assert.True(SpinWait.SpinUntil(() => progress.Count == 4, 5000));

                doubler.DoubleAsync("failing", -1);
                var failing = completed.Take(new CancellationTokenSource(5000).Token);
                Assert.IsType<ArgumentOutOfRangeException>(failing.Error);
                // A failed run reports its exception in Error; reading Result then throws
                // TargetInvocationException wrapping it, as AsyncCompletedEventArgs does.
                Assert.IsType<ArgumentOutOfRangeException>(Assert.Throws<System.Reflection.TargetInvocationException>(() => failing.Result).InnerException);
                // The state "failing" may be reused once its run has completed.
                doubler.DoubleAsync("failing", 3);
                Assert.Equal(6, completed.Take(new CancellationTokenSource(5000).Token).Result);

                doubler.Gate.Reset();
                doubler.DoubleAsync("slow", 1);
                // While "slow" is held at the gate, a second run with the same state is refused
                // with ArgumentException.
                Assert.Throws<ArgumentException>(() => doubler.DoubleAsync("slow", 1));
                // Cancelling before the gate opens makes the completion report Cancelled even
                // though Work itself returns normally afterwards.
                doubler.CancelAsync("slow");
                doubler.Gate.Set();
                Assert.True(completed.Take(new CancellationTokenSource(5000).Token).Cancelled);
            });
        }

        [Fact]
        public void SimpleEventbasedAsyncPatternBlocksOrCompletesLater()
        {
            TestThread.Run(() =>
            {
                new SimpleWorker(null).Run();
                var onBlockedContext = new Thread(() =>
                {
                    // On a thread whose context drops posted callbacks, the synchronous Run must
                    // still return within 5 s, so it cannot rely on a callback posted to that
                    // context.
                    SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                    new SimpleWorker(null).Run();
                }) { IsBackground = true };
                onBlockedContext.Start();
                Assert.True(onBlockedContext.Join(5000));
                var failure = new FormatException();
                // The synchronous Run rethrows the very exception instance that the work threw.
                Assert.Same(failure, Assert.Throws<FormatException>(() => new SimpleWorker(failure).Run()));

                var worker = new SimpleWorker(null);
                var progress = new BlockingCollection<int>();
                var completed = new BlockingCollection<AsyncCompletedEventArgs>();
                worker.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                worker.Completed += (s, e) => completed.Add(e);
                worker.RunAsync("state");
                var done = completed.Take(new CancellationTokenSource(5000).Token);
                Assert.Equal("state", done.UserState);
                Assert.Null(done.Error);
                // The worker posts 30 before it finishes; the test takes the completion first and
                // the progress afterwards.
                Assert.Equal(30, progress.Take(new CancellationTokenSource(5000).Token));

                worker.Failure = failure;
                worker.RunAsync("state");
                // An asynchronous failure is delivered in Error, not thrown; the following run
                // with Failure cleared completes without error, so a failed run leaves the worker
                // usable.
                Assert.Same(failure, completed.Take(new CancellationTokenSource(5000).Token).Error);
                worker.Failure = null;
                worker.RunAsync("state");
                Assert.Null(completed.Take(new CancellationTokenSource(5000).Token).Error);
            });
        }

        [Fact]
        public void LockManagerRunsWorkAndFollowUpOffAndOnTheDispatcherThread()
        {
            TestThread.Run(() =>
            {
                var scope = new ServiceScope();
                // Dispatcher.CurrentDispatcher creates a dispatcher for this thread if it has
                // none; it is shut down at the end of the test.
                var dispatcher = Dispatcher.CurrentDispatcher;
                var lockManager = new LockManager(scope.ServiceLocator);
                int? followUp = null;

                TestThread.Run(() =>
                {
                    // Inside the nested run, the follow-up has already run when Read and Write
                    // return, and the action-only overloads have run their action, so ran ends at
                    // 2.
                    lockManager.Read(() => 1, r => followUp = r);
                    Assert.Equal(1, followUp);
                    lockManager.Write(() => 2, r => followUp = r);
                    Assert.Equal(2, followUp);
                    var ran = 0;
                    lockManager.Read(() => { ran++; });
                    lockManager.Write(() => { ran++; });
                    Assert.Equal(2, ran);
                });

                TestThread.Run(() =>
                {
                    var withoutDispatcher = new ServiceScope();
                    // A lock manager built from a second scope created inside the nested run is
                    // expected to be fully synchronous, including rethrowing the work's exception
                    // from Write.
                    var synchronous = new LockManager(withoutDispatcher.ServiceLocator);
                    synchronous.Read(() => 3, r => followUp = r);
                    Assert.Equal(3, followUp);
                    synchronous.Write(() => 4, r => followUp = r);
                    Assert.Equal(4, followUp);
                    Assert.Throws<FormatException>(() => synchronous.Write<int>(() => throw new FormatException()));
                    synchronous.Dispose();
                    withoutDispatcher.Dispose();
                });

                var onDispatcher = new BlockingCollection<string>();
                // The work reports IsThreadPoolThread, so "read True" and "write True" show that
                // work ran on pool threads.
                lockManager.Read(() => Thread.CurrentThread.IsThreadPoolThread, r => onDispatcher.Add("read " + r));
                lockManager.Write(() => Thread.CurrentThread.IsThreadPoolThread, r => onDispatcher.Add("write " + r));
                lockManager.Write(() => onDispatcher.Add("action"));
                // The three results arrive in no fixed order, so they are sorted before comparing:
                // "action" < "read True" < "write True".
                Assert.Equal(new[] { "action", "read True", "write True" }, Enumerable.Range(0, 3).Select(i => onDispatcher.Take(new CancellationTokenSource(5000).Token)).OrderBy(s => s));

                // Teardown goes lock manager, then dispatcher, then scope, before the test waits
                // for the environment to report everything cleaned up.
                lockManager.Dispose();
                dispatcher.InvokeShutdown();
                scope.Dispose();
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [Fact]
        public void ReaderWriterLockExecuteHoldsTheLockInEachModeAndReleasesIt()
        {
            using (var rwLock = new ReaderWriterLockSlim())
            {
                // Execute returns the function's result, so each lambda can report which lock it
                // saw held inside.
                Assert.True(rwLock.Execute(ReaderWriterLockSlimMode.Read, () => rwLock.IsReadLockHeld));
                Assert.True(rwLock.Execute(ReaderWriterLockSlimMode.Write, () => rwLock.IsWriteLockHeld));
                Assert.True(rwLock.Execute(ReaderWriterLockSlimMode.UpgradeableRead, () => rwLock.IsUpgradeableReadLockHeld));
                // After the body throws, the write lock must already be released, as the next line
                // checks.
                Assert.Throws<FormatException>(() => rwLock.Execute(ReaderWriterLockSlimMode.Write, () => { throw new FormatException(); }));
                Assert.False(rwLock.IsWriteLockHeld);
                // Mode None is rejected with ArgumentException and leaves no lock of any kind
                // held.
                Assert.Throws<ArgumentException>(() => rwLock.Execute(ReaderWriterLockSlimMode.None, () => { }));
                Assert.False(rwLock.IsReadLockHeld || rwLock.IsWriteLockHeld || rwLock.IsUpgradeableReadLockHeld);
            }
        }

        [Fact]
        public void OnceExecutorAndOperationTokenRunTheirActionsOnce()
        {
            var runs = 0;
            var once = new OnceExecutor(() => { Interlocked.Increment(ref runs); Thread.Sleep(50); });
            // Four parallel calls run the action once; the 50 ms sleep keeps the first run going
            // while the others arrive.
            Parallel.For(0, 4, i => once.Execute());
            Assert.Equal(1, runs);

            var attempts = 0;
            var retried = new OnceExecutor(() => { if (++attempts == 1) { throw new FormatException(); } });
            // A run that throws does not count: the next Execute retries and succeeds, so attempts
            // becomes 2, and the third call does nothing.
            Assert.Throws<FormatException>(() => retried.Execute());
            retried.Execute();
            retried.Execute();
            Assert.Equal(2, attempts);

            TestToken created = null;
            var disposals = 0;
            // The create callback receives the token during construction; the dispose callback
            // receives the same token, and a second Dispose does not call it again, leaving
            // disposals at 1.
            var token = new TestToken(t => created = t, t => { Assert.Same(created, t); disposals++; });
            Assert.Same(token, created);
            token.Dispose();
            token.Dispose();
            Assert.Equal(1, disposals);
        }
    }
}
