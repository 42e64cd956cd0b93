/*
 * Unity injection value that resolves its parameter from an IServiceLocator fixed at construction
 * rather than from the container doing the build. GetResolverPolicy returns the same policy for
 * every typeToBuild. That policy ignores the builder context and asks the locator for the
 * configured type on each resolve.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    using System;
    using Microsoft.Practices.ServiceLocation;

    internal class FixLevelResolvedParameter : TypedInjectionValue
    {
        private FixLevelDependencyResolverPolicy _Policy;

        public FixLevelResolvedParameter(Type type, IServiceLocator serviceLocator)
			: base(type)
		{
			_Policy = new FixLevelDependencyResolverPolicy(type, serviceLocator);
		}


        public override IDependencyResolverPolicy GetResolverPolicy(Type typeToBuild)
        {
            return _Policy;
        }

        private class FixLevelDependencyResolverPolicy : IDependencyResolverPolicy
		{
            private Type _Type;
			private IServiceLocator _ServiceLocator;

            public FixLevelDependencyResolverPolicy(Type type, IServiceLocator serviceLocator)
			{
				_Type = type;
				_ServiceLocator = serviceLocator;
			}

			public object Resolve(IBuilderContext context)
			{
                return _ServiceLocator.GetInstance(_Type);
			}
		}
    }
}
