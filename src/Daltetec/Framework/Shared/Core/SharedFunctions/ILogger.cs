using System; 
using System.Diagnostics; 

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{
    // ***********************************************************************
    /// <summary>
    /// Logs a message into the running logging configuration including time and other parameters.
    /// </summary>
    /// <remarks>
    /// MessageTypes are:
    /// <list type="bullet">
    /// <listheader>List of severities</listheader>
    /// <item>Critical (error)</item>
    /// <item>Error</item>
    /// <item>Warning</item>
    /// <item>Information</item>
    /// <item>Special</item>
    /// <item>Verbose</item>
    /// </list>
    /// <list type="bullet">
    /// <listheader>SchwerwertCodes are:</listheader>
    /// <item>Critical = 1  => Critical (error)</item>
    /// <item>Error    = 2  => Error</item>
    /// <item>Warn     = 4  => Warning</item>
    /// <item>Info     = 8  => Information</item>
    /// <item>Special  = 16 => Special</item>
    /// <item>Verbose  = 64 => Verbose</item>
    /// </list>
    /// <list type="bullet">
    /// <listheader> Messages can be filtered by:</listheader>
    /// <item>
    /// Severity   - logged according to the type
    /// </item>
    /// <item>
    /// Category   - refers to module classfication
    /// </item>
    /// <item>
    /// Role       - refers to the classification of the communication bridge
    ///  						   (e. g. Configuration, Server, Client, Container)
    /// </item>
    /// </list>
    /// </remarks>
    public interface ILogger 
    { 
        // ***********************************************************************
        /// <summary>
        /// Logs the specified message, if it is required considering the current logging configuration.
        /// </summary>
        /// <param name="severity">The severity of the entry refers to the current category. Critical traces will always be taken, but non-defined categories will reduce volume if not enabled via settings.</param>
        /// <param name="msg">The message string - parameters can be embedded using {0} references. See the String.Format doc on msdn.</param>
        /// <param name="parameters">Inserted parameters.</param>
        /// <product>$root$</product>
        void Write(TraceEventType severity, string msg, params object[] parameters);

    } 
} 
