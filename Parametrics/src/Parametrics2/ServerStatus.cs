/*
 * Three severity levels, 0 to 2, each with a Description label.
 */
using System.ComponentModel;

namespace Parametrics2;

public enum ServerStatus {
	[Description("Ok")]
	OK = 0,

	[Description("Warning")]
	WARNING = 1,

	[Description("Critical")]
	CRITICAL = 2,
}
