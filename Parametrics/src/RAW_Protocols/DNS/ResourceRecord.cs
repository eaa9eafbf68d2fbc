using System;
using System.ComponentModel;
using System.Linq;

namespace RAW_Protocols.DNS;

/// <summary>Resource record; a record of a type without a class of its own keeps its data as read.</summary>
public class ResourceRecord : IWireSerialiser, INotifyPropertyChanged {
	private byte[] _data = new byte[0];

	public DomainName Name { get; set; }

	public DnsType Type { get; set; }

	public DnsClass Class { get; set; } = DnsClass.IN;

	/// <summary>Time to live, whole seconds on the wire (RFC 6762 gives 120 seconds to host records).</summary>
	public TimeSpan TTL { get; set; } = TimeSpan.FromSeconds(120);

	public DateTime CreationTime { get; set; } = DateTime.Now;

	public string CanonicalName => Name?.ToString().ToLowerInvariant();

	public event PropertyChangedEventHandler PropertyChanged;

	protected void RaisePropertyChanged(string propertyName) {
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public IWireSerialiser Read(WireReader reader) {
		var name = reader.ReadDomainName();
		var type = (DnsType)reader.ReadUInt16();
		ResourceRecord record = type switch {
			DnsType.A => new ARecord(),
			DnsType.AAAA => new AAAARecord(),
			DnsType.PTR => new PTRRecord(),
			DnsType.SRV => new SRVRecord(),
			DnsType.TXT => new TXTRecord(),
			_ => new ResourceRecord(),
		};
		record.Name = name;
		record.Type = type;
		record.Class = (DnsClass)reader.ReadUInt16();
		record.TTL = TimeSpan.FromSeconds(reader.ReadUInt32());
		int length = reader.ReadUInt16();
		int end = reader.Position + length;
		record.ReadData(reader, length);
		reader.Position = end;
		return record;
	}

	public void Write(WireWriter writer) {
		writer.WriteDomainName(Name);
		writer.WriteUInt16((ushort)Type);
		writer.WriteUInt16((ushort)Class);
		writer.WriteUInt32((uint)TTL.TotalSeconds);
		var data = GetData();
		writer.WriteUInt16((ushort)data.Length);
		writer.WriteBytes(data);
	}

	protected virtual void ReadData(WireReader reader, int length) {
		_data = reader.ReadBytes(length);
	}

	protected virtual void WriteData(WireWriter writer) {
		writer.WriteBytes(_data);
	}

	private byte[] GetData() {
		var writer = new WireWriter();
		WriteData(writer);
		return writer.ToArray();
	}

	public override bool Equals(object obj) => obj is ResourceRecord other && Name == other.Name && Type == other.Type && GetData().SequenceEqual(other.GetData());

	public override int GetHashCode() => (Name?.GetHashCode() ?? 0) ^ (int)Type;
}
