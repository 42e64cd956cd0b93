/*
 * Typed read from an Enterprise Library cache.
 */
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
      var result = default(T);
      var data = manager.GetData(key);
      // A missing key, or a value of another type, yields default(T), for example null for a
      // class.
      if (data is T)
        result = (T)data;
      return result;
    }
  }

}
