using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions
{
    /// <summary>
    /// Gives a class that is resolved without a registration this lifetime in the resolving
    /// container (see <see cref="AutomaticLifetimeContainerExtension"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AutomaticLifetimeAttribute : Attribute
    {
        public AutomaticLifetimeAttribute(LifetimePolicy lifetimePolicy)
        {
            LifetimePolicy = lifetimePolicy;
        }

        public LifetimePolicy LifetimePolicy { get; private set; }
    }
}
