using System;
using System.Linq;
using FluentValidation;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  /// <summary>
  /// Used to get IValidators from an IOC container.
  /// </summary>
  public class UnityValidatorFactory : ValidatorFactoryBase {
    /// <summary>
    /// Unity Service Locator
    /// </summary>
    /// <value>
    /// The service locator.
    /// </value>
    protected IServiceLocator ServiceLocator { get; private set; }

    /// <summary>
    /// Creates a new instance of the UnityValidatorFactory.
    /// </summary>
    /// <param name="serviceLocator">The service locator.</param>
    public UnityValidatorFactory(IServiceLocator serviceLocator) {
      ServiceLocator = serviceLocator;
    }

    /// <summary>
    /// Instantiates a validator using the constructor provided at ctor.
    /// </summary>
    public override IValidator CreateInstance(Type validatorType) {
      // Because of "as", a resolved object that is not an IValidator yields null instead of a cast
      // exception. How unregistered types behave depends on the locator.
      return ServiceLocator.GetInstance(validatorType) as IValidator;
    }
  }
}
