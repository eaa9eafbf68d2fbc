namespace RAW_Protocols.DNS;

/// <summary>Resource record containing a target.</summary>
public interface TargetRecord {
	/// <summary>
	/// Target is settable, so implementers must allow it to be replaced as well as read.
	/// </summary>
	DomainName Target { get; set; }
}
