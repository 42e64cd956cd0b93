/*
 * Holds the string names of framework modules as compile-time constants, so code can refer to a
 * module by one shared name instead of repeating the literal. Because they are const, each value
 * is copied into every assembly that uses it, so a changed value takes effect there only after
 * that assembly is rebuilt.
 */
namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    // ***********************************************************************
    /// <summary>
    /// Defines the names of the framework modules.
    /// </summary>
    public static class FrameworkModuleNames
    {
        /// <summary>
        /// Most values are the member name plus a Module suffix, but several below drop the suffix
        /// or use a dotted, namespace-like form, so a value cannot be derived from its member name.
        /// </summary>
        public const string LogOn = "LogOnModule";
        public const string BasicServices = "BasicServicesModule";
        public const string MessageBox = "MessageBoxModule";
        public const string Ribbon = "RibbonModule";
        public const string Navigation = "NavigationModule";
        public const string Banking = "BankingModule";
        public const string StatusBar = "StatusBarModule";
        public const string Settings = "SettingsModule";
        public const string MessageBoxContent = "MessageBoxContentModule";
        public const string Demo = "DemoModule";
        public const string Calendar = "CalendarModule";
        /// <summary>
        /// Unlike the next three dotted values, this one does not share the framework's own
        /// namespace prefix.
        /// </summary>
        public const string AccessControl = "Daltetec.Rewe.Shared.Core.ServiceInterface.AccessControlModule";
        public const string FrameworkAllgemein = "Daltetec.Framework.Shared.Core.Allgemein";
        public const string Benutzerverwaltung = "Daltetec.Framework.Shared.Core.Allgemein.Benutzerverwaltung";
        public const string Aenderungsprotokollierung = "Daltetec.Framework.Shared.Core.Stammdaten.Aenderungsprotokollierung";
        public const string TopicBasedPublishSubscribe = "TopicBasedPublishSubscribeModule";
        public const string Print = "PrintModule";
        /// <summary>
        /// From here on values carry no Module suffix, except Dokumenteigenschaften.
        /// </summary>
        public const string Mails = "Mails";
        public const string CompanyBrowser = "CompanyBrowser";
        public const string OpenSaveFileSystem = "OpenSaveFileSystem";
        public const string AddDocumentTemplate = "AddDocumentTemplate";
        public const string AddRegister = "AddRegister";
        public const string CompanyStructureTemplate = "CompanyStructureTemplate";
        public const string ProductInfo = "ProductInfo";
        public const string Help = "Help";
        public const string ListenLayout = "ListenLayout";
        public const string ExportResultDialog = "ExportResultDialog";
        public const string ListenLayoutVerwaltung = "ListenLayoutVerwaltung";
        public const string OemResources = "OemResources";
        public const string Dokumenteigenschaften = "DokumenteigenschaftenModule";
        public const string AktivitaetsAnzeige = "AktivitaetsAnzeige";
    }
}
