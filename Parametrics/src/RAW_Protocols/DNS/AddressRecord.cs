using System.Net;
using System.Net.Sockets;

namespace RAW_Protocols.DNS;

/// <summary>Resource record holding an IP address.</summary>
public class AddressRecord : ResourceRecord {
	public IPAddress Address { get; set; }

	public static AddressRecord Create(DomainName name, IPAddress address) {
		AddressRecord record = address.AddressFamily == AddressFamily.InterNetworkV6 ? new AAAARecord() : new ARecord();
		record.Name = name;
		record.Address = address;
		return record;
	}

	protected override void ReadData(WireReader reader, int length) {
		Address = new IPAddress(reader.ReadBytes(length));
	}

	protected override void WriteData(WireWriter writer) {
		writer.WriteBytes(Address.GetAddressBytes());
	}
}
