using Daltetec.Framework.Shared.Core;
using System.Diagnostics;
using System.Text;
using System.Xml;

namespace System.Xml.Linq
{
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        /// <summary>
        /// Returns the string representation of the Xml of this document using the specified
        /// encoding. The encoding is sinkhole into the Xml Declaration that it writes to the
        /// string also.
        /// </summary>
        /// <param name="document">The document to work against.</param>
        /// <param name="encoding">The instance of the System.Text.Encoding object to use to
        /// define the encoding of the Xml.</param>
        /// <returns>The string of the document in the right encoding.</returns>
        public static string ToEncodedString(this XDocument document, Encoding encoding, SaveOptions saveOptions)
        {
            // The writer is disposed before the builder is read, so everything Save wrote is
            // flushed into the builder first.
            var builder = new StringBuilder();
            using (var writer = new EncodedStringWriter(builder, encoding))
            {
                document.Save(writer, saveOptions);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Gets the Xml element value of this string or null if the string does not represent Xml.
        /// </summary>
        /// <param name="text">The string to be checked for Xml.</param>
        /// <returns>Returns the element if extracted.</returns>
        [DebuggerStepThrough]
        public static XElement ToXmlElement(this string text)
        {
            // Only XmlException maps to null. A null text still throws ArgumentNullException from
            // XElement.Parse, and that exception is not caught here.
            try
            {
                return XElement.Parse(text);
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
