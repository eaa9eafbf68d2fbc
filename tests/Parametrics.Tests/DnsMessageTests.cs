using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using RAW_Protocols.DNS;
using Xunit;

namespace Tests
{
    public class DnsMessageTests
    {
        [Fact]
        public void MessageComesBackEqualThroughTheWireFormat()
        {
            var message = new Message { Opcode = MessageOperation.Update, QR = true };
            message.Questions.Add(new Question { Name = "_parametrics._tcp.local", Type = DnsType.ANY, Class = DnsClass.IN });
            message.Answers.Add(AddressRecord.Create("host.local", IPAddress.Parse("192.0.2.7")));
            message.Answers.Add(AddressRecord.Create("host.local", IPAddress.Parse("2001:db8::7")));
            message.AuthorityRecords.Add(new PTRRecord { Name = "_parametrics._tcp.local", DomainName = "Stage._parametrics._tcp.local" });
            message.AuthorityRecords.Add(new SRVRecord { Name = "Stage._parametrics._tcp.local", Port = 5000, Priority = 1, Weight = 2, Target = "host.local", TTL = TimeSpan.FromSeconds(15) });
            message.AdditionalRecords.Add(new TXTRecord { Name = "Stage._parametrics._tcp.local", Strings = { "IPSettings", "{\"Name\":\"Stage\"}" } });

            var read = new Message();
            read.Read(message.ToByteArray(), 0, message.ToByteArray().Length);

            Assert.Equal(MessageOperation.Update, read.Opcode);
            Assert.True(read.QR);
            var question = Assert.Single(read.Questions);
            Assert.Equal(("_parametrics._tcp.local", DnsType.ANY, DnsClass.IN), (question.Name.ToString(), question.Type, question.Class));
            Assert.Equal(message.Answers, read.Answers);
            Assert.IsType<AAAARecord>(read.Answers[1]);
            Assert.Equal(message.AuthorityRecords, read.AuthorityRecords);
            Assert.Equal(TimeSpan.FromSeconds(15), read.AuthorityRecords[1].TTL);
            Assert.Equal(message.AdditionalRecords, read.AdditionalRecords);
            Assert.Equal(new[] { "IPSettings", "{\"Name\":\"Stage\"}" }, ((TXTRecord)read.AdditionalRecords[0]).Strings);
        }

        private static int Label(List<byte> bytes, string label)
        {
            bytes.Add((byte)label.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(label));
            return bytes.Count - label.Length - 1;
        }

        private static void Pointer(List<byte> bytes, int offset) => bytes.AddRange(new[] { (byte)(0xC0 | offset >> 8), (byte)offset });

        private static void Record(List<byte> bytes, DnsType type, params byte[] data)
        {
            bytes.AddRange(new byte[] { 0, (byte)type, 0x80, 1, 0, 0, 0, 120, 0, (byte)data.Length });
            bytes.AddRange(data);
        }

        [Fact]
        public void CompressedNamesOfAResponseAreFollowed()
        {
            // a response as mDNS responders write it: names after the first are pointers to earlier ones
            var m = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 3, 0, 0, 0, 0 };
            int instance = Label(m, "Stage");
            Label(m, "_parametrics");
            Label(m, "_tcp");
            int local = Label(m, "local");
            m.Add(0);
            var srv = new List<byte> { 0, 0, 0, 0, 0x13, 0x88 };
            int host = m.Count + 10 + srv.Count;
            srv.AddRange(new byte[] { 4 }.Concat(Encoding.ASCII.GetBytes("host")));
            Pointer(srv, local);
            Record(m, DnsType.SRV, srv.ToArray());
            Pointer(m, instance);
            Record(m, DnsType.TXT, new byte[] { 10 }.Concat(Encoding.ASCII.GetBytes("IPSettings")).ToArray());
            Pointer(m, host);
            Record(m, DnsType.A, 192, 0, 2, 7);

            var message = new Message();
            message.Read(m.ToArray(), 0, m.Count);

            var read = message.Answers;
            Assert.Equal(3, read.Count);
            Assert.Equal("Stage._parametrics._tcp.local", read[0].Name.ToString());
            Assert.Equal(5000, ((SRVRecord)read[0]).Port);
            Assert.Equal("host.local", ((SRVRecord)read[0]).Target.ToString());
            Assert.Equal("Stage._parametrics._tcp.local", read[1].Name.ToString());
            Assert.Equal(new[] { "IPSettings" }, ((TXTRecord)read[1]).Strings);
            Assert.Equal("host.local", read[2].Name.ToString());
            Assert.Equal(IPAddress.Parse("192.0.2.7"), ((ARecord)read[2]).Address);
            Assert.Equal(TimeSpan.FromSeconds(120), read[2].TTL);
        }

        [Fact]
        public void MalformedMessagesThrowInsteadOfReadingOnOrLooping()
        {
            var header = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 0 };
            var loop = header.Concat(new byte[] { 0xC0, 12 }).ToArray(); // a name that points at itself
            Assert.Throws<System.IO.InvalidDataException>(() => new Message().Read(loop, 0, loop.Length));
            var cut = header.Concat(new byte[] { 5, (byte)'S', (byte)'t' }).ToArray();
            Assert.Throws<System.IO.EndOfStreamException>(() => new Message().Read(cut, 0, cut.Length));
        }

        [Fact]
        public void NamesCompareWithoutCaseSubdomainsAreStrictAndTextStringsShort()
        {
            Assert.True("Stage._parametrics._tcp.local" == (DomainName)"stage._Parametrics._TCP.local.");
            Assert.True(((DomainName)"Stage._parametrics._tcp.local").IsSubdomainOf("_parametrics._tcp.local"));
            Assert.False(((DomainName)"_parametrics._tcp.local").IsSubdomainOf("_parametrics._tcp.local"));
            Assert.False(((DomainName)"x_parametrics._tcp.local").IsSubdomainOf("_parametrics._tcp.local"));
            var message = new Message();
            message.Answers.Add(new TXTRecord { Name = "Stage.local", Strings = { new string('x', 256) } });
            Assert.Throws<ArgumentException>(() => message.ToByteArray());
        }
    }
}
