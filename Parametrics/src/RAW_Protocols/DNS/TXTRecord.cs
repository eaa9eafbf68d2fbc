using System.Collections.Generic;

namespace RAW_Protocols.DNS;

/// <summary>Text strings; raises PropertyChanged when its strings are replaced.</summary>
public class TXTRecord : ResourceRecord {
	private List<string> _strings = new List<string>();

	public TXTRecord() {
		Type = DnsType.TXT;
	}

	public List<string> Strings {
		get => _strings;
		set {
			_strings = value ?? new List<string>();
			RaisePropertyChanged(nameof(Strings));
		}
	}

	protected override void ReadData(WireReader reader, int length) {
		int end = reader.Position + length;
		while (reader.Position < end)
			_strings.Add(reader.ReadString());
	}

	protected override void WriteData(WireWriter writer) {
		foreach (var text in _strings)
			writer.WriteString(text);
	}
}
