/*
 * Enumerates server modes, each with a readable label in its Description attribute.
 */
using System.ComponentModel;
using System.Windows;

namespace Parametrics2
{
	public enum ServerMode
	{
		[Description("Watchout Player v7")]
		PLAYER_V7,
		[Description("Watchout Player v6")]
		PLAYER,
		[Description("Producer")]
		PRODUCER,
	}
}
