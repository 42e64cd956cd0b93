/*
 * Provides a base for cached wrappers around a TService, whose cache is switched on and off by the
 * ICmcCacheManager. ContainerInitializeInstance registers SetCacheStatus with that manager once.
 * Enabling raises a loading flag, resets the wait handle and calls OnCacheEnabling. The load ends
 * when CacheLoadingComplete sets the handle. Readers block on the handle through the Wait, Verify
 * or Try methods, and disabling releases them.
 */
using Microsoft.Practices.ServiceLocation;
using System;
using System.Threading;

#nullable enable

namespace Daltetec.Framework.Shared.Core.SharedFunctions;

public abstract class CmcBase<TService> : IContainerInitialized, IDisposable
{
  /// <summary>
  /// Unset while a load is pending and set once loading completes or the cache is disabled; it is
  /// null after Dispose.
  /// </summary>
  private ManualResetEventSlim? _CacheLoadingFinished;
  private bool _IsInitialized;
  private bool _IsCacheLoading;
  private bool _IsCacheEnabled;

  protected IServiceLocator ServiceLocator { get; private set; }

  protected abstract TResult ProcessServiceFunc<TResult>(
    Func<TService, TResult> func);

  protected CmcBase(IServiceLocator serviceLocator)
  {
    this.ServiceLocator = serviceLocator;
    this._CacheLoadingFinished = new ManualResetEventSlim();
  }

  private void OnCmcCachesDisabling(object sender, EventArgs e) => this.SetCacheStatus(false);

  public void ContainerInitializeInstance()
  {
    lock (this)
    {
      if (this._IsInitialized)
        return;
      this._IsInitialized = true;
      // The lock and the flag make repeated calls register with the manager only once.
      this.ServiceLocator!.GetInstance<ICmcCacheManager>().RegisterCacheAction(this, isEnabled => this.SetCacheStatus(isEnabled));
    }
  }

  protected void ProcessServiceAction(Action<TService> action)
  {
    // Wraps the action as a function returning null, so subclasses implement only
    // ProcessServiceFunc.
    this.ProcessServiceFunc<object>(s =>
    {
      action(s);
      return null!;
    });
  }

  private void SetCacheStatus(bool active)
  {
    // Returns early after Dispose or when nothing changes, so a repeated enable does not reset a
    // finished load.
    if (this.ServiceLocator == null || this._IsCacheEnabled == active)
      return;
    if (active)
    {
      // Raised before OnCacheEnabling so that the default CacheLoadingComplete call passes its
      // check.
      this._IsCacheLoading = true;
      this._CacheLoadingFinished!.Reset();
      this._IsCacheEnabled = true;
      this.OnCacheEnabling();
    }
    else
    {
      this._IsCacheEnabled = false;
      this.OnCacheDisabled();
      this._IsCacheLoading = false;
      // Waiters of a load that is still pending wake up and see the cache disabled.
      this._CacheLoadingFinished!.Set();
    }
  }

  /// <summary>
  /// Overrides that load later must call CacheLoadingComplete themselves, or
  /// WaitCacheLoadingFinished blocks until the cache is disabled.
  /// </summary>
  protected virtual void OnCacheEnabling() => this.CacheLoadingComplete();

  protected virtual void OnCacheDisabled()
  {
  }

  /// <summary>
  /// Throws if no load is pending, for example on a second call.
  /// </summary>
  protected void CacheLoadingComplete()
  {
    if (this._IsCacheLoading)
    {
      this._IsCacheLoading = false;
      this._CacheLoadingFinished!.Set();
    }
    else
      throw new InvalidOperationException("Der Cache kann nicht validiert werden, wenn er nicht aktiv ist.");
  }

  protected bool WaitCacheLoadingFinished()
  {
    if (this._IsCacheEnabled)
      this._CacheLoadingFinished!.Wait();
    // This is read again after the wait, so a disable during the wait returns false.
    return this._IsCacheEnabled;
  }

  protected void VerifyCacheLoadingFinished()
  {
    if (!this.WaitCacheLoadingFinished())
      throw new CmcNotActiveException("Der Cmc Cache {0} ist nicht aktiv.".FormatWith(Thread.CurrentThread.CurrentUICulture, this.GetType().Name));
  }

  /// <summary>
  /// Wait(0) only tests the handle and never blocks.
  /// </summary>
  protected bool TryCacheLoadingFinished() => this._IsCacheEnabled && this._CacheLoadingFinished!.Wait(0);

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (!disposing)
      return;
    if (this._CacheLoadingFinished != null)
    {
      this._CacheLoadingFinished.Dispose();
      this._CacheLoadingFinished = null;
    }
    // With the locator cleared, later SetCacheStatus calls return at once.
    this.ServiceLocator = null!;
  }
}
