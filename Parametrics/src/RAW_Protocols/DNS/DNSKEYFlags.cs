using System;

namespace RAW_Protocols.DNS;

/// <summary>16 bit flags of a DNSKEY.</summary>
[Flags]
public enum DNSKEYFlags : ushort {
	None = 0,
	/// <summary>
	/// Flags combine by bitwise OR, so a key with both flags set is 257.
	/// </summary>
	SecureEntryPoint = 1,
	ZoneKey = 256,
}
