namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die ResX-Datei und führen Sie ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ExceptionStringTable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ExceptionStringTable() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Daltetec.Framework.Shared.Core.SharedFunctions.ExceptionStringTable", typeof(ExceptionStringTable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen mit Hilfe dieser stark typisierten Ressourcenklasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die AssemblyLookupTable ähnelt.
        /// </summary>
        public static string AssemblyLookupTable {
            get {
                return ResourceManager.GetString("AssemblyLookupTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kommunikationsrichtlinie ähnelt.
        /// </summary>
        public static string Caption_CommunicationPolicy {
            get {
                return ResourceManager.GetString("Caption_CommunicationPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ausnahmefehler ähnelt.
        /// </summary>
        public static string Caption_FaultException {
            get {
                return ResourceManager.GetString("Caption_FaultException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fehlerausnahme ähnelt.
        /// </summary>
        public static string Caption_FaultExceptionMessage {
            get {
                return ResourceManager.GetString("Caption_FaultExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Allgemeines ähnelt.
        /// </summary>
        public static string Caption_General {
            get {
                return ResourceManager.GetString("Caption_General", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anmeldefehlgeschlagen ähnelt.
        /// </summary>
        public static string Caption_LogOnFailed {
            get {
                return ResourceManager.GetString("Caption_LogOnFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mehrfachfehlerausnahme ähnelt.
        /// </summary>
        public static string Caption_MultiFaultException {
            get {
                return ResourceManager.GetString("Caption_MultiFaultException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nicht behandelt ähnelt.
        /// </summary>
        public static string Caption_Unhandled {
            get {
                return ResourceManager.GetString("Caption_Unhandled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Beim Zugriff auf den Server ist ein unerwarteter Fehler aufgetreten ähnelt.
        /// </summary>
        public static string CommunicationException {
            get {
                return ResourceManager.GetString("CommunicationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es ist ein unerwarteter Verbindungsfehler aufgetreten ähnelt.
        /// </summary>
        public static string CommunicationObjectFaultedException {
            get {
                return ResourceManager.GetString("CommunicationObjectFaultedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es ist ein technische Fehler beim Zugriff auf die Datenbank aufgetreten ähnelt.
        /// </summary>
        public static string DbExceptionMessage {
            get {
                return ResourceManager.GetString("DbExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Dienst konnte nicht erreicht werden ähnelt.
        /// </summary>
        public static string EndpointNotFoundException {
            get {
                return ResourceManager.GetString("EndpointNotFoundException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Anmeldung am Server ist fehlgeschlagen ähnelt.
        /// </summary>
        public static string MessageSecurityException {
            get {
                return ResourceManager.GetString("MessageSecurityException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es gab einen technischen Fehler bei der Kommunikation mit dem Server ähnelt.
        /// </summary>
        public static string DaltetecAnythingWorseExceptionMessage {
            get {
                return ResourceManager.GetString("DaltetecAnythingWorseExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Programm ist nicht kompatibel ähnelt.
        /// </summary>
        public static string DaltetecIncompatibleAssemblyExceptionMessage {
            get {
                return ResourceManager.GetString("DaltetecIncompatibleAssemblyExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Programm ist nicht kompatibel. Bitte verständigen Sie den Administrator! ähnelt.
        /// </summary>
        public static string DaltetecIncompatibleAssemblyExceptionMessage1 {
            get {
                return ResourceManager.GetString("DaltetecIncompatibleAssemblyExceptionMessage1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie haben leider nicht die Rechte, um diese Aktion auszuführen ähnelt.
        /// </summary>
        public static string SecurityException {
            get {
                return ResourceManager.GetString("SecurityException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Anmeldung am Server ist fehlgeschlagen ähnelt.
        /// </summary>
        public static string SecurityTokenException {
            get {
                return ResourceManager.GetString("SecurityTokenException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es sind {0} Fehler aufgetreten. Bitte überprüfen Sie die folgenden Fehlermeldungen: ähnelt.
        /// </summary>
        public static string Summary_MultiFaultException {
            get {
                return ResourceManager.GetString("Summary_MultiFaultException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es ist ein den Behandlern nicht bekannter technischer Fehler aufgetreten ähnelt.
        /// </summary>
        public static string UnhandledException {
            get {
                return ResourceManager.GetString("UnhandledException", resourceCulture);
            }
        }
    }
}
