/*
 * Reads from a WireReader, returning an IWireSerialiser, and writes to a WireWriter.
 */
namespace RAW_Protocols.DNS;

public interface IWireSerialiser {
	IWireSerialiser Read(WireReader reader);

	void Write(WireWriter writer);
}
