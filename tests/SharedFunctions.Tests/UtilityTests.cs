/*
 * Exercises the shared-functions library through xUnit facts. The areas covered are stream and
 * file copying with and without hashing, binary serialization and deep copy, and a WCF operation
 * behaviour that swaps in its own data contract serializer. Further facts read configuration files
 * and service-model sections, and set configuration element properties by name. The rest check a
 * validator factory, typed cache reads and the trace output of a dashboard call. The small types
 * at the top supply a serializable data class, a service contract, a configuration element, a
 * validator and a dictionary-backed cache that the facts hand to the library.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;
using FluentValidation;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Xunit;

namespace SharedFunctions.Tests
{
    /// <summary>
    /// Poco carries both DataContract and Serializable so one instance can go through
    /// BinarySerializer and the data contract serializers. Its List lets the tests check that each
    /// copy gets its own list rather than sharing the original's.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Poco
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public List<int> Values { get; set; }
    }

    /// <summary>
    /// ITestService only gives ContractDescription.GetContract a single operation carrying the
    /// ProgressDataContractFormat attribute. The facts here read its operation description and do
    /// not host it.
    /// </summary>
    [ServiceContract]
    public interface ITestService
    {
        [OperationContract]
        [ProgressDataContractFormat]
        Poco Echo(Poco poco);
    }

    /// <summary>
    /// Each property is stored through the element's indexer under the lower-case name in its
    /// ConfigurationProperty attribute. Those names are what SetPropertyByName and
    /// GetAllConfigurationProperties work with below.
    /// </summary>
    public class TestElement : ConfigurationElement
    {
        [ConfigurationProperty("count")]
        public int Count { get { return (int)this["count"]; } set { this["count"] = value; } }

        [ConfigurationProperty("title")]
        public string Title { get { return (string)this["title"]; } set { this["title"] = value; } }

        /// <summary>
        /// Enabled is the one property with a default. The test expects setting it by name to throw
        /// InvalidOperationException, yet it is still listed as False.
        /// </summary>
        [ConfigurationProperty("enabled", DefaultValue = false)]
        public bool Enabled { get { return (bool)this["enabled"]; } set { this["enabled"] = value; } }
    }

    public class PocoValidator : AbstractValidator<Poco>
    {
        public PocoValidator()
        {
            // With this single rule, a Poco without a Name fails validation and one with any
            // non-empty Name passes, which is what the validator factory test checks.
            RuleFor(p => p.Name).NotEmpty();
        }
    }

    /// <summary>
    /// Answers GetData from the dictionary and returns null for absent keys, so the typed GetData
    /// extension can be tested without a real cache.
    /// </summary>
    internal class DictionaryCacheManager : Dictionary<string, object>, ICacheManager
    {
        public object GetData(string key) => TryGetValue(key, out var value) ? value : null;
    }

    public class HashHelperTests
    {
        /// <summary>
        /// 150000 bytes is far more than the 1000- and 4096-byte buffers used below, so copies must
        /// loop over many reads. The i*7%251 pattern varies the byte values, so a misplaced chunk
        /// would break the equality checks.
        /// </summary>
        private static readonly byte[] _Data = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7 % 251)).ToArray();

        /// <summary>
        /// Writes each hash byte as two lower-case hex digits, the form in which the Value of
        /// CopyHashed's result is compared.
        /// </summary>
        private static string Hex(byte[] hash) => string.Concat(hash.Select(b => b.ToString("x2")));

        [Fact]
        public void CopyHashedCopiesTheBytesAndGivesTheirDigest()
        {
            var source = Path.GetTempFileName();
            var target = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(source, _Data);
                var output = new MemoryStream();
                // The result is a pair whose Key is the number of bytes copied and whose Value is
                // the hex digest. Both are checked against the data's length and a direct SHA1,
                // and the output stream must hold an exact copy.
                var fromPath = HashHelper.CopyHashed(source, output, SHA1.Create(), new byte[HashHelper._FILE_BUFFER_SIZE]);
                Assert.Equal(_Data.Length, fromPath.Key);
                Assert.Equal(Hex(SHA1.Create().ComputeHash(_Data)), fromPath.Value);
                Assert.Equal(_Data, output.ToArray());

                // The stream-to-path overload takes the byte count explicitly; here it is the full
                // length, so target must end up equal to _Data.
                var toPath = HashHelper.CopyHashed(new MemoryStream(_Data), _Data.Length, target, SHA256.Create(), new byte[4096]);
                Assert.Equal(Hex(SHA256.Create().ComputeHash(_Data)), toPath.Value);
                Assert.Equal(_Data, File.ReadAllBytes(target));

                var abc = Encoding.ASCII.GetBytes("abc");
                // Known SHA-1 and SHA-256 digests of "abc" fix the hex format. A 2-byte buffer
                // forces a read of 2 then 1, and the short last chunk must still be hashed. The
                // target held 150000 bytes before, so ending with exactly 3 shows the file is
                // replaced, not overwritten at its start.
                Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashHelper.CopyHashed(new MemoryStream(abc), 3, target, SHA1.Create(), new byte[2]).Value);
                Assert.Equal(abc, File.ReadAllBytes(target));
                // With a 64-byte buffer all three bytes arrive in one read, and the copy goes to a
                // stream that is not checked.
                Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", HashHelper.CopyHashed(new MemoryStream(abc), 3, new MemoryStream(), SHA256.Create(), new byte[64]).Value);
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }

        [Fact]
        public void CopyCopiesBetweenPathsAndStreams()
        {
            var source = Path.GetTempFileName();
            var target = Path.GetTempFileName();
            var buffer = new byte[1000];
            try
            {
                File.WriteAllBytes(source, _Data);
                // All four Copy overloads share one 1000-byte buffer, so the 150000 bytes take 150
                // full reads.
                HashHelper.Copy(source, target, buffer);
                Assert.Equal(_Data, File.ReadAllBytes(target));
                var output = new MemoryStream();
                HashHelper.Copy(source, output, buffer);
                Assert.Equal(_Data, output.ToArray());
                // A count below the stream's length stops early. Only the first 100 bytes reach
                // the file, replacing what the previous copy left there, and 2500 below means two
                // full buffers plus 500.
                HashHelper.Copy(new MemoryStream(_Data), 100, target, buffer);
                Assert.Equal(_Data.Take(100), File.ReadAllBytes(target));
                output = new MemoryStream();
                HashHelper.Copy(new MemoryStream(_Data), 2500, output, buffer);
                Assert.Equal(_Data.Take(2500), output.ToArray());
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }

        [Fact]
        public void CopyingStopsAtTheEndOfTheInputAndCountsPastTwoGigabytes()
        {
            var buffer = new byte[HashHelper._FILE_BUFFER_SIZE];
            // Asking for one byte more than the stream holds must end in EndOfStreamException
            // instead of looping on zero-byte reads. Running it in Task.Run with a 5-second Wait
            // turns a hang into a failed assertion.
            Assert.True(Task.Run(() => Assert.Throws<EndOfStreamException>(() => HashHelper.Copy(new MemoryStream(_Data), _Data.Length + 1, new MemoryStream(), buffer))).Wait(5000));
            Assert.True(Task.Run(() => Assert.Throws<EndOfStreamException>(() => HashHelper.CopyHashed(new MemoryStream(_Data), _Data.Length + 1, new MemoryStream(), SHA1.Create(), buffer))).Wait(5000));
            // int.MaxValue + 100000 does not fit in an int, so the Position check shows the
            // remaining count was kept as a long. UnfilledStream never touches the buffer and
            // Stream.Null discards the output, which keeps over two gigabytes cheap to copy.
            var length = int.MaxValue + 100000L;
            var input = new UnfilledStream(length);
            Assert.True(Task.Run(() => HashHelper.Copy(input, length, Stream.Null, buffer)).Wait(30000));
            Assert.Equal(length, input.Position);
        }

        /// <summary>
        /// A read-only stream of the given length whose reads hand back as many bytes as asked,
        /// without filling the buffer.
        /// </summary>
        private class UnfilledStream : Stream
        {
            private readonly long _Length;
            private long _Position;

            public UnfilledStream(long length)
            {
                _Length = length;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Each read returns the smaller of the request and what remains. For example, with
                // 100 bytes left and a count of 4096 it returns 100, then 0.
                var read = (int)Math.Min(count, _Length - _Position);
                _Position += read;
                return read;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => _Length;
            /// <summary>
            /// Position can be read for the final assertion but not set.
            /// </summary>
            public override long Position { get => _Position; set => throw new NotSupportedException(); }
            public override void Flush() => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }

    public class SerializationTests
    {
        [Fact]
        public void SerializersRoundTripAndDeepCopyMakesASeparateCopy()
        {
            var poco = new Poco { Name = "poco", Values = new List<int> { 1, 2, 3 } };
            // Each of the three routes (plain round trip, compressed round trip and DeepCopy) must
            // give a new object with a new Values list but equal contents.
            var plain = (Poco)BinarySerializer.Deserialize(BinarySerializer.Serialize(poco));
            var compressed = (Poco)BinarySerializer.DecompressNDeserialize(BinarySerializer.CompressNSerialize(poco));
            var copy = (Poco)poco.DeepCopy();
            foreach (var result in new[] { plain, compressed, copy })
            {
                Assert.NotSame(poco, result);
                Assert.NotSame(poco.Values, result.Values);
                Assert.Equal("poco", result.Name);
                Assert.Equal(poco.Values, result.Values);
            }
        }

        [Fact]
        public void ProgressDataContractFormatReplacesTheSerializerBehaviourOnBothSides()
        {
            // Calling ApplyClientBehavior and ApplyDispatchBehavior directly, with null runtime
            // objects, is enough for the attribute to change the operation's behaviours.
            var operation = ContractDescription.GetContract(typeof(ITestService)).Operations.Single();
            var attribute = operation.Behaviors.Find<ProgressDataContractFormatAttribute>();
            attribute.ApplyClientBehavior(operation, null);
            attribute.ApplyDispatchBehavior(operation, null);
            // Finding the base behaviour type returns the progress subclass, and only one such
            // behaviour remains. This shows the standard one was replaced, not joined by a second.
            var behavior = Assert.IsType<ProgressDataContractSerializerOperationBehavior>(operation.Behaviors.Find<DataContractSerializerOperationBehavior>());
            Assert.Single(operation.Behaviors.OfType<DataContractSerializerOperationBehavior>());

            // The serializer made for Poco must write exactly the XML a plain
            // DataContractSerializer writes for the same root name and namespace, and read it
            // back.
            var serializer = behavior.CreateSerializer(typeof(Poco), "Poco", "urn:test", new List<Type>());
            Assert.IsType<ProgressDataContractSerializer>(serializer);
            var poco = new Poco { Name = "wcf", Values = new List<int> { 4 } };
            var written = new MemoryStream();
            serializer.WriteObject(written, poco);
            var expected = new MemoryStream();
            new DataContractSerializer(typeof(Poco), "Poco", "urn:test").WriteObject(expected, poco);
            Assert.Equal(Encoding.UTF8.GetString(expected.ToArray()), Encoding.UTF8.GetString(written.ToArray()));
            // Rewinding is needed because WriteObject left the stream at its end.
            written.Position = 0;
            Assert.Equal("wcf", ((Poco)serializer.ReadObject(written)).Name);
        }
    }

    public class ConfigurationTests
    {
        /// <summary>
        /// ServiceModel.config must sit beside the test assembly. It supplies the client endpoints,
        /// bindings and endpoint behaviours read below, and is a valid target for
        /// ChangeLocationOfAppConfig.
        /// </summary>
        private static string ServiceModelPath => Path.Combine(Path.GetDirectoryName(typeof(ConfigurationTests).Assembly.Location), "ServiceModel.config");

        [Fact]
        public void SettingsAndSectionsComeFromTheConfigurationFiles()
        {
            Assert.Equal("Hallo", ConfigurationHelper.GetAppSetting("Greeting"));
            Assert.Equal("Hallo", ConfigurationHelper.GetConfiguration().AppSettings.Settings["Greeting"].Value);
            Assert.NotNull(ConfigurationHelper.GetConfigurationSection<AppSettingsSection>("appSettings"));
            Assert.Equal("Hallo", ConfigurationHelper.GetConfigurationSectionInfo<string, AppSettingsSection>("appSettings", s => s.Settings["Greeting"].Value));
            // A missing section yields the default of the result type, 0 for int, rather than the
            // 1 the selector would give.
            Assert.Equal(0, ConfigurationHelper.GetConfigurationSectionInfo<int, AppSettingsSection>("missing", s => 1));
            Assert.Equal("Daltetec.Framework.Shared.Core.SharedFunctions", ConfigurationHelper.GetAssemblyAttribute<AssemblyTitleAttribute>(typeof(ConfigurationHelper).Assembly).Title);
            // The library assembly carries no AssemblyLocations attribute, so the lookup returns
            // null instead of throwing.
            Assert.Null(ConfigurationHelper.GetAssemblyAttribute<AssemblyLocationsAttribute>(typeof(ConfigurationHelper).Assembly));

            // A path to a file that does not exist is rejected with ArgumentException. The old
            // configuration file is restored afterwards so later facts read the usual settings.
            Assert.Throws<ArgumentException>(() => ConfigurationHelper.ChangeLocationOfAppConfig("missing.config"));
            var previous = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            ConfigurationHelper.ChangeLocationOfAppConfig(ServiceModelPath);
            ConfigurationHelper.ChangeLocationOfAppConfig(previous);
        }

        [Fact]
        public void ServiceModelSettingsMakeBindingsAndBehaviours()
        {
            var serviceModel = ConfigurationHelper.GetServiceModel(ConfigurationHelper.GetConfiguration(ServiceModelPath));
            // Both endpoints are found by name: "configured" resolves to a binding and a
            // behaviour, while for "unknown" ResolveBinding gives null and ApplyBehavior changes
            // nothing.
            var configured = serviceModel.Client.Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == "configured");
            var unknown = serviceModel.Client.Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == "unknown");

            // The binding comes back as a BasicHttpBinding named after its configuration, "small",
            // carrying its MaxReceivedMessageSize of 1234.
            var binding = Assert.IsType<BasicHttpBinding>(ConfigurationHelper.ResolveBinding(serviceModel, configured));
            Assert.Equal("small", binding.Name);
            Assert.Equal(1234, binding.MaxReceivedMessageSize);
            Assert.Null(ConfigurationHelper.ResolveBinding(serviceModel, unknown));

            var endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(ITestService)), binding, new EndpointAddress("http://localhost/service"));
            // ClientCredentials is added first so the next assertion shows what ApplyBehavior
            // leaves behind: a single ClientViaBehavior with the configured via address.
            endpoint.Behaviors.Add(new ClientCredentials());
            ConfigurationHelper.ApplyBehavior(serviceModel, endpoint, configured);
            Assert.Equal(new Uri("http://localhost/via"), Assert.IsType<ClientViaBehavior>(endpoint.Behaviors.Single()).Uri);
            // The unknown endpoint leaves the behaviours as they were, still one.
            ConfigurationHelper.ApplyBehavior(serviceModel, endpoint, unknown);
            Assert.Single(endpoint.Behaviors);

            var behaviorElement = serviceModel.Behaviors.EndpointBehaviors["via"];
            // For an extension the element has, the same instance is returned. For one it lacks, a
            // non-null element comes back while the collection still holds none.
            Assert.Same(behaviorElement[typeof(ClientViaElement)], ConfigurationHelper.GetBehaviorExtensionElement<ClientViaElement>(behaviorElement));
            Assert.NotNull(ConfigurationHelper.GetBehaviorExtensionElement<CallbackDebugElement>(behaviorElement));
            Assert.Null(behaviorElement[typeof(CallbackDebugElement)]);
        }

        [Fact]
        public void ConfigurationElementPropertiesAreReadAndSetByTheirNames()
        {
            var element = new TestElement();
            // "COUNT" setting count shows names match regardless of case, and "5" is converted to
            // the int 5. An unknown name returns false rather than throwing.
            Assert.True(element.SetPropertyByName("COUNT", "5"));
            Assert.True(element.SetPropertyByName("Title", "set"));
            Assert.Throws<InvalidOperationException>(() => element.SetPropertyByName("enabled", "true"));
            Assert.False(element.SetPropertyByName("unknown", "x"));
            Assert.Equal(5, element.Count);
            Assert.Equal("set", element.Title);
            // The listing gives name/value tuples in this order and includes enabled at its
            // default, since setting it failed.
            Assert.Equal(new[] { "count=5", "title=set", "enabled=False" }, element.GetAllConfigurationProperties().Select(p => p.Item1 + "=" + p.Item2));
        }
    }

    public class ServiceIntegrationTests
    {
        public ServiceIntegrationTests()
        {
            // Asserting the log in the constructor makes each fact in this class start with
            // TestEnvironment's log in place.
            Assert.NotNull(TestEnvironment.Log);
        }

        [Fact]
        public void UnityValidatorFactoryHandsOutTheRegisteredValidator()
        {
            TestThread.Run(() =>
            {
                // UnityValidatorFactory takes validators from the locator it is given, so the
                // PocoValidator registered here is the one it must hand back.
                var locator = ServiceLocatorFactory.CreateServiceLocator(false);
                locator.RegisterType<IValidator<Poco>, PocoValidator>();
                var validator = new UnityValidatorFactory(locator).GetValidator<Poco>();
                Assert.IsType<PocoValidator>(validator);
                Assert.False(validator.Validate(new Poco()).IsValid);
                Assert.True(validator.Validate(new Poco { Name = "valid" }).IsValid);
            });
        }

        [Fact]
        public void CacheGetDataGivesTheValueOnlyWhenItIsOfTheType()
        {
            // GetData<T> returns the value only when it is a T. The List under "list" comes back,
            // while the string under "text" and an absent key both give null.
            var cache = new DictionaryCacheManager { { "list", new List<int> { 1 } }, { "text", "text" } };
            Assert.Equal(new[] { 1 }, cache.GetData<List<int>>("list"));
            Assert.Null(cache.GetData<List<int>>("text"));
            Assert.Null(cache.GetData<List<int>>("missing"));
        }

        [Fact]
        public void OpenLinkClientDashboardReachesThePortal()
        {
            // The call is checked through trace output. Removing the recording listener in finally
            // keeps it out of later tests even when the call throws.
            var listener = new RecordingListener();
            Trace.Listeners.Add(listener);
            try
            {
                DorrinexOnlineHelper.OpenLinkClientDashboard(42);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // A recorded line ending in "client 42" ties the output to the id passed in.
            Assert.Contains(listener.Lines, l => l.EndsWith("client 42"));
        }
    }
}
