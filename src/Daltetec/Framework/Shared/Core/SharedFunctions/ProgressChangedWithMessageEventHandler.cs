using System.Diagnostics.CodeAnalysis;
namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    // ***********************************************************************
    /// <summary>
    /// Delegate ProgressChangedWithMessageEventHandler
    /// </summary>
    public delegate void ProgressChangedWithMessageEventHandler(object sender, ProgressChangedWithMessageEventArgs e);
} 
