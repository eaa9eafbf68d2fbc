namespace RAW_Protocols.DNS;

/// <summary>Location of a service: the port on a target host (RFC 2782).</summary>
public class SRVRecord : ResourceRecord, TargetRecord {
	public SRVRecord() {
		Type = DnsType.SRV;
	}

	public ushort Priority { get; set; }

	public ushort Weight { get; set; }

	public ushort Port { get; set; }

	public DomainName Target { get; set; }

	protected override void ReadData(WireReader reader, int length) {
		Priority = reader.ReadUInt16();
		Weight = reader.ReadUInt16();
		Port = reader.ReadUInt16();
		Target = reader.ReadDomainName();
	}

	protected override void WriteData(WireWriter writer) {
		writer.WriteUInt16(Priority);
		writer.WriteUInt16(Weight);
		writer.WriteUInt16(Port);
		writer.WriteDomainName(Target);
	}
}
