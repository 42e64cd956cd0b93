/*
 * Tests a cache manager that switches its caches on and off in priority order, using caches that
 * write each switch into a shared static list. TestCacheManager makes the protected enabled flag
 * public and reads each cache's priority from TestCmc.Priority. TestCmc records "on" and "off"
 * entries and can hold back the end of loading. Each test resolves the manager and the caches from
 * a scoped locator on a test thread, toggles Enabled, and compares the recorded order. Because
 * Calls is static, the test class constructor clears it before every test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace SharedFunctions.Tests
{
    public class TestCacheManager : CmcCacheManagerBase
    {
        /// <summary>
        /// Shared by every TestCmc instance in every test. Entries read "on &lt;TypeName&gt;" or
        /// "off &lt;TypeName&gt;", in the order the manager switched the caches.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public TestCacheManager(IServiceLocator serviceLocator) : base(serviceLocator)
        {
        }

        public bool Enabled
        {
            get { return IsCacheEnabled; }
            set { IsCacheEnabled = value; }
        }

        protected override void OnCmcCachesDisabling()
        {
        }

        /// <summary>
        /// The manager passes the cache as the sender. The cast requires every managed cache to
        /// derive from TestCmc; any other sender throws InvalidCastException.
        /// </summary>
        protected override int GetPrio(object sender)
        {
            return ((TestCmc)sender).Priority;
        }
    }

    public abstract class TestCmc : CmcBase<object>
    {
        protected TestCmc(IServiceLocator serviceLocator) : base(serviceLocator)
        {
        }

        public abstract int Priority { get; }

        /// <summary>
        /// When false, OnCacheEnabling skips the base call, so loading stays pending until Complete
        /// is called. The second test uses this to keep Wait blocked.
        /// </summary>
        public bool CompleteLoading { get; set; } = true;

        protected override TResult ProcessServiceFunc<TResult>(Func<object, TResult> func)
        {
            return func(null);
        }

        protected override void OnCacheEnabling()
        {
            TestCacheManager.Calls.Add("on " + GetType().Name);
            if (CompleteLoading)
            {
                base.OnCacheEnabling();
            }
        }

        protected override void OnCacheDisabled()
        {
            TestCacheManager.Calls.Add("off " + GetType().Name);
        }

        /// <summary>
        /// Public wrappers over the protected loading-state members, so the tests can drive and
        /// query them directly.
        /// </summary>
        public void Complete() => CacheLoadingComplete();
        public bool Wait() => WaitCacheLoadingFinished();
        public void Verify() => VerifyCacheLoadingFinished();
        public bool Try() => TryCacheLoadingFinished();
    }

    public class LowCmc : TestCmc
    {
        public LowCmc(IServiceLocator serviceLocator) : base(serviceLocator) { }
        public override int Priority => 1;
    }

    public class HighCmc : TestCmc
    {
        public HighCmc(IServiceLocator serviceLocator) : base(serviceLocator) { }
        public override int Priority => 9;
    }

    public class CmcCacheTests
    {
        public CmcCacheTests()
        {
            Assert.NotNull(TestEnvironment.Log);
            // Calls is static, so entries left by an earlier test would shift the expected
            // sequences.
            TestCacheManager.Calls.Clear();
        }

        [Fact]
        public void CachesSwitchOnByAscendingAndOffByDescendingPriority()
        {
            TestThread.Run(() =>
            {
                var ambient = new ServiceScope();
                var locator = ambient.ServiceLocator;
                // With the hierarchical lifetime, the child scope created below resolves a manager
                // that the test expects to report Enabled as true.
                locator.RegisterType<ICmcCacheManager, TestCacheManager>(LifetimePolicy.Hierarchical);
                var manager = (TestCacheManager)locator.GetInstance<ICmcCacheManager>();
                var high = locator.GetInstance<HighCmc>();
                var low = locator.GetInstance<LowCmc>();
                // Before enabling, loading is not finished: Wait and Try return false, and Verify
                // throws CmcNotActiveException.
                Assert.False(low.Wait());
                Assert.False(low.Try());
                Assert.Throws<CmcNotActiveException>(() => low.Verify());

                manager.Enabled = true;
                // Low (priority 1) switches on before High (priority 9), even though High was
                // resolved first.
                Assert.Equal(new[] { "on LowCmc", "on HighCmc" }, TestCacheManager.Calls);
                Assert.True(low.Try());
                Assert.True(low.Wait());
                // Loading already finished in base.OnCacheEnabling, so completing it again is
                // expected to throw.
                Assert.Throws<InvalidOperationException>(() => low.Complete());

                // A cache resolved while the manager is already enabled is switched on at once,
                // which appends the third entry.
                var late = locator.GetInstance<LowCmc>();
                Assert.Equal("on LowCmc", TestCacheManager.Calls[2]);
                Assert.True(late.Try());

                var scope = new ServiceScope(locator, "Region");
                Assert.True(((TestCacheManager)scope.ServiceLocator.GetInstance<ICmcCacheManager>()).Enabled);
                scope.Dispose();

                TestCacheManager.Calls.Clear();
                manager.Enabled = false;
                // Switching off runs in descending priority: High first, then both LowCmc
                // instances.
                Assert.Equal(new[] { "off HighCmc", "off LowCmc", "off LowCmc" }, TestCacheManager.Calls);
                // Keeps high reachable up to this point, so it cannot be collected before its
                // switch-off is recorded.
                GC.KeepAlive(high);
                ambient.Dispose();
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [Fact]
        public void LoadingIsPendingUntilCompleteAndDisposingTheScopeDisablesTheCaches()
        {
            TestThread.Run(() =>
            {
                var ambient = new ServiceScope();
                var locator = ambient.ServiceLocator;
                locator.RegisterType<ICmcCacheManager, TestCacheManager>(LifetimePolicy.Hierarchical);
                var manager = (TestCacheManager)locator.GetInstance<ICmcCacheManager>();
                var cmc = locator.GetInstance<LowCmc>();
                // Holding loading open keeps Try false after enabling and makes Wait block.
                cmc.CompleteLoading = false;
                manager.Enabled = true;
                Assert.False(cmc.Try());
                var waiter = Task.Run(() => cmc.Wait());
                // Wait is still blocked after 200 ms. Disabling the manager must then release it,
                // and it returns false.
                Assert.False(waiter.Wait(200));
                manager.Enabled = false;
                Assert.True(waiter.Wait(5000));
                Assert.False(waiter.Result);
                // Enabling a second time records another "on LowCmc". Complete then finishes the
                // loading by hand.
                manager.Enabled = true;
                cmc.Complete();
                Assert.True(cmc.Try());

                // Resolves a HighCmc on another thread and drops it. NoInlining keeps the
                // reference out of this frame, so the collection below can reclaim it. The
                // expected calls list its "on" entry but no "off" entry.
                RegisterCollectedCmc(locator);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                var disabled = new System.Threading.ManualResetEventSlim();
                // Disposing the ambient scope is expected to raise Disposed, leave the manager
                // disabled, and switch off only the surviving LowCmc.
                locator.GetInstance<SetupTeardownManager>().Disposed += (s, e) => disabled.Set();
                ambient.Dispose();
                Assert.True(disabled.Wait(5000));
                Assert.False(manager.Enabled);
                Assert.Equal(new[] { "on LowCmc", "off LowCmc", "on LowCmc", "on HighCmc", "off LowCmc" }, TestCacheManager.Calls);
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterCollectedCmc(IServiceLocator locator)
        {
            TestThread.Run(() => locator.GetInstance<HighCmc>());
        }
    }
}
