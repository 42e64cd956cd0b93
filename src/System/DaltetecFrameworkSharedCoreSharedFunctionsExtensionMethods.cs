namespace System
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.Serialization;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    using Microsoft.Practices.Composite;
    using Microsoft.Practices.ServiceLocation;

    using Daltetec.Framework.Shared.Core.SharedFunctions;

    /// <summary>
    /// General extensions for System types: reflection, conversions, strings, URIs and exception
    /// unwrapping.
    /// </summary>
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        /// <summary>
        /// Setzt einen (auch privaten) Flag über seine Property oder sein Feld auf den Zielwert.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="propertyExpression"></param>
        /// <param name="targetValue"></param>
        /// <remarks>Aufruf als Extension-Method</remarks>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static void ForceFlagChange(this object instance, Expression<Func<bool>> propertyExpression, bool targetValue)
        {
            // The lambda must be a member access, such as () => x.Flag. Anything else gives null
            // here and a NullReferenceException on the next line.
            var memberExpression = propertyExpression.Body as MemberExpression;

            var propInfo = memberExpression.Member as PropertyInfo;
            var fieldInfo = (memberExpression.Member as FieldInfo);

            bool currentValue;
            if (propInfo == null)
            {
                currentValue = (bool)fieldInfo.GetValue(instance);
            }
            else
            {
                // Passing true allows non-public getters. A property without a getter or setter
                // makes the Invoke calls throw.
                currentValue = (bool)propInfo.GetGetMethod(true).Invoke(instance, null);
            }

            // The flag must actually change. Setting it to the value it already holds is treated
            // as an invalid state transition and throws.
            if (currentValue == targetValue)
                throw new InvalidOperationException("Der Wert des Flags " + memberExpression.Member.Name + " ist im aktuellen Zustand ungültig.");


            if (propInfo == null)
                fieldInfo.SetValue(instance, targetValue);
            else
                propInfo.GetSetMethod(true).Invoke(instance, new object[] { targetValue });
        }

        /// <summary>
        /// Konvertiert eine Guid in einen Integer-Wert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToInteger(this Guid value)
        {
            // Uses only the first 4 of the 16 GUID bytes. This round-trips only with ToGuid(int),
            // whose remaining bytes are zero, so other GUIDs collide.
            return BitConverter.ToInt32(value.ToByteArray(), 0);
        }

        /// <summary>
        /// Konvertiert eine Guid in einen Long-Wert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long ToLong(this Guid value)
        {
            return BitConverter.ToInt64(value.ToByteArray(), 0);
        }

        /// <summary>
        /// Konvertiert einen Integer-Wert in eine Guid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static Guid ToGuid(this int value)
        {
            var bytes = new byte[16];
            // The int's little-endian bytes fill the start of the array and the other 12 stay
            // zero. For example, 1 gives 00000001-0000-0000-0000-000000000000.
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            return new Guid(bytes);
        }

        /// <summary>
        /// Konvertiert einen Integer-Wert in eine Guid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Guid ToGuid(this int? value)
        {
            return !value.HasValue ? Guid.Empty : value.Value.ToGuid();
        }

        /// <summary>
        /// Konvertiert einen Decimal-Wert in eine Guid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Guid ToGuid(this decimal? value)
        {
            return !value.HasValue ? Guid.Empty : value.Value.ToGuid();
        }

        /// <summary>
        /// Konvertiert einen Decimal-Wert in eine Guid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Guid ToGuid(this decimal value)
        {
            // Convert.ToInt64 rounds to nearest even, so 2.5m and 2m give the same GUID. Values
            // outside the long range throw OverflowException.
            return Convert.ToInt64(value).ToGuid();
        }

        /// <summary>
        /// Konvertiert einen Long-Wert in eine Guid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Guid ToGuid(this long? value)
        {
            return !value.HasValue ? Guid.Empty : value.Value.ToGuid();
        }

        /// <summary>
        /// Konvertiert einen Long-Wert in eine Guid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Guid ToGuid(this long value)
        {
            var bytes = new byte[16];
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            return new Guid(bytes);
        }

        /// <summary>
        /// Konvertiert einen Bool-Wert in einen Short-Wert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static short ToShort(this bool value)
        {
            return BoolToShort(value);
        }

        /// <summary>
        /// Konvertiert einen Short-Wert in einen Bool-Wert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToBool(this short value)
        {
            return IntToBool(value);
        }

        /// <summary>
        /// Konvertiert einen String in einen Integer-Wert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToInt(this string value)
        {
            return StringToInt(value);
        }

        /// <summary>
        /// Konvertiert einen String in einen Integer-Wert, mit Vorgabewert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToInt(this string value, int def)
        {
            return StringToInt(value, def);
        }

        /// <summary>
        /// Konvertiert einen Integer-Wert in einen Bool-Wert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToBool(this int value)
        {
            return IntToBool(value);
        }

        /// <summary>
        /// Konvertiert einen String in einen Bool-Wert
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToBool(this string value)
        {
            Boolean result = false;
            // Only "true"/"false" (case-insensitive, whitespace trimmed) parse. Null, "1" or "yes"
            // yield false.
            return Boolean.TryParse(value, out result) && result;
        }

        private static short BoolToShort(bool val)
        {
            if (val)
                return 1;
            return 0;
        }

        private static bool IntToBool(int val)
        {
            if (val == 0)
                return false;
            return true;
        }

        private static int StringToInt(string val)
        {
            return StringToInt(val, 0);
        }

        private static int StringToInt(string val, int def)
        {
            int result = def;
            // TryParse overwrites result with 0 on failure, so the default has to be reassigned.
            // Null also falls back to def.
            if (!Int32.TryParse(val, out result))
                result = def;
            return result;
        }

       /// <summary>
       /// Schnelle Möglichkeit, ein Objekt per Deep-Copy (Serialisierung/Deserialisierung) zu kopieren.
       /// </summary>
       /// <remarks>Die serialisierbare Klasse muss mit DataContract gekennzeichnet sein</remarks>
       /// <param name="objectToCopy"></param>
       /// <returns>Das erzeugte Objekt</returns>
        public static object DeepCopy(this object objectToCopy)
        {
            object copiedObject;
            // Round-trips through the serializer chosen by CoreHelper. objectToCopy must not be
            // null, and the copy has the serializer's fidelity, not a memberwise clone.
            var serializer = CoreHelper.CreateXmlObjectSerializer(objectToCopy.GetType());
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, objectToCopy);
                // The stream must be rewound, or ReadObject would start at the end and fail.
                ms.Position = 0;
                copiedObject = serializer.ReadObject(ms);
            }
            return copiedObject;
        }

        /// <summary>
        /// Prueft ob ein Wert in einer bestimmten Liste entahalten ist. 
        /// </summary>
        /// <param name="str">
        /// Der String in dem gesucht werden soll.
        /// </param>
        /// <param name="stringParam">
        /// Parameter-Array durch Komma getrennt.
        /// </param>
        /// <returns>
        /// True wenn der String in der Liste gefunden wurde.
        /// </returns>
        /// <example>
        ///  bool result = "String".In(stringParam);
        /// </example>
        public static bool In(this string str, params string[] stringParam)
        {
            // Uses ordinal equality. A null str matches a null entry, and a null array throws.
            foreach (var param in stringParam)
            {
                if (str == param)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Prueft einen Dateinamen auf ungueltige Zeichen und ersetzt diese durch
        /// eine Ersetzungszeichenfolge.
        /// </summary>
        /// <param name="str">
        /// Dateiname.
        /// </param>
        /// <param name="replaceString">
        /// Ersetzungszeichenfolge.
        /// </param>
        /// <returns>
        /// Bereinigter Dateiname.
        /// </returns>
        /// <example>
        ///  string validFileName = "Trenner.*.txt".GetValidFileName("_");
        /// </example>
        public static string GetValidFileName(this string str, string replaceString)
        {
            // Replaces each invalid character one by one. An empty replaceString deletes them, so
            // "a*b.txt" becomes "ab.txt".
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                str = str.Replace(invalidChar.ToString(), replaceString);
            }

            return str;
        }

        /// <summary>
        /// Prueft einen Dateinamen auf ungueltige Zeichen und ersetzt diese durch
        /// eine leere Zeichenkette.
        /// </summary>
        /// <param name="str">
        /// Dateiname.
        /// </param>
        /// <returns>
        /// Bereinigter Dateiname.
        /// </returns>
        /// <example>
        ///  string validFileName = "Trenner.*.txt".GetValidFileName();
        /// </example>
        public static string GetValidFileName(this string str)
        {
            return str.GetValidFileName(string.Empty);
        }

        public static T GetTarget<T>(this WeakReference weakReference) where T : class
        {
            // Target is read after IsAlive, so a collection in between still yields null rather
            // than a stale object.
            if (weakReference != null && weakReference.IsAlive)
                return weakReference.Target as T;

            return null;
        }

        /// <summary>
        /// Wird benötigt für {Formatiere mit der CurrentUICulture}, da der XAML-Parser die CurrentUICulture
        /// verwendet, die ist aber für LoggingBlock entsprechend angepasst. Offensichtlich gibt es aber derzeit
        /// keinen Weg das "FormatWith" immer mit der aktuellen UI-Culture auszuführen.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static string FormatWith(this string format, params object[] values)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, format, values);
        }

        [DebuggerStepThrough]
        public static string FormatWith(this string format, IFormatProvider formatProvider, params object[] values)
        {
            return string.Format(formatProvider, format, values);
        }

        /// <summary>
        /// Check if the string is null or empty
        /// </summary>
        /// <param name="value">Text for evaluate</param>
        /// <returns>Result of evaluate</returns>
        [DebuggerStepThrough]
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Find if a URI is mapped to the local host.
        /// </summary>
        /// <param name="input">URI to check</param>
        /// <returns>True if local host name</returns>
        public static bool IsLocalHost(this Uri input)
        {
            // see https://stackoverflow.com/a/2227965

            System.Net.IPAddress[] hostAddresses;
            try
            {
                hostAddresses = System.Net.Dns.GetHostAddresses(input.Host);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }

            // Resolves the machine's own name on every call. Both DNS lookups can block, and only
            // the first one is guarded.
            System.Net.IPAddress[] localAddresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
            return hostAddresses.Any(hostAddress => System.Net.IPAddress.IsLoopback(hostAddress) || localAddresses.Contains(hostAddress));
        }

        /// <summary>
        /// Zeichenkette berechnen, die zwischen startString und endString liegt
        /// </summary>
        /// <param name="strToCut">Eingabe-Zeichenkette</param>
        /// <param name="startString">Startendgrenze-String</param>
        /// <param name="endString">Endgrenze-String</param>
        /// <returns>kalkulierte Zeichenkette</returns>
        public static string SubStringBetweenStrings(this string strToCut, string startString, string endString)
        {
            if (strToCut == null)
                throw new ArgumentNullException("Parameter strToCut must not be null");

            if (startString == null)
                throw new ArgumentNullException("Parameter startString must not be null");

            string tmpStr = null;

            //linken Stringteil abschneiden
            int indexStart = strToCut.IndexOf(startString);

            //prüfen, ob der Offsetstring überhaupt im String
            if (indexStart != -1)
            {
                // The search starts after the start marker. If endString is missing or not found,
                // the rest of the string is returned. For ("a[b]c", "[", "]") this gives "b".
                indexStart += startString.Length;
                int indexEnd = -1;

                //prüfen, ob rechter Offsetstring angegeben und im Kandidatenstring enthalten
                if (endString != null && indexStart <= strToCut.Length)
                    indexEnd = strToCut.IndexOf(endString, indexStart);

                // nochmal pruefen, ob gefunden oder nicht angegeben
                if (indexEnd == -1)
                    indexEnd = strToCut.Length;

                //Länge des Teilstrings
                int length = indexEnd - indexStart;

                // Returns null only when startString is absent. An empty startString matches at 0.
                tmpStr = strToCut.Substring(indexStart, length);
            }

            return tmpStr;
        }

        /// <summary>
        /// Loggenkürzung
        /// </summary>
        /// <param name="strToCut"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static string LoggingEllipsis(this string strToCut, int start, int end)
        {
            if (String.IsNullOrEmpty(strToCut))
                return string.Empty;

            if (start < 0)
                start = 0;
            if (end < 0)
                end = 0;

            string illipsis = " [...] ";

            // Newlines and tabs are removed before measuring, so the lengths apply to the cleaned
            // text.
            strToCut = strToCut.Replace(Environment.NewLine, "").Replace("\t", "").Trim();

            // A zero end keeps only the first start characters, and a zero start keeps only the
            // last end characters. If both are 0, the result is empty.
            if (end == 0)
                return strToCut.Substring(0, Math.Min(strToCut.Length, start));
            if (start == 0)
                return strToCut.Substring(Math.Max(0, strToCut.Length - end), Math.Min(strToCut.Length, end));

            // Shortening would not save anything here. With start 10, end 10 and the 7-character
            // marker, texts up to 27 characters stay whole.
            if (strToCut.Length <= start + illipsis.Length + end)
                return strToCut;

            return strToCut.Substring(0, start) + illipsis + strToCut.Substring(strToCut.Length - end, end);
        }

        /// <summary>
        /// Unwraps down to the exception that carries the information. It follows
        /// TargetInvocationException, registered framework wrappers, and single-element
        /// AggregateExceptions, recursively.
        /// </summary>
        public static Exception ExtendedFlatten(this Exception exception)
        {
            var tie = exception as TargetInvocationException;
            if (tie != null  && tie.InnerException != null)
            {
                return tie.InnerException.ExtendedFlatten();
            }

            // Ist die Exception ein registrierter Framework-Exception-Typ?
            if (exception.InnerException != null && exception.GetType().IsFrameworkExceptionRegistered())
            {
                return exception.InnerException.ExtendedFlatten();
            }

            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                aggregateException = aggregateException.Flatten();
                // An aggregate holding several exceptions is returned as it is, flattened one
                // level only in that the Flatten result is discarded.
                if (aggregateException.InnerExceptions.Count == 1)
                    return aggregateException.InnerExceptions[0].ExtendedFlatten();
            }

            return exception;
        }

        /// <summary>
        /// Invokes the delegate with the arguments; a null delegate does nothing. An exception of
        /// the invoked method is rethrown as it is.
        /// </summary>
        public static void SafeInvoke(this Delegate handler, params object[] args)
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                handler.DynamicInvoke(args);
            }
            catch (TargetInvocationException tie) when (tie.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
            }
        }
    }
}
