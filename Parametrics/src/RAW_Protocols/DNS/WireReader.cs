using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RAW_Protocols.DNS;

/// <summary>Reads the DNS wire format (RFC 1035): big-endian integers and names, following compression pointers.</summary>
public class WireReader {
	private readonly byte[] _buffer;
	private readonly int _start;
	private readonly int _end;

	public WireReader(byte[] buffer, int offset, int count) {
		_buffer = buffer;
		_start = offset;
		_end = offset + count;
		Position = offset;
	}

	public int Position { get; set; }

	public byte ReadByte() {
		if (Position >= _end)
			throw new EndOfStreamException("DNS message ends too early");
		return _buffer[Position++];
	}

	public ushort ReadUInt16() => (ushort)(ReadByte() << 8 | ReadByte());

	public uint ReadUInt32() => (uint)ReadUInt16() << 16 | ReadUInt16();

	public byte[] ReadBytes(int count) {
		if (Position + count > _end)
			throw new EndOfStreamException("DNS message ends too early");
		var bytes = new byte[count];
		Array.Copy(_buffer, Position, bytes, 0, count);
		Position += count;
		return bytes;
	}

	/// <summary>A character string: a length byte, then at most 255 bytes of UTF-8.</summary>
	public string ReadString() => Encoding.UTF8.GetString(ReadBytes(ReadByte()));

	public DomainName ReadDomainName() {
		var labels = new List<string>();
		int? next = null;
		int segment = Position;
		int length;
		while ((length = ReadByte()) != 0) {
			if ((length & 0xC0) == 0xC0) {
				int pointer = _start + ((length & 0x3F) << 8 | ReadByte());
				if (pointer >= segment)
					throw new InvalidDataException("DNS name pointer does not point backwards");
				next ??= Position;
				Position = segment = pointer;
			}
			else
				labels.Add(Encoding.UTF8.GetString(ReadBytes(length)));
		}
		if (next.HasValue)
			Position = next.Value;
		return new DomainName(labels);
	}
}
