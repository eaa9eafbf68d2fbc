namespace RAW_Protocols.DNS;

/// <summary>Provides methods to write/read DNS presentation format.</summary>
//https://en.wikipedia.org/wiki/Zone_file
public interface IPresentationSerialiser {
	/// <summary>
	/// Read returns a ResourceRecord, so callers should use the returned object.
	/// </summary>
	ResourceRecord Read(PresentationReader reader);

	void Write(PresentationWriter writer);
}
