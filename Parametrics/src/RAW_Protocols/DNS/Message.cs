using System.Collections.Generic;

namespace RAW_Protocols.DNS;

/// <summary>DNS message (RFC 1035 section 4): header, questions and three sections of records.</summary>
public class Message : IWireSerialiser {
	public MessageOperation Opcode { get; set; }

	/// <summary>True for a response, false for a query.</summary>
	public bool QR { get; set; }

	public List<Question> Questions { get; } = new List<Question>();

	public List<ResourceRecord> Answers { get; } = new List<ResourceRecord>();

	public List<ResourceRecord> AuthorityRecords { get; } = new List<ResourceRecord>();

	public List<ResourceRecord> AdditionalRecords { get; } = new List<ResourceRecord>();

	public void Read(byte[] buffer, int offset, int count) {
		Read(new WireReader(buffer, offset, count));
	}

	public IWireSerialiser Read(WireReader reader) {
		reader.ReadUInt16(); // id, 0 in mDNS
		int flags = reader.ReadUInt16();
		QR = (flags & 0x8000) != 0;
		Opcode = (MessageOperation)((flags >> 11) & 0x0F);
		int questions = reader.ReadUInt16();
		int answers = reader.ReadUInt16();
		int authorityRecords = reader.ReadUInt16();
		int additionalRecords = reader.ReadUInt16();
		for (int i = 0; i < questions; i++)
			Questions.Add((Question)new Question().Read(reader));
		ReadRecords(reader, answers, Answers);
		ReadRecords(reader, authorityRecords, AuthorityRecords);
		ReadRecords(reader, additionalRecords, AdditionalRecords);
		return this;
	}

	private static void ReadRecords(WireReader reader, int count, List<ResourceRecord> records) {
		for (int i = 0; i < count; i++)
			records.Add((ResourceRecord)new ResourceRecord().Read(reader));
	}

	public void Write(WireWriter writer) {
		writer.WriteUInt16(0);
		writer.WriteUInt16((ushort)((QR ? 0x8000 : 0) | ((int)Opcode << 11)));
		writer.WriteUInt16((ushort)Questions.Count);
		writer.WriteUInt16((ushort)Answers.Count);
		writer.WriteUInt16((ushort)AuthorityRecords.Count);
		writer.WriteUInt16((ushort)AdditionalRecords.Count);
		foreach (var question in Questions)
			question.Write(writer);
		foreach (var record in Answers)
			record.Write(writer);
		foreach (var record in AuthorityRecords)
			record.Write(writer);
		foreach (var record in AdditionalRecords)
			record.Write(writer);
	}

	public byte[] ToByteArray() {
		var writer = new WireWriter();
		Write(writer);
		return writer.ToArray();
	}
}
