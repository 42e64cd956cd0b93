/*
 * Checks service scopes and their locators: a per-thread ambient scope, child scopes on child
 * containers named by region, the scope manager's events and region actions, ordered teardown that
 * waits for pending tasks, lifetime-policy registration helpers, and thread and dispatcher
 * helpers. The small types at the top are test doubles that record what the container does to
 * them: which locator they got, how often they were initialized, whether they were disposed or
 * notified. Each test works inside TestThread.Run and then waits for ServiceLocatorFactory to
 * report every locator cleaned up, so a scope left undisposed fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Xunit;

namespace SharedFunctions.Tests
{
    public interface IGreeter
    {
    }

    public class Greeter : IGreeter
    {
    }

    /// <summary>
    /// Keeps the locator injected into it, showing which container built the instance.
    /// </summary>
    public class LocatorHolder
    {
        public LocatorHolder(IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
        }

        public IServiceLocator ServiceLocator { get; private set; }
    }

    /// <summary>
    /// Counts ContainerInitializeInstance calls; a single resolution is expected to make exactly
    /// one.
    /// </summary>
    public class CountingInitialized : IContainerInitialized
    {
        public int Count { get; private set; }

        public void ContainerInitializeInstance()
        {
            Count++;
        }
    }

    /// <summary>
    /// Registers into the locator while that locator is resolving it, which the test expects to
    /// fail.
    /// </summary>
    public class RegistersInConstructor
    {
        public RegistersInConstructor(IServiceLocator serviceLocator)
        {
            serviceLocator.RegisterInstance<IGreeter>(new Greeter(), LifetimePolicy.ContainerControlled);
        }
    }

    /// <summary>
    /// Notified is set only if ServiceLocator is still available when the disposing callback runs.
    /// </summary>
    public class TrackedLifetime : ContainerLifetimeBase
    {
        public TrackedLifetime(IServiceLocator serviceLocator) : base(serviceLocator)
        {
        }

        public bool Notified { get; private set; }

        protected override void OnServiceLocatorDisposing()
        {
            Notified = ServiceLocator != null;
        }
    }

    /// <summary>
    /// Flags Dispose so a test can see when the container disposes an instance it owns.
    /// </summary>
    public class DisposableService : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class ServiceScopeTests
    {
        public ServiceScopeTests()
        {
            Assert.NotNull(TestEnvironment.Log);
        }

        [Fact]
        public void AmbientScopeGivesItsLocatorOnItsThreadOnly()
        {
            TestThread.Run(() =>
            {
                // A scope made without a parent becomes the ambient scope of the current thread.
                var scope = new ServiceScope();
                var locator = scope.ServiceLocator;
                Assert.Same(locator, ServiceLocatorFactory.CurrentServiceLocator);
                Assert.Same(locator, ServiceLocator.Current);
                // On another thread neither current-locator lookup sees this scope, so the ambient
                // scope is per thread.
                TestThread.Run(() =>
                {
                    Assert.Null(ServiceLocatorFactory.CurrentServiceLocator);
                    Assert.Null(ServiceLocator.Current);
                });
                // SetupTeardownManager and ServiceScopeManager each resolve to one instance per
                // locator.
                Assert.Same(locator.GetInstance<SetupTeardownManager>(), locator.GetInstance<SetupTeardownManager>());
                Assert.Same(locator.GetInstance<ServiceScopeManager>(), locator.GetInstance<ServiceScopeManager>());
                Assert.NotNull(locator.GetInstance<IExceptionManager>());
                Assert.Equal("Ambient", ((UnityServiceLocator)locator).ScopeName);

                // Passing true gives a locator that resolves IServiceLocator to itself.
                var minimal = ServiceLocatorFactory.CreateServiceLocator(true);
                Assert.Same(minimal, minimal.GetInstance<IServiceLocator>());
                // Disposing the ambient scope is needed for the cleanup check after the thread
                // ends.
                scope.Dispose();
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [Fact]
        public void ChildScopesResolveFromChildContainersAndRunTheActionsOfTheirRegion()
        {
            TestThread.Run(() =>
            {
                var ambient = new ServiceScope();
                var parent = ambient.ServiceLocator;
                var manager = parent.GetInstance<ServiceScopeManager>();
                ServiceScope registered = null;
                // Registered passes the new scope in e.Item; the handler keeps the latest one.
                manager.Registered += (s, e) => registered = e.Item;
                var actionRuns = new List<string>();
                // An action registered for a region before any such scope exists runs when one is
                // created, given the new scope's locator.
                manager.RegisterAction("Region", l => actionRuns.Add("early " + manager.GetScope(l).Name));
                // IGreeter is registered only for scopes named "Region", not on the parent itself.
                parent.RegisterTypeForServiceScope<IGreeter, Greeter>("Region");
                parent.RegisterType<LocatorHolder, LocatorHolder>();

                var scope = new ServiceScope(parent, "Region");
                var child = scope.ServiceLocator;
                Assert.Same(scope, registered);
                var other = new ServiceScope(parent, "Other");
                // An action registered after a "Region" scope exists still runs for that scope, so
                // actionRuns holds "early" then "late", and none for "Other".
                manager.RegisterAction("Region", l => actionRuns.Add("late " + manager.GetScope(l).Name));
                parent.RegisterInstanceForServiceScope<DisposableService>("Region", l => new DisposableService(), LifetimePolicy.ContainerControlled);

                Assert.Same(scope, manager.GetScope(child));
                // GetChildScopes returns the parent's children in creation order.
                Assert.Equal(new[] { scope, other }, manager.GetChildScopes(parent));
                Assert.Same(parent, child.GetParent());
                Assert.Same(other, registered);
                Assert.Equal(new[] { "early Region", "late Region" }, actionRuns);
                Assert.IsType<Greeter>(child.GetInstance<IGreeter>());
                Assert.True(child.IsRegistered<DisposableService>());
                // Region registrations reach neither the "Other" scope nor the parent.
                Assert.False(other.ServiceLocator.IsRegistered<IGreeter>());
                Assert.False(parent.IsRegistered<IGreeter>());
                // A type registered on the parent with no policy and resolved through the child is
                // built with the child's locator.
                Assert.Same(child, child.GetInstance<LocatorHolder>().ServiceLocator);

                // Children are disposed before the ambient scope that is their parent.
                other.Dispose();
                scope.Dispose();
                ambient.Dispose();
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [Fact]
        public void DisposingAScopeTearsItDownInOrderAfterItsTasksAndChildren()
        {
            TestThread.Run(() =>
            {
                var ambient = new ServiceScope();
                var scope = new ServiceScope(ambient.ServiceLocator, "Region");
                var locator = scope.ServiceLocator;
                var manager = locator.GetInstance<ServiceScopeManager>();
                var teardown = locator.GetInstance<SetupTeardownManager>();
                var events = new List<string>();
                // Handlers may run off this thread while it polls, so every access to the list is
                // locked.
                Action<string> record = name => { lock (events) { events.Add(name); } };
                teardown.PreviewDisposing += (s, e) => record("PreviewDisposing");
                teardown.Disposing += (s, e) => record("Disposing");
                teardown.CmcCachesDisabling += (s, e) => record("CmcCachesDisabling");
                teardown.Disposed += (s, e) => record("Disposed");
                locator.GetInstance<ServiceLocatorDisposingEvent>().Subscribe(l => record("DisposingEvent"));
                locator.GetInstance<ServiceLocatorDisposedEvent>().Subscribe(l => record("DisposedEvent"));
                var lifetime = locator.GetInstance<TrackedLifetime>();
                var service = new DisposableService();
                locator.RegisterInstance(service, LifetimePolicy.ContainerControlled);
                var ambientTeardown = ambient.ServiceLocator.GetInstance<SetupTeardownManager>();
                var ambientDisposed = new ManualResetEventSlim();
                ambientTeardown.Disposed += (s, e) => ambientDisposed.Set();
                var gate = new TaskCompletionSource<bool>();
                // Teardown of the region scope cannot finish until this task completes.
                teardown.WaitFor(gate.Task);

                ambient.Dispose();
                // Disposing the ambient scope while its child still waits does not raise the
                // ambient Disposed within 500 ms: the parent waits for its child.
                Assert.False(ambientDisposed.Wait(500));

                scope.Dispose();
                // A second Dispose adds no events; the final list holds each event once.
                scope.Dispose();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) { return events.Contains("Disposing"); } }, 5000));
                // Once teardown is under way, WaitFor rejects new tasks with
                // InvalidOperationException.
                Assert.True(SpinWait.SpinUntil(() => { try { teardown.WaitFor(Task.FromResult(0)); return false; } catch (InvalidOperationException) { return true; } }, 5000));
                // Before the gate opens, the scope has already left the manager, the lifetime was
                // notified while its locator was still set, the owned service is not yet disposed,
                // and the locator reports itself disposed.
                Assert.Null(manager.GetScope(locator));
                Assert.True(lifetime.Notified);
                Assert.False(service.IsDisposed);
                Assert.True(locator.IsDisposed());

                // Completing the gate lets the child finish, dispose the service and release the
                // ambient scope's teardown.
                gate.SetResult(true);
                Assert.True(ambientDisposed.Wait(5000));
                Assert.True(service.IsDisposed);
                // Event order: the locator disposing event, PreviewDisposing, Disposing,
                // CmcCachesDisabling, the locator disposed event, then Disposed.
                Assert.Equal(new[] { "DisposingEvent", "PreviewDisposing", "Disposing", "CmcCachesDisabling", "DisposedEvent", "Disposed" }, events);
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [Fact]
        public void RegistrationHelpersFollowTheLifetimePolicies()
        {
            TestThread.Run(() =>
            {
                var ambient = new ServiceScope();
                var parent = ambient.ServiceLocator;
                // ContainerControlled gives one instance for the registering container,
                // Hierarchical one per container, and a named registration with no policy is
                // Transient.
                parent.RegisterType<IGreeter, Greeter>(LifetimePolicy.ContainerControlled);
                parent.RegisterType<LocatorHolder, LocatorHolder>(LifetimePolicy.ContainerControlled);
                parent.RegisterType<DisposableService, DisposableService>(LifetimePolicy.Hierarchical);
                parent.RegisterType<IGreeter, Greeter>("named");
                var scope = new ServiceScope(parent, "Region");
                var child = scope.ServiceLocator;

                // A ContainerControlled type resolved through the child is still built by the
                // parent, so it holds the parent's locator.
                Assert.Same(parent, child.GetInstance<LocatorHolder>().ServiceLocator);
                Assert.Same(parent.GetInstance<IGreeter>(), child.GetInstance<IGreeter>());
                // Hierarchical gives the same instance within the child but another one in the
                // parent.
                Assert.Same(child.GetInstance<DisposableService>(), child.GetInstance<DisposableService>());
                Assert.NotSame(parent.GetInstance<DisposableService>(), child.GetInstance<DisposableService>());
                // The named registration without a policy gives a new instance on each call.
                Assert.NotSame(parent.GetInstance<IGreeter>("named"), parent.GetInstance<IGreeter>("named"));
                Assert.True(parent.IsRegistered<IGreeter>("named"));
                Assert.False(parent.IsRegistered<LocatorHolder>("named"));
                Assert.Equal(LifetimePolicy.Transient, parent.GetLifetimePolicy<IGreeter>("named"));
                // A null name asks about the default, unnamed registration.
                Assert.Equal(LifetimePolicy.Hierarchical, parent.GetLifetimePolicy<DisposableService>(null));
                Assert.Equal(typeof(Greeter), parent.GetMappedType(typeof(IGreeter)));
                parent.RegisterType<Greeter, Greeter>();
                // A type mapped to itself reports itself as its mapped type.
                Assert.Equal(typeof(Greeter), parent.GetMappedType(typeof(Greeter)));
                // Transient is refused for instances and None for types, both with
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => parent.RegisterInstance(new Greeter(), LifetimePolicy.Transient));
                var shared = new Greeter();
                parent.RegisterInstance("shared", shared, LifetimePolicy.Hierarchical);
                // A named Hierarchical instance registered on the parent is reachable through the
                // child under that name.
                Assert.Same(shared, child.GetInstance<Greeter>("shared"));
                Assert.Throws<ArgumentException>(() => parent.RegisterType<IGreeter, Greeter>(LifetimePolicy.None));

                Assert.Same(child.GetInstance<AssemblyLookupService>(), child.GetInstance<AssemblyLookupService>());
                // The child keeps giving one lookup service, but a separately created locator has
                // its own.
                Assert.NotSame(ServiceLocatorFactory.CreateServiceLocator(false).GetInstance<AssemblyLookupService>(), child.GetInstance<AssemblyLookupService>());
                // A type never registered, resolved once, gets its ContainerInitializeInstance
                // call exactly once.
                Assert.Equal(1, child.GetInstance<CountingInitialized>().Count);

                var failure = Record.Exception(() => child.GetInstance<RegistersInConstructor>());
                // Registering while the same locator is resolving fails; ExtendedFlatten unwraps
                // the wrapped exception to LockRecursionException.
                Assert.IsType<LockRecursionException>(failure.ExtendedFlatten());
                // The locator accepts registrations again after that failure.
                child.RegisterType<IGreeter, Greeter>("afterwards");

                scope.Dispose();
                ambient.Dispose();
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [Fact]
        public void DispatcherHelpersTellTheLocatorsThreadAndDispatcher()
        {
            TestThread.Run(() =>
            {
                var scope = new ServiceScope();
                var locator = scope.ServiceLocator;
                // GetThread returns the creating thread; GetDispatcher gives null while that
                // thread has no dispatcher yet.
                Assert.Same(Thread.CurrentThread, locator.GetThread());
                Assert.Null(locator.GetDispatcher());
                locator.VerifyAccess();
                Assert.True(locator.CheckAccess());

                var dispatcher = Dispatcher.CurrentDispatcher;
                // Dispatcher.CurrentDispatcher creates this thread's dispatcher, which
                // GetDispatcher now returns although it appeared after the locator.
                Assert.Same(dispatcher, locator.GetDispatcher());
                Assert.True(locator.CheckAccess());
                TestThread.Run(() =>
                {
                    // On any other thread CheckAccess is false and VerifyAccess throws
                    // InvalidOperationException.
                    Assert.False(locator.CheckAccess());
                    Assert.Throws<InvalidOperationException>(() => locator.VerifyAccess());
                });

                // The format arguments are filled in, and the line is written to the log with the
                // Warning event type.
                locator.WriteLog(System.Diagnostics.TraceEventType.Warning, "written by {0}", "WriteLog");
                Assert.True(TestEnvironment.Log.WaitFor(l => l.EndsWith("written by WriteLog") && l.Contains("Warning")));
                Assert.False(locator.IsDisposed());
                dispatcher.InvokeShutdown();
                scope.Dispose();
                // The locator reports itself disposed as soon as Dispose returns here, with no
                // pending tasks.
                Assert.True(locator.IsDisposed());
            });
            Assert.True(TestEnvironment.WaitCleanedUp());
        }
    }
}
