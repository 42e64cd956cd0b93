/*
 * Declares two serializable exception types. The first is a general failure in business code. The
 * second is a subclass that reports an assembly whose full name differs from the one the
 * application referenced. The subclass keeps the assembly name and both full names as read-only
 * properties and builds its message from them through a format string in a string table. It writes
 * those values to SerializationInfo and reads them back under matching keys, so they survive
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// An exception indicating something unexpected and bad has happened within our business code.
    /// </summary>
    [Serializable]
    public class DaltetecException : Exception
    {
        public DaltetecException() : base() { }

        public DaltetecException(string message) : base(message) { }

        public DaltetecException(string message, Exception innerException) : base(message, innerException) { }

        protected DaltetecException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An exception indicating that an assembly is not the same version since the application was built
    /// </summary>
    [Serializable]
    public class DaltetecIncompatibleAssemblyException : DaltetecException
    {
        public string AssemblyName { get; private set; }
        public string AssemblyFullNameReference { get; private set; }
        public string AssemblyFullNameFound { get; private set; }

        /// <summary>
        /// Base data is written first, then the three keys. These keys must match the ones the
        /// serialization constructor reads, because GetString throws when a key is absent.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("AssemblyName", AssemblyName);
            info.AddValue("AssemblyFullNameReference", AssemblyFullNameReference);
            info.AddValue("AssemblyFullNameFound", AssemblyFullNameFound);
        }

        /// <summary>
        /// The message comes from a static helper because base constructor arguments are evaluated
        /// before this instance's properties can be set.
        /// </summary>
        public DaltetecIncompatibleAssemblyException(string assemblyName, string assemblyFullNameReference, string assemblyFullNameFound)
            : base(CreateMessage(assemblyName, assemblyFullNameReference, assemblyFullNameFound))
        {
            AssemblyName = assemblyName;
            AssemblyFullNameReference = assemblyFullNameReference;
            AssemblyFullNameFound = assemblyFullNameFound;
        }

        /// <summary>
        /// Runs after the base class restores the message and inner exception, then reads back the
        /// three values that GetObjectData stored.
        /// </summary>
        protected DaltetecIncompatibleAssemblyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            AssemblyName = info.GetString("AssemblyName");
            AssemblyFullNameReference = info.GetString("AssemblyFullNameReference");
            AssemblyFullNameFound = info.GetString("AssemblyFullNameFound");
        }

        /// <summary>
        /// Same as the three-argument constructor, but also keeps the exception that led to the
        /// mismatch.
        /// </summary>
        public DaltetecIncompatibleAssemblyException(string assemblyName, string assemblyFullNameReference, string assemblyFullNameFound, Exception inner)
            : base(CreateMessage(assemblyName, assemblyFullNameReference, assemblyFullNameFound), inner)
        {
            AssemblyName = assemblyName;
            AssemblyFullNameReference = assemblyFullNameReference;
            AssemblyFullNameFound = assemblyFullNameFound;
        }

        /// <summary>
        /// The arguments fill placeholders {0}, {1} and {2} in that order: the assembly name, the
        /// referenced full name, then the full name actually found.
        /// </summary>
        private static string CreateMessage(string assemblyName, string assemblyFullNameReference, string assemblyFullNameFound)
        {
            return string.Format(ExceptionStringTable.DaltetecIncompatibleAssemblyExceptionMessage, assemblyName, assemblyFullNameReference, assemblyFullNameFound);
        }
    }
}
