using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using RAW_Protocols.DNS;
using RAW_Protocols.MDNS;
using Xunit;

namespace Tests
{
    // Multicast on the namespace of tests/run.sh; MDNSAddress keeps its records in static state, so its tests run one after another.
    public class MdnsAddressTests
    {
        private const string Service = "_parametrics._tcp.local";

        // The records change on the socket thread while the test reads them: a read that meets a change is tried again
        private static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!Try(condition))
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        private static bool Try(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private static (SRVRecord, TXTRecord) Publish(string instance, ushort port)
        {
            var srv = new SRVRecord { Name = instance + "." + Service, Port = port, Target = instance + "-host.local" };
            var txt = new TXTRecord { Name = instance + "." + Service, Strings = { "IPSettings", "{\"Name\":\"" + instance + "\"}" } };
            MDNSAddress.AuthorityRecords.Add(AddressRecord.Create(instance + "-host.local", IPAddress.Parse("192.0.2.7")));
            MDNSAddress.AuthorityRecords.Add(srv);
            MDNSAddress.AuthorityRecords.Add(txt);
            return (srv, txt);
        }

        [Fact]
        public void DiscoveryListsPublishedRecordsAndTellsOfAChangedText()
        {
            using (var address = new MDNSAddress(Service, DnsType.ANY))
            {
                var changed = new BlockingCollection<TXTRecord>();
                address.AvailableRecords.CollectionItemChanged += (sender, e) => changed.Add((TXTRecord)sender);
                var (_, txt) = Publish("Discovered", 5001);

                WaitFor(() => address.AvailableRecords.OfType<SRVRecord>().Any(r => r.Name == "Discovered." + Service && r.Port == 5001), "the SRV");
                WaitFor(() => address.AvailableRecords.OfType<TXTRecord>().Any(r => r.Name == "Discovered." + Service), "the TXT");
                Assert.Contains("Discovered", address.AvailableValue);

                // a later announcement of other strings changes the known TXT (MDNSAddress answers its own refresh query)
                txt.Strings = new[] { "IPSettings", "{\"Name\":\"Renamed\"}" }.ToList();
                Assert.True(changed.TryTake(out var record, 20000), "no CollectionItemChanged");
                Assert.Equal(txt.Strings, record.Strings);
                Assert.Contains(record, address.AvailableRecords);
            }
        }

        [Fact]
        public void ValueOfAnInstanceResolvesToTheAddressAndPortOfItsRecords()
        {
            using (var address = new MDNSAddress(Service, DnsType.SRV))
            {
                Publish("Resolved", 5002);
                WaitFor(() => address.AvailableValue.Contains("Resolved"), "the instance");
                address.Value = "Resolved";
                WaitFor(() => address.IPAddress != null, "its address");
                Assert.Equal(IPAddress.Parse("192.0.2.7"), address.IPAddress);
                Assert.Equal((ushort)5002, address.Port);
            }
        }

        [Fact]
        public void TextOfAnAddressGivenByItsIpParsesBackToItsAddressAndPort()
        {
            using (var address = new MDNSAddress(Service, DnsType.SRV) { Value = "192.0.2.9:5004" })
            using (var parsed = MDNSAddress.Parse(address.ToString()))
            {
                Assert.Equal(IPAddress.Parse("192.0.2.9"), parsed.IPAddress);
                Assert.Equal((ushort)5004, parsed.Port);
            }
        }

        [Fact]
        public void PointersOfInstancesThatShareAServiceNameAreCachedOnceEach()
        {
            const string shared = "_shared._tcp.local";
            using (var watcher = new MDNSAddress("_tcp.local", DnsType.PTR))
            {
                MDNSAddress.AuthorityRecords.Add(new PTRRecord { Name = shared, DomainName = "A." + shared });
                MDNSAddress.AuthorityRecords.Add(new PTRRecord { Name = shared, DomainName = "B." + shared }); // A is announced again
                MDNSAddress.AuthorityRecords.Add(new PTRRecord { Name = shared, DomainName = "C." + shared }); // A and B again
                WaitFor(() => watcher.AvailableRecords.OfType<PTRRecord>().Count(r => r.Name == shared) == 3, "the three pointers");
            }
            using (var later = new MDNSAddress("_tcp.local", DnsType.PTR))
                Assert.Equal(3, later.AvailableRecords.OfType<PTRRecord>().Count(r => r.Name == shared));
        }

        [Fact]
        public void LocalNameFirstSetWhileRecordsArePublishedGetsAnAddressRecord()
        {
            Publish("Named", 5004);
            MDNSAddress.LocalDNSName = "tests-host.local";
            Assert.Contains(MDNSAddress.AuthorityRecords, r => r is AddressRecord && r.CanonicalName == "tests-host.local");
        }

        [Fact]
        public void NetworkInterfaceSplitsOctetsAndItsApplyReachesTheServerOfThatName()
        {
            var settings = JObject.Parse("{\"name\":\"Ethernet 2\",\"ip\":[\"192.0.2.7\"],\"mask\":[\"255.255.255.0\"],\"gateway\":[\"192.0.2.1\"],\"dns\":[\"192.0.2.53\",\"192.0.2.54\"],\"OperationalStatus\":\"Up\"}");
            var networkInterface = new Parametrics2.NetworkInterface("applied." + Service, settings);
            Assert.Equal("Ethernet 2", networkInterface.Name);
            Assert.Equal(new[] { "192", "0", "2", "7" }, networkInterface.IpAddress);
            Assert.Equal(new[] { "255", "255", "255", "0" }, networkInterface.Mask);
            Assert.Equal(new[] { "192", "0", "2", "1" }, networkInterface.Gateway);
            Assert.Equal(new[] { "192", "0", "2", "53" }, networkInterface.Dns);
            Assert.Equal(new[] { "192", "0", "2", "54" }, networkInterface.AlternateDns);

            var requests = new BlockingCollection<ResourceRecord>();
            MDNSAddress.AdditionalRecordReceivedEventHandler handler = requests.Add;
            MDNSAddress.AdditionalRecordReceived += handler;
            try
            {
                Publish("Applied", 5003);
                networkInterface.Apply("255.255.0.0", "192.0.2.8", "null", "null", "null");
                // this process's own TXT can come back first in an announcement or answer: only the request counts
                ResourceRecord request;
                do
                    Assert.True(requests.TryTake(out request, 20000), "no request arrived");
                while (!(request is TXTRecord text && text.Strings.FirstOrDefault() == "ChangeIPSettingsRequest"));
                Assert.Equal("applied." + Service, request.CanonicalName);
                Assert.Equal(new[] { "ChangeIPSettingsRequest", "name=Ethernet 2", "192.0.2.8", "255.255.0.0", "null", "null", "null" }, ((TXTRecord)request).Strings);
            }
            finally
            {
                MDNSAddress.AdditionalRecordReceived -= handler;
            }
        }
    }
}
