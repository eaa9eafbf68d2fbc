/*
 * Lists video modes as codes 1 to 107, each with a readable Description giving resolution, scan
 * type, refresh rate and, for some, aspect ratio. Only the first member is numbered by hand, and
 * every other value comes from its position. The list order is therefore the numbering, and
 * moving, inserting or deleting a member shifts every code after it. The Description text is
 * metadata read through reflection on the field, while casts to and from integers use only the
 * positional number.
 */
using System.ComponentModel;

namespace Parametrics.EDID;

/// <summary>
/// Any integer, 0 or 200 included, still casts to this type without error; Enum.IsDefined tells the
/// 107 listed codes from the rest.
/// </summary>
public enum CEA_VideoInformationCode {
	[Description("640x480p 59.94Hz/60Hz 4:3")]
	_640x480p_60 = 1,

	[Description("720x480p 59.94Hz/60Hz 4:3")]
	_720x480p_60_43,

	[Description("720x480p 59.94Hz/60Hz 16:9")]
	_720x480p_60_169,

	[Description("1280x720p 59.94Hz/60Hz 16:9")]
	_1280x720p_60,

	[Description("1920x1080i 59.94Hz/60Hz 16:9")]
	_1920x1080i_60,

	[Description("720(1440)x480i 59.94Hz/60Hz 4:3")]
	_720x480i_60_43,

	[Description("720(1440)x480i 59.94Hz/60Hz 16:9")]
	_720x480i_60_169,

	[Description("720(1440)x240p 59.94Hz/60Hz 4:3")]
	_720x240_60_43,

	[Description("720(1440)x240p 59.94Hz/60Hz 16:9")]
	_720x240p_60_169,

	[Description("2880x480i 59.94Hz/60Hz 4:3")]
	_2880x480i_60_43,

	[Description("2880x480i 59.94Hz/60Hz 16:9")]
	_2880x480i_60_169,

	[Description("2880x240p 59.94Hz/60Hz 4:3")]
	_2880x240p_60_43,

	[Description("2880x240p 59.94Hz/60Hz 16:9")]
	_2880x240p_60_169,

	[Description("1440x480p 59.94Hz/60Hz 4:3")]
	_1440x480p_60_43,

	[Description("1440x480p 59.94Hz/60Hz 16:9")]
	_1440x480p_60_169,

	/// <summary>
	/// Code 16, the sixteenth member counted from the 1 set above.
	/// </summary>
	[Description("1920x1080p 59.94Hz/60Hz")]
	_1920x1080p_60,

	/// <summary>
	/// Codes 17 to 31 form the block whose Descriptions read 50Hz, ending with 1920x1080p at 31.
	/// </summary>
	[Description("720x576p 50Hz 4:3")]
	_720x576p_60_43,

	[Description("720x576p 50Hz 16:9")]
	_720x576p_60_169,

	[Description("1280x720p 50Hz")]
	_1280x720p_50,

	[Description("1920x1080i 50Hz")]
	_1920x1080i_50,

	[Description("720(1440)x576i 50Hz 4:3")]
	_720x576i_50_43,

	[Description("720(1440)x576i 50Hz 16:9")]
	_720x576i_50_169,

	[Description("720(1440)x288p 50Hz 4:3")]
	_720x288p_50_43,

	[Description("720(1440)x288p 50Hz 16:9")]
	_720x288p_50_169,

	[Description("2880x576i 50Hz 4:3")]
	_2880x576i_50_43,

	[Description("2880x576i 50Hz 16:9")]
	_2880x576i_50_169,

	[Description("2880x288p 50Hz 4:3")]
	_2880x288p_50_43,

	[Description("2880x288p 50Hz 16:9")]
	_2880x288p_50_169,

	[Description("1440x576p 50Hz 4:3")]
	_1440x576p_50_43,

	[Description("1440x576p 50Hz 16:9")]
	_1440x576p_50_169,

	[Description("1920x1080p 50Hz")]
	_1920x1080p_50,

	/// <summary>
	/// Codes 32, 33 and 34: 1080p at the 24, 25 and 30Hz film and video rates.
	/// </summary>
	[Description("1920x1080p 23.98Hz/24Hz")]
	_1920x1080p_24,

	[Description("1920x1080p 25Hz")]
	_1920x1080p_25,

	[Description("1920x1080p 29.97Hz/30Hz")]
	_1920x1080p_30,

