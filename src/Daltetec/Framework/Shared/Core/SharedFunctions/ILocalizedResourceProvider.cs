using System; 
using System.Globalization;

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    /// Interface ILocalizedResourceProvider
    /// </summary>
    public interface ILocalizedResourceProvider : INotifyCultureChanged 
    { 
        /// <summary>
        /// Gets or sets the current UI culture.
        /// </summary>
        /// <value>The current UI culture.</value>
        CultureInfo CurrentUICulture { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Registers the resources.
        /// </summary>
        /// <param name="baseKey">The base key.</param>
        /// <param name="resourceType">Type of the resource. Access properties as Public Static</param>
        void RegisterResources(string baseKey, Type resourceType);

        // ***********************************************************************
        /// <summary>
        /// Registers the resources.
        /// </summary>
        /// <param name="resourceType">Type of the resource.</param>
        void RegisterResources(Type resourceType);

        // ***********************************************************************
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="baseKey">The base key.</param>
        /// <returns>System.Object.</returns>
        object GetValue(string key, string baseKey);

        // ***********************************************************************
        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="baseKey">The base key.</param>
        /// <returns>System.String.</returns>
        string GetString(string key, string baseKey);

        // ***********************************************************************
        /// <summary>
        /// Gets or sets the default label base key.
        /// </summary>
        /// <value>The default label base key.</value>
        string DefaultLabelBaseKey { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="context">The context.</param>
        /// <returns>System.String.</returns>
        string GetLabel(string name, string context);

        // ***********************************************************************
        /// <summary>
        /// Defines the label base key.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="baseKey">The base key.</param>
        void DefineLabelBaseKey(string context, string baseKey);
    } 
} 
