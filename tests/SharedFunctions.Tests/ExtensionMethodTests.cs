/*
 * Tests general extension helpers: number and string conversions, string cutting and formatting,
 * weak-reference and flag helpers, dictionary and comparer helpers, property-name and XML helpers,
 * validity bits for each data member, and async result wrappers. FlagHolder gives ForceFlagChange
 * both a public field and a private property to switch. WideValid carries 34 data members, so its
 * validity bits fill more than one uint. Each test calls the helpers directly and checks their
 * return values or the exceptions they throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Xunit;

namespace SharedFunctions.Tests
{
    public class FlagHolder
    {
        public bool Visible;

        /// <summary>
        /// Private, so SwitchActive passes an expression over it from inside the class. The test
        /// checks that this behaves like the public field.
        /// </summary>
        private bool Active { get; set; }

        public bool IsActive => Active;

        public void SwitchActive(bool value) => this.ForceFlagChange(() => Active, value);
    }

    [DataContract]
    public class WideValid : IPartiallyValid
    {
        /// <summary>
        /// Every member counts as valid until it is cleared. After P01 and P34 are cleared, the
        /// list holds two uint words.
        /// </summary>
        public List<uint> ValidProperties { get; set; }

        [DataMember] public int P01 { get; set; }
        [DataMember] public int P02 { get; set; }
        [DataMember] public int P03 { get; set; }
        [DataMember] public int P04 { get; set; }
        [DataMember] public int P05 { get; set; }
        [DataMember] public int P06 { get; set; }
        [DataMember] public int P07 { get; set; }
        [DataMember] public int P08 { get; set; }
        [DataMember] public int P09 { get; set; }
        [DataMember] public int P10 { get; set; }
        [DataMember] public int P11 { get; set; }
        [DataMember] public int P12 { get; set; }
        [DataMember] public int P13 { get; set; }
        [DataMember] public int P14 { get; set; }
        [DataMember] public int P15 { get; set; }
        [DataMember] public int P16 { get; set; }
        [DataMember] public int P17 { get; set; }
        [DataMember] public int P18 { get; set; }
        [DataMember] public int P19 { get; set; }
        [DataMember] public int P20 { get; set; }
        [DataMember] public int P21 { get; set; }
        [DataMember] public int P22 { get; set; }
        [DataMember] public int P23 { get; set; }
        [DataMember] public int P24 { get; set; }
        [DataMember] public int P25 { get; set; }
        [DataMember] public int P26 { get; set; }
        [DataMember] public int P27 { get; set; }
        [DataMember] public int P28 { get; set; }
        [DataMember] public int P29 { get; set; }
        [DataMember] public int P30 { get; set; }
        [DataMember] public int P31 { get; set; }
        [DataMember] public int P32 { get; set; }
        [DataMember] public int P33 { get; set; }
        [DataMember] public int P34 { get; set; }
    }

    public class ExtensionMethodTests
    {
        public string Name { get; set; }

        [Fact]
        public void SystemConversionsMapNumbersToGuidsAndBack()
        {
            // Each number round-trips through ToInteger and ToLong, and null maps to Guid.Empty.
            // 2.5m gives the same GUID as 2, and nullable values map like their plain values.
            Assert.Equal(new Guid("00000001-0000-0000-0000-000000000000"), 1.ToGuid());
            Assert.Equal(123456, 123456.ToGuid().ToInteger());
            Assert.Equal(1L << 40, (1L << 40).ToGuid().ToLong());
            Assert.Equal(Guid.Empty, ((int?)null).ToGuid());
            Assert.Equal(Guid.Empty, ((long?)null).ToGuid());
            Assert.Equal(Guid.Empty, ((decimal?)null).ToGuid());
            Assert.Equal(2L.ToGuid(), 2.5m.ToGuid());
            Assert.Equal(7.ToGuid(), ((int?)7).ToGuid());
            Assert.Equal(7L.ToGuid(), ((decimal?)7m).ToGuid());
            // true and false map to 1 and 0, and any non-zero short or int counts as true. Parsing
            // a string falls back to 0 or to the given default. ToBool on a string accepts " TRUE
            // " but not "1".
            Assert.Equal(1, true.ToShort());
            Assert.Equal(0, false.ToShort());
            Assert.True(((short)2).ToBool());
            Assert.False(0.ToBool());
            Assert.Equal(12, "12".ToInt());
            Assert.Equal(0, "x".ToInt());
            Assert.Equal(7, "x".ToInt(7));
            Assert.True(" TRUE ".ToBool());
            Assert.False("1".ToBool());
        }

        [Fact]
        public void SystemStringHelpersCutFormatAndCheck()
        {
            Assert.True("b".In("a", "b"));
            Assert.False("c".In("a", "b"));
            // Characters not allowed in file names are replaced by the given string, or removed
            // when no string is given.
            Assert.Equal("a_b.txt", "a/b.txt".GetValidFileName("_"));
            Assert.Equal("ab.txt", "a/b.txt".GetValidFileName());
            // A null or unmatched end marker returns the rest of the string after the start
            // marker. A missing start marker gives null, and a null source throws.
            Assert.Equal("b", "a[b]c".SubStringBetweenStrings("[", "]"));
            Assert.Equal("b]c", "a[b]c".SubStringBetweenStrings("[", null));
            Assert.Equal("b]c", "a[b]c".SubStringBetweenStrings("[", ">"));
            Assert.Null("abc".SubStringBetweenStrings("[", "]"));
            Assert.Throws<ArgumentNullException>(() => ((string)null).SubStringBetweenStrings("[", "]"));
            // Expected results: keeping 3 and 2 characters of the 36-character string gives "012
            // [...] yz". A zero count keeps only the other end, without the marker. (2, 2) on the
            // 10-character string returns it whole, and null gives an empty string.
            Assert.Equal("012 [...] yz", "0123456789\tabcdefghijklmnopqrstuvwxyz".LoggingEllipsis(3, 2));
            Assert.Equal("012", "0123456789".LoggingEllipsis(3, 0));
            Assert.Equal("89", "0123456789".LoggingEllipsis(0, 2));
            Assert.Equal("0123456789", "0123456789".LoggingEllipsis(2, 2));
            Assert.Equal("", ((string)null).LoggingEllipsis(2, 2));
            // The given culture decides the decimal separator: German gives a comma, the invariant
            // culture a point.
            Assert.Equal("1,5", "{0:0.0}".FormatWith(new CultureInfo("de"), 1.5));
            Assert.Equal("1.5", "{0:0.0}".FormatWith(CultureInfo.InvariantCulture, 1.5));
            Assert.True(new Uri("http://localhost/service").IsLocalHost());
            Assert.True(new Uri("http://127.0.0.1/service").IsLocalHost());
            // A name under the reserved .invalid domain is not local.
            Assert.False(new Uri("http://no-such-host.invalid/service").IsLocalHost());
        }

        [Fact]
        public void SystemObjectHelpersReachTargetsAndForceFlags()
        {
            var target = new object();
            // GetTarget returns the target only when it has the requested type, and null for a
            // null reference. KeepAlive keeps target reachable through these checks.
            Assert.Same(target, new WeakReference(target).GetTarget<object>());
            Assert.Null(new WeakReference(target).GetTarget<string>());
            Assert.Null(((WeakReference)null).GetTarget<object>());
            GC.KeepAlive(target);

            var holder = new FlagHolder();
            // ForceFlagChange sets the flag named by the expression and throws
            // InvalidOperationException when the flag already holds that value. It works on the
            // public field and, through SwitchActive, on the private property.
            holder.ForceFlagChange(() => holder.Visible, true);
            Assert.True(holder.Visible);
            Assert.Throws<InvalidOperationException>(() => holder.ForceFlagChange(() => holder.Visible, true));
            holder.SwitchActive(true);
            Assert.True(holder.IsActive);
            Assert.Throws<InvalidOperationException>(() => holder.SwitchActive(true));
        }

        [Fact]
        public void CollectionAndLinqHelpers()
        {
            Assert.Equal(new[] { 5 }, 5.AsEnumerable());
            // IsFlag is true when the value's bits are all in the argument: Read is part of
            // ReadWrite, but Write is not part of Read.
            Assert.True(FileAccess.Read.IsFlag(FileAccess.ReadWrite));
            Assert.False(FileAccess.Write.IsFlag(FileAccess.Read));

            IDictionary<string, List<int>> dictionary = new Dictionary<string, List<int>>();
            // AddOrUpdate returns false when it adds a key and true when it replaces a value.
            // GetOrCreate returns the stored list, or stores a new empty list under the missing
            // key.
            Assert.False(dictionary.AddOrUpdate("a", new List<int> { 1 }));
            Assert.True(dictionary.AddOrUpdate("a", new List<int> { 2 }));
            Assert.Equal(new[] { 2 }, dictionary["a"]);
            Assert.Same(dictionary["a"], dictionary.GetOrCreate("a"));
            Assert.Empty(dictionary.GetOrCreate("b"));
            Assert.True(dictionary.ContainsKey("b"));

            // FuncComparer with y.CompareTo(x) reverses the order. FuncEqualityComparer treats "a"
            // and "A" as equal, and its hash uses the upper-cased string so that equal strings
            // share a hash, so Distinct keeps the first one, "a".
            Assert.Equal(new[] { 3, 2, 1 }, new[] { 2, 3, 1 }.OrderBy(i => i, new FuncComparer<int>((x, y) => y.CompareTo(x))));
            Assert.Equal(new[] { "a", "b" }, new[] { "a", "A", "b" }.Distinct(new FuncEqualityComparer<string>((x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase), s => s.ToUpperInvariant().GetHashCode())));
        }

        [Fact]
        public void PropertyAndXmlHelpers()
        {
            // Compares the event's property name with the member named in the expression, here
            // this class's Name property.
            Assert.True(new PropertyChangedEventArgs("Name").IsChangedProperty(() => Name));
            Assert.False(new PropertyChangedEventArgs("Other").IsChangedProperty(() => Name));

            var document = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("root", new XElement("child")));
            // The written declaration takes its encoding from the Encoding passed in, not from the
            // XDeclaration. DisableFormatting keeps the output on one line.
            Assert.Contains("encoding=\"utf-16\"", document.ToEncodedString(Encoding.Unicode, SaveOptions.DisableFormatting));
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", document.ToEncodedString(Encoding.UTF8, SaveOptions.DisableFormatting));
            Assert.EndsWith("<root><child /></root>", document.ToEncodedString(Encoding.UTF8, SaveOptions.DisableFormatting));
            Assert.Equal("child", "<root><child/></root>".ToXmlElement().Elements().Single().Name.LocalName);
            // Text that is not XML gives null instead of throwing.
            Assert.Null("not xml".ToXmlElement());
        }

        [Fact]
        public void PartiallyValidKeepsOneBitPerDataMember()
        {
            var poco = new WideValid();
            // Members start out valid. After P34 and P01 are cleared, the list holds the two
            // expected words, and other members stay valid.
            Assert.True(poco.GetIsValid(() => poco.P34));
            poco.SetIsValid(() => poco.P34, false);
            poco.SetIsValid(() => poco.P01, false);
            Assert.Equal(2, poco.ValidProperties.Count);
            Assert.False(poco.GetIsValid(() => poco.P34));
            Assert.False(poco.GetIsValid(() => poco.P01));
            Assert.True(poco.GetIsValid(() => poco.P33));
            Assert.Equal(new uint[] { 1, 2 }, poco.ValidProperties);
            poco.SetIsValid(() => poco.P34, true);
            Assert.True(poco.GetIsValid(() => poco.P34));
            // ValidProperties has no DataMember attribute and is expected to count as valid.
            Assert.True(poco.GetIsValid(() => poco.ValidProperties));
        }

        [Fact]
        public void AsyncResultWrapperAndCompletedArgsForwardTheirResults()
        {
            var task = Task.FromResult(1);
            // The wrapper reports its own target and state, but takes completion, the synchronous
            // flag and the wait handle from WrappedResult.
            var wrapper = new AsyncResultWrapper<string>("target", "state") { WrappedResult = task };
            Assert.Equal("target", wrapper.Target);
            Assert.Equal("state", wrapper.AsyncState);
            Assert.True(wrapper.IsCompleted);
            Assert.Equal(((IAsyncResult)task).CompletedSynchronously, wrapper.CompletedSynchronously);
            Assert.Same(((IAsyncResult)task).AsyncWaitHandle, wrapper.AsyncWaitHandle);

            // Result is returned only when there is no error and no cancellation. Cancellation
            // throws InvalidOperationException, and an error is thrown wrapped in a
            // TargetInvocationException.
            Assert.Equal(3, new AsyncCompletedEventArgs<int>(3, null, false, null).Result);
            Assert.Throws<InvalidOperationException>(() => new AsyncCompletedEventArgs<int>(3, null, true, null).Result);
            var error = new FormatException();
            Assert.Same(error, Assert.Throws<System.Reflection.TargetInvocationException>(() => new AsyncCompletedEventArgs<int>(3, error, false, null).Result).InnerException);
        }
    }
}
