using System.IO;
using System.Text;

namespace Daltetec.Framework.Shared.Core
{
    /// <summary>
    /// A StringWriter that reports the given encoding, so an XML declaration written through it
    /// names that encoding.
    /// </summary>
    public class EncodedStringWriter : StringWriter
    {
        private readonly Encoding _Encoding;

        public EncodedStringWriter(StringBuilder builder, Encoding encoding)
            : base(builder)
        {
            _Encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return _Encoding; }
        }
    }
}
