namespace RAW_Protocols.DNS;

/// <summary>16 bit Diffie-Hellman key exchange mode identifier.</summary>
public enum KeyExchangeMode : ushort {
	/// <summary>
	/// The codes run from 1 to 5, and 0 has no member.
	/// </summary>
	ServerAssignment = 1,
	DiffieHellman = 2,
	GssApi = 3,
	ResolverAssignment = 4,
	KeyDeletion = 5,
}
