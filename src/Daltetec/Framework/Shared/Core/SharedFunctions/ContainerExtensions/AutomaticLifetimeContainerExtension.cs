/*
 * A Unity extension that adds a Setup-stage build strategy. When a type is resolved without its
 * own registration and carries AutomaticLifetimeAttribute, the strategy registers the type to
 * itself under the requested name in the resolving container, with a lifetime manager picked from
 * the attribute. It then resolves the type again through that new registration and hands that
 * instance back as the finished build.
 */
using System;
using System.Reflection;
using Unity.Builder;
using Unity.Lifetime;
using Unity.Registration;
using Unity.Strategies;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions
{
    /// <summary>
    /// A class carrying <see cref="AutomaticLifetimeAttribute"/> that is resolved without a
    /// registration is registered in the resolving container with that lifetime, then resolved
    /// through that registration.
    /// </summary>
    public class AutomaticLifetimeContainerExtension : Microsoft.Practices.Unity.UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.Add(new AutomaticLifetimeStrategy(), UnityBuildStage.Setup);
        }

        private class AutomaticLifetimeStrategy : BuilderStrategy
        {
            public override void PreBuildUp(ref BuilderContext context)
            {
                // The nested Resolve below comes back through the new registration and returns
                // here, so the strategy does not recurse; explicitly registered types also keep
                // their own lifetime.
                if (context.Registration is ContainerRegistration)
                {
                    return;
                }
                var attribute = context.Type.GetCustomAttribute<AutomaticLifetimeAttribute>();
                if (attribute == null)
                {
                    return;
                }
                context.Container.RegisterType(context.Type, context.Type, context.Name, CreateLifetimeManager(attribute.LifetimePolicy));
                context.Existing = context.Container.Resolve(context.Type, context.Name);
                // BuildComplete skips the remaining strategies, so the outer build returns the
                // instance from the nested resolve instead of constructing a second one.
                context.BuildComplete = true;
            }

            private static ITypeLifetimeManager CreateLifetimeManager(LifetimePolicy lifetimePolicy)
            {
                switch (lifetimePolicy)
                {
                    case LifetimePolicy.Transient:
                        return new TransientLifetimeManager();
                    case LifetimePolicy.ContainerControlled:
                        return new ContainerControlledLifetimeManager();
                    case LifetimePolicy.Hierarchical:
                        return new HierarchicalLifetimeManager();
                    default:
                        // Any value outside the three handled cases, such as an undefined value
                        // cast to the enum, fails the resolve with ArgumentException.
                        throw new ArgumentException("Unsupported lifetime policy " + lifetimePolicy, "lifetimePolicy");
                }
            }
        }
    }
}
