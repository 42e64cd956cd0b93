using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows.Threading;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public static class LocalizationHelper
    {
        /// <summary>
        /// Throws on null or empty input, since the first character is read before anything else. A
        /// leading digit gets an underscore, so "3D Ansicht" becomes "_3D_Ansicht".
        /// </summary>
        public static string MakeResourceKey(string s)
        {
            if (Char.IsDigit(s.Substring(0, 1)[0]))
            {
                s = "_" + s;
            }

            // Each listed separator becomes an underscore; characters not in this list pass
            // through unchanged.
            return Replace(Replace(Replace(Replace(Replace(Replace(Replace(Replace(Replace(Replace(Replace(Replace(Replace(
                s, '/', '_'), '+', '_'), ')', '_'), '(', '_'), '-', '_'), ',', '_'), ' ', '_'), '>', '_'), '<', '_'), '.', '_'), '[', '_'), ']', '_'), '§', '_');
        }
        private static String Replace(String s, Char x, Char y)
        {
            return s.Replace(x, y);
        }
    }

    /// <summary>
    /// RessourceFileProvider ueber die RESX-Files
    /// </summary>
    public class ResourceFileProvider : ILocalizedResourceProvider, INotifyCultureChanged
    {
        /// <summary>
        /// Dispatcher
        /// </summary>
        private Dispatcher _Dispatcher;

        /// <summary>
        /// Ressource-Manager
        /// </summary>
        private Dictionary<String, ResourceManager> _ResourceManagers = new Dictionary<String, ResourceManager>();

        /// <summary>
        /// Definiert für GetLabel eine BaseKey je Context
        /// </summary>
        private Dictionary<String, String> _LabelBaseKeys = new Dictionary<String, String>();

        public ResourceFileProvider()
        {
            // Captures the dispatcher of the constructing thread, so the culture read and set
            // later is that thread's culture, not the caller's.
            _Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        #region ILocalizedResourceProvider Member

        /// <summary>
        /// Liefert in der aktuellen Culture den in der Resourcedatei unter key definierten Wert zurück.
        /// Wenn der Wert nicht gefunden wird, dann wird ese in der Neutral-Culture versucht 
        /// </summary>
        public Object GetValue(String key, String baseKey)
        {
            // An unregistered baseKey yields null rather than an exception; a null baseKey throws
            // from the dictionary lookup.
            if (_ResourceManagers.ContainsKey(baseKey))
            {
                return _ResourceManagers[baseKey].GetObject(key, this.CurrentUICulture);
            }
            return null;
        }

        public String GetString(String key, String baseKey)
        {
            Object value = GetValue(key, baseKey);
            if (value == null)
            {
                // A missing text is shown wrapped in inverted question marks, e.g. "Save" becomes
                // "¿Save¿", so gaps stay visible in the UI.
                return "¿" + key + "¿";
            }
            return value.ToString();
        }

        public void RegisterResources(Type resourceType)
        {
            RegisterResources(resourceType.FullName, resourceType);
        }
        /// <summary>
        /// Registering the same baseKey again replaces the manager and raises CultureChanged so
        /// bound texts reload from the new resources; a first registration raises nothing.
        /// </summary>
        public void RegisterResources(String baseKey, Type resourceType)
        {
            ResourceManager resourceManager = new ResourceManager(resourceType);
            if (_ResourceManagers.ContainsKey(baseKey))
            {
                // The old manager's cached resource sets are released before it is dropped.
                _ResourceManagers[baseKey].ReleaseAllResources();
                this._ResourceManagers[baseKey] = resourceManager;
                CultureChanged.SafeInvoke(this, EventArgs.Empty);
            }
            else
            {
                this._ResourceManagers.Add(baseKey, resourceManager);
            }
        }


        /// <summary>
        /// Wenn sich die Culture ändert, dann sind alle Binding-Expression aus ResourceProvider-Abhaengigkeit zu aktualisieren.
        /// Diese müssen ihre Target-Property aktualisieren und dazu ihre Source(auch von innen=Source.Text) abfragen
        /// </summary>
        public event EventHandler CultureChanged;

        /// <summary>
        /// Culture, die auf alle Resourcen angewendet wird.
        /// Ändert sich die Culture, dann wird das CultureChanged Event getriggert
        /// </summary>
        public CultureInfo CurrentUICulture
        {
            get
            {
                return _Dispatcher.Thread.CurrentUICulture;
            }
            set
            {
                // Setting the same culture again does nothing, so no cache release and no event.
                if (_Dispatcher.Thread.CurrentUICulture != value)
                {
                    _Dispatcher.Thread.CurrentUICulture = value;
                    foreach (ResourceManager resourceManager in this._ResourceManagers.Values)
                    {
                        // Cached resource sets are released before listeners are notified, so
                        // their re-queries read under the new culture.
                        resourceManager.ReleaseAllResources();
                    }
                    CultureChanged.SafeInvoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// BaseKey für Labels, der verwendet wird, wenn keine Basekey für den Context definiert worden ist
        /// </summary>
        public String DefaultLabelBaseKey { get; set; }

        /// <summary>
        /// Liefert den Label für den Control aus der definierten Resource
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public String GetLabel(String name, String context)
        {
            // Context-specific keys have the form context_name_Label; only if that is not found
            // does the lookup fall back to name_Label under DefaultLabelBaseKey.
            if (_LabelBaseKeys != null && _LabelBaseKeys.ContainsKey(context))
            {
                Object value = GetValue(context + "_" + name + "_Label", _LabelBaseKeys[context]);
                // The cast throws if a non-string resource is stored under a label key.
                if (value != null) return (String)value;
            }
            return GetString(name + "_Label", DefaultLabelBaseKey);
        }

        /// <summary>
        /// Ordnet einem Context einen BaseKey für Labels zu
        /// </summary>
        /// <param name="context"></param>
        /// <param name="baseKey"></param>
        public void DefineLabelBaseKey(String context, String baseKey)
        {
            if (_LabelBaseKeys == null) _LabelBaseKeys = new Dictionary<String, String>();
            if (!_LabelBaseKeys.ContainsKey(context))
            {
                _LabelBaseKeys.Add(context, baseKey);
            }
            else
            {
                // A second definition for the same context overwrites the earlier baseKey.
                this._LabelBaseKeys[context] = baseKey;
            }
        }

        #endregion
    }
}