	[Description("2880x480p 59.94Hz/60Hz 4:3")]
	_2880x480p_60_43,

	[Description("2880x480p 59.94Hz/60Hz 16:9")]
	_2880x480p_60_169,

	[Description("2880x576p 50Hz 4:3")]
	_2880x576p_50_43,

	[Description("2880x576p 50Hz 16:9")]
	_2880x576p_50_169,

	/// <summary>
	/// Code 39, followed by codes 40 to 45, whose Descriptions all read 100Hz.
	/// </summary>
	[Description("1920x1080i (1250 total) 50Hz")]
	_1920x1250i_50,

	[Description("1920x1080i 100Hz")]
	_1920x1080i_100,

	[Description("1280x720p 100Hz")]
	_1280x720i_100,

	[Description("720x576p 100Hz 4:3")]
	_720x576p_100_43,

	[Description("720x576p 100Hz 16:9")]
	_720x576p_100_169,

	[Description("720(1440)x576p 100Hz 4:3")]
	_1440x576p_100_43,

	[Description("720(1440)x576p 100Hz 16:9")]
	_1440x576p_100_169,

	/// <summary>
	/// Codes 46 to 51 are the 120Hz group, in the same order as the 100Hz group before it.
	/// </summary>
	[Description("1920x1080i 119.88/120Hz")]
	_1920x1080i_120,

	[Description("1280x720p 119.88/120Hz")]
	_1280x720i_120,

	[Description("720x480p 119.88/120Hz 4:3")]
	_720x480p_120_43,

	[Description("720x480p 119.88/120Hz 16:9")]
	_720x480p_120_169,

	[Description("720(1440)x480p 119.88/120Hz 4:3")]
	_1440x480p_120_43,

	[Description("720(1440)x480p 119.88/120Hz 16:9")]
	_1440x480p_120_169,

	/// <summary>
	/// Codes 52 to 59 are 200Hz then 240Hz modes, each as a 4:3 and 16:9 pair.
	/// </summary>
	[Description("720x576p 200Hz 4:3")]
	_720x576p_200_43,

	[Description("720x576p 200Hz 16:9")]
	_720x576p_200_169,

	[Description("720(1440)x576p 200Hz 4:3")]
	_1440x576p_200_43,

	[Description("720(1440)x576p 200Hz 16:9")]
	_1440x576p_200_169,

	[Description("720x480p 239.76/240Hz 4:3")]
	_720x480p_240_43,

	[Description("720x480p 239.76/240Hz 16:9")]
	_720x480p_240_169,

	[Description("720(1440)x480p 239.76/240Hz 4:3")]
	_1440x480p_240_43,

	[Description("720(1440)x480p 239.76/240Hz 16:9")]
	_1440x480p_240_169,

	/// <summary>
	/// Codes 60 to 62 give 720p at 24, 25 and 30Hz.
	/// </summary>
	[Description("1280x720p 23.98Hz/24Hz")]
	_1280x720p_24,

	[Description("1280x720p 25Hz")]
	_1280x720p_25,

	[Description("1280x720p 29.97Hz/30Hz")]
	_1280x720p_30,

	/// <summary>
	/// Code 63 is 120Hz and 64 is 100Hz, the reverse of the earlier grouping; swapping these two
	/// lines would swap their values.
	/// </summary>
	[Description("1920x1080p 119.88/120Hz")]
	_1920x1080p_120,

	[Description("1920x1080p 100Hz")]
	_1920x1080p_100,

	/// <summary>
	/// Codes 65 to 71 repeat 1280x720p at seven rates in rising order, 24, 25, 30, 50, 60, 100,
	/// 120, each labelled 4:3.
	/// </summary>
	[Description("1280x720p 23.98Hz/24Hz 4:3")]
	_1280x720p_24_43,

	[Description("1280x720p 25Hz 4:3")]
	_1280x720p_25_43,

	[Description("1280x720p 29.97Hz/30Hz 4:3")]
	_1280x720p_30_43,

	[Description("1280x720p 50Hz 4:3")]
	_1280x720p_50_43,

	[Description("1280x720p 59.94Hz/60Hz 4:3")]
	_1280x720p_60_43,

	[Description("1280x720p 100Hz 4:3")]
	_1280x720p_100_43,

	[Description("1280x720p 119.88/120Hz 4:3")]
	_1280x720p_120_43,

