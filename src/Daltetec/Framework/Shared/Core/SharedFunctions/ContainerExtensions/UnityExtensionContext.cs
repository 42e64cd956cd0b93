namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions
{
    /// <summary>
    /// Reference context registered once per container, for constructors that take it.
    /// </summary>
    public class UnityExtensionContext
    {
    }
}
