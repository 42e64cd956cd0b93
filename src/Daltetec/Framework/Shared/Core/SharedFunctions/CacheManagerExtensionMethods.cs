using Microsoft.Practices.EnterpriseLibrary.Caching;


namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  /*******************************************************************/
  /// <summary>
  /// Erweiterung für den CacheManeger 
  /// </summary>
  /*******************************************************************/
  public static class CacheManagerExtensionMethods
  {
    public static T GetData<T>(this ICacheManager manager,string key) where T:new()
    {
      var tret = default(T);
      var ret = manager.GetData(key);
      if (ret is T)
        tret = (T)ret;
      return tret;
    }
  }

}
