/*
 * A Unity extension whose strategy runs at the PostInitialization stage and calls
 * ContainerInitializeInstance on each built object that implements IContainerInitialized; other
 * objects and null results pass untouched.
 */
using Unity.Builder;
using Unity.Strategies;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions
{
    /// <summary>
    /// Calls <see cref="IContainerInitialized.ContainerInitializeInstance"/> on each object the
    /// container builds, once it is built.
    /// </summary>
    public class InitializeInstanceExtension : Microsoft.Practices.Unity.UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.Add(new InitializeInstanceStrategy(), UnityBuildStage.PostInitialization);
        }

        private class InitializeInstanceStrategy : BuilderStrategy
        {
            public override void PreBuildUp(ref BuilderContext context)
            {
                (context.Existing as IContainerInitialized)?.ContainerInitializeInstance();
            }
        }
    }
}
