using System;
using System.Collections.Generic;
using System.Linq;

namespace RAW_Protocols.DNS;

/// <summary>Domain name made of labels, compared without regard to case.</summary>
public class DomainName {
	public DomainName(string name) : this(name.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)) {
	}

	public DomainName(IEnumerable<string> labels) {
		Labels = labels.ToArray();
	}

	public IReadOnlyList<string> Labels { get; }

	public static implicit operator DomainName(string name) => name == null ? null : new DomainName(name);

	public bool IsSubdomainOf(DomainName other) {
		if (other is null || Labels.Count <= other.Labels.Count)
			return false;
		return Labels.Skip(Labels.Count - other.Labels.Count).SequenceEqual(other.Labels, StringComparer.OrdinalIgnoreCase);
	}

	public override string ToString() => string.Join(".", Labels);

	public override bool Equals(object obj) => obj is DomainName other && Labels.SequenceEqual(other.Labels, StringComparer.OrdinalIgnoreCase);

	public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

	public static bool operator ==(DomainName a, DomainName b) => a is null ? b is null : a.Equals(b);

	public static bool operator !=(DomainName a, DomainName b) => !(a == b);
}
