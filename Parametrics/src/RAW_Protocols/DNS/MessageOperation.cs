namespace RAW_Protocols.DNS;

/// <summary>16 bit DNS message operation.</summary>
public enum MessageOperation : ushort {
	Query = 0,
	InverseQuery = 1, // Obsolete
	/// <summary>
	/// Value 3 is left unassigned, so Notify and Update keep explicit values 4 and 5.
	/// </summary>
	Status = 2,
	Notify = 4, // Proposed https://tools.ietf.org/html/rfc1996
	Update = 5 // Proposed https://tools.ietf.org/html/rfc2136
}
