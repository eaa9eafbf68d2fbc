namespace RAW_Protocols.DNS;

/// <summary>16 bit DNS class code (IN, CH, ANY, etc).</summary>
public enum DnsClass : ushort {
	/// <summary>
	/// 0 has no member, so default(DnsClass) is an unnamed value.
	/// </summary>
	IN = 1, // 1 the Internet
	CS = 2, // 2 the CSNET class (Obsolete - used only for examples in some obsolete RFCs)
	CH = 3, // 3 the CHAOS class
	HS = 4, // 4 Hesiod
	None = 254, // 254 no class
	ANY = 255 // 255 any class (client query only)
}
