/*
 * Extends the Composite module initializer so that each module it creates is also logged at
 * verbose level under its short type name, right after the base class builds it.
 */
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Diagnostics;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class AdvancedModuleInitializer : ModuleInitializer
    {
        public AdvancedModuleInitializer(IServiceLocator serviceLocator, ILoggerFacade loggerFacade) :
            base(serviceLocator, loggerFacade)
        {
        }

        protected override IModule CreateModule(string typeName)
        {
            IModule module = base.CreateModule(typeName);
            // The type name is resolved again here only to get the short name for the log line;
            // the module itself comes from the base call.
            Type type = Type.GetType(typeName);

            LoggingHelper.Write(TraceEventType.Verbose, string.Format("Loading Module {0}", type.Name));

            return module;
        }
    }
}
