using System.Collections.Generic;
using System.Linq;

namespace System.Configuration
{
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        /// <summary>
        /// Gets all of the properties of the <paramref name="element"/> argument that have the
        /// <see cref="ConfigurationPropertyAttribute"/> applied and their values.
        /// </summary>
        /// <param name="element">The <see cref="ConfigurationElement"/> field of interest.</param>
        /// <returns>
        /// A collection of tubple containing the name of the property as well as its value.
        /// </returns>
        public static IEnumerable<Tuple<string, object>> GetAllConfigurationProperties(this ConfigurationElement element)
        {
            // Only properties carrying ConfigurationPropertyAttribute are returned, each paired
            // with the attribute's configured name rather than the CLR property name. The sequence
            // is lazy, so the getters run when it is enumerated, not when this method is called.
            return element.GetType().GetProperties()
                            .Where(p => p.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true).FirstOrDefault() != null)
                            .Select(p => Tuple.Create(((ConfigurationPropertyAttribute)p.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true).Single()).Name, p.GetGetMethod().Invoke(element, null)));
        }

        /// <summary>
        /// Sets the property defined by the <paramref name="name"/> to the defined <paramref name="value"/>.
        /// </summary>
        /// <param name="element">The <see cref="ConfigurationElement"/> field of interest.</param>
        /// <param name="name">The name of the property as defined on the element authorized for the change.</param>
        /// <param name="value">The new value of the property defined on the element.</param>
        /// <returns>Returns true if the property is found on the element.</returns>
        public static bool SetPropertyByName(this ConfigurationElement element, string name, string value)
        {
            foreach (var concretePropInformation in element.GetType().GetProperties())
            {
                var setMethod = concretePropInformation.GetSetMethod(true);

                // Non-public setters count because GetSetMethod is asked with true; static setters
                // are skipped.
                if ((setMethod != null) && !setMethod.IsStatic)
                {
                    //GetCustomAttributes ist case sensitive, deshalb GetProperites
                    if (concretePropInformation.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true).FirstOrDefault() is ConfigurationPropertyAttribute configPropAttr && configPropAttr.Name.ToUpperInvariant() == name.ToUpperInvariant())
                    {
                        // Only int and string properties can be set. int.Parse throws on
                        // non-numeric text, and any other property type throws even though the
                        // name matched.
                        if (concretePropInformation.PropertyType == typeof(int))
                            setMethod.Invoke(element, new object[] { int.Parse(value) });
                        else if (concretePropInformation.PropertyType == typeof(string))
                            setMethod.Invoke(element, new object[] { value });
                        else
                            throw new InvalidOperationException("Unknown property type");
                        // The first property whose configuration name matches, ignoring case,
                        // wins; later properties are not checked.
                        return true;
                    }
                }
            }
            // No settable property has a matching configuration name, and nothing was changed.
            return false;
        }
    }
}