	/// <summary>
	/// Codes 72 to 78 repeat the same seven rates for 1920x1080p.
	/// </summary>
	[Description("1920x1080p 23.98Hz/24Hz 4:3")]
	_1920x1080p_24_43,

	[Description("1920x1080p 25Hz 4:3")]
	_1920x1080p_25_43,

	[Description("1920x1080p 29.97Hz/30Hz 4:3")]
	_1920x1080p_30_43,

	[Description("1920x1080p 50Hz 4:3")]
	_1920x1080p_50_43,

	[Description("1920x1080p 59.94Hz/60Hz 4:3")]
	_1920x1080p_60_43,

	[Description("1920x1080p 100Hz 4:3")]
	_1920x1080p_100_43,

	[Description("1920x1080p 119.88/120Hz 4:3")]
	_1920x1080p_120_43,

	/// <summary>
	/// Codes 79 to 85 repeat the same seven rates for 1680x720p.
	/// </summary>
	[Description("1680x720p 23.98Hz/24Hz 4:3")]
	_1680x720p_24_43,

	[Description("1680x720p 25Hz 4:3")]
	_1680x720p_25_43,

	[Description("1680x720p 29.97Hz/30Hz 4:3")]
	_1680x720p_30_43,

	[Description("1680x720p 50Hz 4:3")]
	_1680x720p_50_43,

	[Description("1680x720p 59.94Hz/60Hz 4:3")]
	_1680x720p_60_43,

	[Description("1680x720p 100Hz 4:3")]
	_1680x720p_100_43,

	[Description("1680x720p 119.88/120Hz 4:3")]
	_1680x720p_120_43,

	/// <summary>
	/// Codes 86 to 92 repeat the seven rates at 2560x1080p, with no aspect ratio in the
	/// Description.
	/// </summary>
	[Description("2560x1080p 23.98Hz/24Hz")]
	_2560x1080p_24,

	[Description("2560x1080p 25Hz")]
	_2560x1080p_25,

	[Description("2560x1080p 29.97Hz/30Hz")]
	_2560x1080p_30,

	[Description("2560x1080p 50Hz")]
	_2560x1080p_50,

	[Description("2560x1080p 59.94Hz/60Hz")]
	_2560x1080p_60,

	[Description("2560x1080p 100Hz")]
	_2560x1080p_100,

	[Description("2560x1080p 119.88/120Hz")]
	_2560x1080p_120,

	/// <summary>
	/// Codes 93 to 97 are five 3840x2160p rates, stopping at 60Hz.
	/// </summary>
	[Description("3840x2160p 23.98Hz/24Hz")]
	_3840x2160p_24,

	[Description("3840x2160p 25Hz")]
	_3840x2160p_25,

	[Description("3840x2160p 29.97Hz/30Hz")]
	_3840x2160p_30,

	[Description("3840x2160p 50Hz")]
	_3840x2160p_50,

	[Description("3840x2160p 59.94Hz/60Hz")]
	_3840x2160p_60,

	/// <summary>
	/// Codes 98 to 102 repeat the same five rates at 4096x2160p.
	/// </summary>
	[Description("4096x2160p 23.98Hz/24Hz")]
	_4096x2160p_24,

	[Description("4096x2160p 25Hz")]
	_4096x2160p_25,

	[Description("4096x2160p 29.97Hz/30Hz")]
	_4096x2160p_30,

	[Description("4096x2160p 50Hz")]
	_4096x2160p_50,

	[Description("4096x2160p 59.94Hz/60Hz")]
	_4096x2160p_60,

	/// <summary>
	/// Codes 103 to 107 repeat the 3840x2160p rates with a 4:3 label.
	/// </summary>
	[Description("3840x2160p 23.98Hz/24Hz 4:3")]
	_3840x2160p_24_43,

	[Description("3840x2160p 25Hz 4:3")]
	_3840x2160p_25_43,

	[Description("3840x2160p 29.97Hz/30Hz 4:3")]
	_3840x2160p_30_43,

	[Description("3840x2160p 50Hz 4:3")]
	_3840x2160p_50_43,

	/// <summary>
	/// Code 107, the highest value; a member added after it would get 108 and leave every earlier
	/// code unchanged.
	/// </summary>
	[Description("3840x2160p 59.94Hz/60Hz 4:3")]
	_3840x2160p_60_43,
}
