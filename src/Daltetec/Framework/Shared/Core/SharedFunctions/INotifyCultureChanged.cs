using System; 

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    /// Interface INotifyCultureChanged
    /// </summary>
    public interface INotifyCultureChanged 
    { 
        /// <summary>
        /// Occurs when the Culture has been changing/changed.
        /// </summary>
        event EventHandler CultureChanged; 
    } 
} 
