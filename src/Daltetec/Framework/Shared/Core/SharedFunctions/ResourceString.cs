/*
 * Serializable holder that names a resource entry by key and base key, along with its format
 * parameters.
 */
using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    [Serializable]
    public class ResourceString
    {
        public string Key { get; set; }
        public string BaseKey { get; set; }
        public string[] FormatParameters { get; set; }
    }

}
