// Stand-in for the called part of the Enterprise Library (Microsoft.Practices.EnterpriseLibrary.*):
// the ambient container, the core container extension, logging to trace listeners, exception
// policies and the cache manager interface. Written from the library's callers; the settings come
// from the application's configuration file in two plain sections:
//   <section name="logSources" type="System.Configuration.NameValueSectionHandler, System" />
//   <section name="exceptionPolicies" type="System.Configuration.NameValueSectionHandler, System" />
//   <logSources>  key: source name, value: listener types (assembly-qualified, ';'-separated, may be empty)
//   <exceptionPolicies>  key: policy name, value: None | NotifyRethrow | ThrowNewException <exception type>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class EnterpriseLibraryContainer
    {
        public static Microsoft.Practices.ServiceLocation.IServiceLocator Current { get; set; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity
{
    /// <summary>
    /// Registers in its container the ExceptionManager built from the configuration.
    /// </summary>
    public class EnterpriseLibraryCoreExtension : Microsoft.Practices.Unity.UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Container.RegisterInstance(typeof(ExceptionManager), null, new ExceptionManager(), new global::Unity.Lifetime.ContainerControlledLifetimeManager());
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry()
        {
            Categories = new List<string>();
        }

        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
        public TraceEventType Severity { get; set; }
        public ICollection<string> Categories { get; set; }
    }

    public class LogSource
    {
        public LogSource(string name, IEnumerable<TraceListener> listeners)
        {
            Name = name;
            Listeners = new List<TraceListener>(listeners);
        }

        public string Name { get; private set; }
        public List<TraceListener> Listeners { get; private set; }
    }

    public class LogWriter
    {
        public LogWriter(IDictionary<string, LogSource> traceSources)
        {
            TraceSources = traceSources;
        }

        public IDictionary<string, LogSource> TraceSources { get; private set; }
    }

    /// <summary>
    /// Writes log entries to the trace listeners of the configured sources named by their categories.
    /// </summary>
    public static class Logger
    {
        private static readonly Lazy<LogWriter> _Writer = new Lazy<LogWriter>(() =>
        {
            var section = (NameValueCollection)ConfigurationManager.GetSection("logSources") ?? new NameValueCollection();
            return new LogWriter(section.AllKeys.ToDictionary(
                name => name,
                name => new LogSource(name, section[name].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(typeName => (TraceListener)Activator.CreateInstance(Type.GetType(typeName.Trim(), true))))));
        });

        public static LogWriter Writer
        {
            get { return _Writer.Value; }
        }

        public static bool ShouldLog(LogEntry log)
        {
            return log.Categories.Any(Writer.TraceSources.ContainsKey);
        }

        public static void Write(LogEntry log)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}", log.TimeStamp, log.Severity, log.Message);
            foreach (var category in log.Categories)
            {
                LogSource source;
                if (!Writer.TraceSources.TryGetValue(category, out source))
                {
                    continue;
                }
                foreach (var listener in source.Listeners.ToArray())
                {
                    lock (listener)
                    {
                        listener.WriteLine(line);
                        listener.Flush();
                    }
                }
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    /// <summary>
    /// Runs an exception through a configured policy, whose post-handling action decides whether
    /// it is rethrown or replaced.
    /// </summary>
    public class ExceptionManager
    {
        private readonly NameValueCollection _Policies;

        public ExceptionManager()
        {
            _Policies = (NameValueCollection)ConfigurationManager.GetSection("exceptionPolicies") ?? new NameValueCollection();
        }

        public bool HandleException(Exception exceptionToHandle, string policyName, out Exception exceptionToThrow)
        {
            exceptionToThrow = null;
            var policy = _Policies[policyName];
            if (policy == null)
            {
                throw new ArgumentException("The exception policy '" + policyName + "' is not configured.", "policyName");
            }
            var parts = policy.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "None":
                    return false;
                case "NotifyRethrow":
                    return true;
                case "ThrowNewException":
                    exceptionToThrow = (Exception)Activator.CreateInstance(Type.GetType(parts[1].Trim(), true), exceptionToHandle.Message, exceptionToHandle);
                    return true;
                default:
                    throw new ConfigurationErrorsException("Unknown post-handling action '" + parts[0] + "' in policy '" + policyName + "'.");
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    public interface ICacheManager
    {
        object GetData(string key);
    }
}
