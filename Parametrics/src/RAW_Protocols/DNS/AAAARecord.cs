namespace RAW_Protocols.DNS;

/// <summary>IPv6 address of a host.</summary>
public class AAAARecord : AddressRecord {
	public AAAARecord() {
		Type = DnsType.AAAA;
	}
}
