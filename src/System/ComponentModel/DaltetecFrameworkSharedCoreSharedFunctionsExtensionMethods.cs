/*
 * Lets a property-changed handler check which property changed by comparing the event's name with
 * the name taken from a property lambda.
 */
namespace System.ComponentModel
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;


    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        public static bool IsChangedProperty<T>(this PropertyChangedEventArgs args, Expression<Func<T>> property)
        {
            return args.PropertyName == property.ExtractPropertyName<T>();
        }
    }
}
