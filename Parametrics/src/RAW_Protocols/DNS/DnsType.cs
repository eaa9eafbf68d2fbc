namespace RAW_Protocols.DNS;

/// <summary>16 bit type of a resource record or of a question.</summary>
public enum DnsType : ushort {
	A = 1, // IPv4 address
	PTR = 12, // domain name pointer
	TXT = 16, // text strings
	AAAA = 28, // IPv6 address
	SRV = 33, // service location
	ANY = 255 // any type (question only)
}
