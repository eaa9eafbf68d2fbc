namespace RAW_Protocols.DNS;

/// <summary>Pointer to another domain name (a service type to its instances).</summary>
public class PTRRecord : ResourceRecord {
	public PTRRecord() {
		Type = DnsType.PTR;
	}

	public DomainName DomainName { get; set; }

	protected override void ReadData(WireReader reader, int length) {
		DomainName = reader.ReadDomainName();
	}

	protected override void WriteData(WireWriter writer) {
		writer.WriteDomainName(DomainName);
	}
}
