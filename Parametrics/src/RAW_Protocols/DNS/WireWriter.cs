using System;
using System.IO;
using System.Text;

namespace RAW_Protocols.DNS;

/// <summary>Writes the DNS wire format (RFC 1035): big-endian integers, names as length-prefixed labels.</summary>
public class WireWriter {
	private readonly MemoryStream _stream = new MemoryStream();

	public void WriteByte(byte value) => _stream.WriteByte(value);

	public void WriteUInt16(ushort value) {
		WriteByte((byte)(value >> 8));
		WriteByte((byte)value);
	}

	public void WriteUInt32(uint value) {
		WriteUInt16((ushort)(value >> 16));
		WriteUInt16((ushort)value);
	}

	public void WriteBytes(byte[] bytes) => _stream.Write(bytes, 0, bytes.Length);

	public void WriteString(string text) => WriteLengthAndBytes(Encoding.UTF8.GetBytes(text), 255);

	public void WriteDomainName(DomainName name) {
		foreach (var label in name.Labels)
			WriteLengthAndBytes(Encoding.UTF8.GetBytes(label), 63);
		WriteByte(0);
	}

	private void WriteLengthAndBytes(byte[] bytes, int maximum) {
		if (bytes.Length > maximum)
			throw new ArgumentException($"{bytes.Length} bytes where DNS allows at most {maximum}");
		WriteByte((byte)bytes.Length);
		WriteBytes(bytes);
	}

	public byte[] ToArray() => _stream.ToArray();
}
