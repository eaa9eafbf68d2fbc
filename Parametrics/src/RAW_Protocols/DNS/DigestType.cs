namespace RAW_Protocols.DNS;

/// <summary>Hash algorithm used by a DS.</summary>
public enum DigestType : byte {
	/// <summary>
	/// 0 has no member, so default(DigestType) is an unnamed value.
	/// </summary>
	Sha1 = 1,
	Sha256 = 2,
	GostR34_11_94 = 3,
	Sha384 = 4,
	Sha512 = 5,
}
