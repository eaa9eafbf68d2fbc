namespace RAW_Protocols.DNS;

/// <summary>IPv4 address of a host.</summary>
public class ARecord : AddressRecord {
	public ARecord() {
		Type = DnsType.A;
	}
}
