using System.Collections.Generic;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// An object that keeps one invalid-flag bit per DataMember property.
    /// </summary>
    public interface IPartiallyValid
    {
        List<uint> ValidProperties { get; set; }
    }
}
