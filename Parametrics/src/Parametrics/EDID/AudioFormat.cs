/*
 * Audio codec codes counted up from 1: LPCM is 1, AC3 2, MicrosoftWMAPro 14.
 */
namespace Parametrics.EDID;

public enum AudioFormat {
	LPCM = 1,
	AC3,
	MPEG1,
	MP3,
	MPEG2,
	AAC,
	DTS,
	ATRAC,
	SACD,
	DDp,
	DTSHD,
	MLPDolbyTrueHD,
	DSTAudio,
	MicrosoftWMAPro
}
