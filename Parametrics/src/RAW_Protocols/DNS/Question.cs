namespace RAW_Protocols.DNS;

/// <summary>Question of a DNS message.</summary>
public class Question : IWireSerialiser {
	public DomainName Name { get; set; }

	public DnsType Type { get; set; }

	public DnsClass Class { get; set; } = DnsClass.IN;

	public IWireSerialiser Read(WireReader reader) {
		Name = reader.ReadDomainName();
		Type = (DnsType)reader.ReadUInt16();
		Class = (DnsClass)reader.ReadUInt16();
		return this;
	}

	public void Write(WireWriter writer) {
		writer.WriteDomainName(Name);
		writer.WriteUInt16((ushort)Type);
		writer.WriteUInt16((ushort)Class);
	}
}
