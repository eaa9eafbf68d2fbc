/*
 * Holds a fixed table of video timing entries, each keyed by an integer VIC, and offers three
 * static ways to read it. getByVic walks the array with LINQ for the entry whose Vic matches,
 * returns it, and throws when nothing matches. getByPredicate returns a lazily filtered view under
 * a condition the caller supplies. toTimingList turns a sequence of VideoDescriptor values into
 * timing entries by passing each descriptor's index field through getByVic. All three read the
 * same public static array, so any element replaced in it, or any reassignment of the field, shows
 * up in every later call.
 */
using System.Linq;

namespace Parametrics.EDID
{
    /// <summary>
    /// Every member is static and every lookup goes through InformationList, so no instance of this
    /// class is ever needed for any of its operations.
    /// </summary>
    public class CEA_DetailledTimingInformations{
        /// <summary>
        /// Each row gives the VIC, a short name, a picture aspect string, a pixel aspect string, a
        /// clock, a refresh rate, a line rate, the active width and height, and the total width and
        /// height including blanking. The numeric columns agree with each other: for VIC 16 the
        /// line rate is 1125 total lines times 60 = 67,500, shown as 67.5, and the clock is 2200
        /// total columns times 67,500 = 148,500,000, shown as 148.5. Interlaced rows such as VIC 5
        /// hold per-field values, so the heights are 540 and 562.5, and 562.5 × 60 gives the 33.75
        /// line rate. VIC values run 1 to 127 and then 193 to 219, with no duplicates, so 128 to
        /// 192 have no row. Names do repeat (VIC 20 and 39 are both "1080i25", VIC 60 and 65 are
        /// both "720p24"), so a name does not identify a row. The pixel aspect column is free text,
        /// such as "4:9 or 8:9" or "2:9-20:9", and cannot always be read as a single ratio.
        /// </summary>
        public static DetailledTimingInformation[] InformationList = {
        new DetailledTimingInformation(1, "DMT0659", "4:3", "1:1", 25.175M, 59.94M, 31.469M, 640, 480, 800, 525), new DetailledTimingInformation(2, "480p", "4:3", "8:9", 27, 59.94M, 31.469M, 720, 480, 858, 525),
        new DetailledTimingInformation(3, "480pH", "16:9", "32:37", 27, 59.94M, 31.469M, 720, 480, 858, 525), new DetailledTimingInformation(4, "720p", "16:9", "1:1", 74.25M, 60, 45, 1280, 720, 1650, 750),new DetailledTimingInformation(5, "1080i", "16:9", "1:1", 74.25M, 60, 33.75M, 1920, 540, 2200, 562.5),
        new DetailledTimingInformation(6, "480i", "4:3", "8:9", 27, 59.94M, 15.734M, 1440, 240, 1716, 262.5), new DetailledTimingInformation(7, "480iH", "16:9", "32:37", 27, 59.94M, 15.734M, 1440, 240, 1716, 262.5),
        new DetailledTimingInformation(8, "240p", "4:3", "4:9", 27, 59.826M, 15.734M, 1440, 240, 1716, 262.5), new DetailledTimingInformation(9, "240pH", "16:9", "16:27", 27, 59.826M, 15.734M, 1440, 240, 1716, 262.5),
        new DetailledTimingInformation(10, "480i4x", "4:3", "2:9-20:9", 54, 59.94M, 15.734M, 2880, 240, 3432, 262.5), new DetailledTimingInformation(11, "480i4xH", "16:9", "8:27-80:27", 54, 59.94M, 15.734M, 2880, 240, 3432, 262.5),
        new DetailledTimingInformation(12, "240p4x", "4:3", "1:9-10:9", 54, 60, 15.734M, 2880, 240, 3432, 262.5), new DetailledTimingInformation(13, "240p4xH", "16:9", "4:27-40:37", 54, 60, 15.734M, 2880, 240, 3432, 262.5),
        new DetailledTimingInformation(14, "480p2x", "4:3", "4:9 or 8:9", 54, 59.94M, 31.469M, 1440, 480, 1716, 525), new DetailledTimingInformation(15, "480p2xH", "16:9", "16:27 or 32:37", 54, 59.94M, 31.469M, 1440, 480, 1716, 525),
        new DetailledTimingInformation(16, "1080p", "16:9", "1:1", 148.5M, 60, 67.5M, 1920, 1080, 2200, 1125), new DetailledTimingInformation(17, "576p", "4:3", "16:15", 27, 50, 31.25M, 720, 576, 864, 625),
        new DetailledTimingInformation(18, "576pH", "16:9", "64:45", 27, 50, 31.25M, 720, 576, 864, 625), new DetailledTimingInformation(19, "720p50", "16:9", "1:1", 74.25M, 50, 37.5M, 1280, 720, 1980, 750),
        new DetailledTimingInformation(20, "1080i25", "16:9", "1:1", 74.25M, 50, 28.125M, 1920, 540, 2640, 562.5), new DetailledTimingInformation(21, "576i", "4:3", "16:15", 27, 50, 15.625M, 1440, 288, 1728, 312.5),
        new DetailledTimingInformation(22, "576iH", "16:9", "64:45", 27, 50, 15.625M, 1440, 288, 1728, 312.5), new DetailledTimingInformation(23, "288p", "4:3", "8:15", 27, 50, 15.625M, 1440, 288, 1728, 313),
        new DetailledTimingInformation(24, "288pH", "16:9", "32:45", 27, 50, 15.625M, 1440, 288, 1728, 313), new DetailledTimingInformation(25, "576i4x", "4:3", "2:15-20:15", 54, 50, 15.625M, 2880, 288, 3456, 312.5),
        new DetailledTimingInformation(26, "576i4xH", "16:9", "16:45-160:45", 54, 50, 15.625M, 2880, 288, 3456, 312.5), new DetailledTimingInformation(27, "288p4x", "4:3", "1:15-10:15", 54, 50, 15.625M, 2880, 288, 3456, 313),
        new DetailledTimingInformation(28, "288p4xH", "16:9", "8:45-80:45", 54, 50, 15.625M, 2880, 288, 3456, 313), new DetailledTimingInformation(29, "576p2x", "4:3", "8:15 or 16:15", 54, 50, 31.25M, 1440, 576, 1728, 625),
        new DetailledTimingInformation(30, "576p2xH", "16:9", "32:45 or 64:45", 54, 50, 31.25M, 1440, 576, 1728, 625), new DetailledTimingInformation(31, "1080p50", "16:9", "1:1", 148.5M, 50, 56.25M, 1920, 1080, 2640, 1125),
        new DetailledTimingInformation(32, "1080p24", "16:9", "1:1", 74.25M, 24, 27, 1920, 1080, 2750, 1125), new DetailledTimingInformation(33, "1080p25", "16:9", "1:1", 74.25M, 25, 28.125M, 1920, 1080, 2640, 1125),
        new DetailledTimingInformation(34, "1080p30", "16:9", "1:1", 74.25M, 30, 33.75M, 1920, 1080, 2200, 1125), new DetailledTimingInformation(35, "480p4x", "4:3", "2:9, 4:9 or 8:9", 108, 59.94M, 31.469M, 2880, 480, 3432, 525),
        new DetailledTimingInformation(36, "480p4xH", "16:9", "8:27, 16:27 or 32:27", 108, 59.94M, 31.469M, 2880, 480, 3432, 525), new DetailledTimingInformation(37, "576p4x", "4:3", "4:15, 8:15, or 16:15", 108, 50, 31.25M, 2880, 576, 3456, 625),
        new DetailledTimingInformation(38, "576p4xH", "16:9", "16:45, 32:45 or 64:45", 108, 50, 31.25M, 2880, 576, 3456, 625), new DetailledTimingInformation(39, "1080i25", "16:9", "1:1", 72, 50, 31.25M, 1920, 540, 2304, 625),
        new DetailledTimingInformation(40, "1080i50", "16:9", "1:1", 148.5M, 100, 56.25M, 1920, 540, 2640, 562.5), new DetailledTimingInformation(41, "720p100", "16:9", "1:1", 148.5M, 100, 75, 1280, 720, 1980, 750),
        new DetailledTimingInformation(42, "576p100", "4:3", "16:15", 54, 100, 62.5M, 720, 576, 864, 625), new DetailledTimingInformation(43, "576p100H", "16:9", "64:45", 54, 100, 62.5M, 720, 576, 864, 625),
        new DetailledTimingInformation(44, "576i50", "4:3", "16:15", 54, 100, 31.25M, 1440, 288, 1728, 312.5), new DetailledTimingInformation(45, "576i50H", "16:9", "64:45", 54, 100, 31.25M, 1440, 288, 1728, 312.5),
        new DetailledTimingInformation(46, "1080i60", "16:9", "1:1", 148.5M, 120, 67.5M, 1920, 540, 2200, 562.5), new DetailledTimingInformation(47, "720p120", "16:9", "1:1", 148.5M, 120, 90, 1280, 720, 1650, 750),
        new DetailledTimingInformation(48, "480p119", "4:3", "8:9", 54, 120, 62.937M, 720, 480, 858, 525), new DetailledTimingInformation(49, "480p119H", "16:9", "32:37", 54, 120, 62.937M, 720, 480, 858, 525),
        new DetailledTimingInformation(50, "480i59", "4:3", "16:15", 54, 120, 31.469M, 1440, 240, 1716, 262.5), new DetailledTimingInformation(51, "480i59H", "16:9", "64:45", 54, 120, 31.469M, 1440, 240, 1716, 262.5),
        new DetailledTimingInformation(52, "576p200", "4:3", "16:15", 108, 200, 125, 720, 576, 864, 625), new DetailledTimingInformation(53, "576p200H", "16:9", "64:45", 108, 200, 125, 720, 576, 864, 625),
        new DetailledTimingInformation(54, "576p100", "4:3", "16:15", 108, 200, 62.5M, 1440, 288, 1728, 312.5), new DetailledTimingInformation(55, "576p100H", "16:9", "64:45", 108, 200, 62.5M, 1440, 288, 1728, 312.5),
        new DetailledTimingInformation(56, "480p239", "4:3", "8:9", 108, 239.76M, 125.874M, 720, 480, 858, 525), new DetailledTimingInformation(57, "480p239H", "16:9", "32:37", 108, 239.76M, 125.874M, 720, 480, 858, 525),
        new DetailledTimingInformation(58, "480i119", "4:3", "8:9", 108, 239.76M, 62.937M, 1440, 240, 1716, 262.5), new DetailledTimingInformation(59, "480i119H", "16:9", "32:37", 108, 239.76M, 62.937M, 1440, 240, 1716, 262.5),
        new DetailledTimingInformation(60, "720p24", "16:9", "1:1", 59.4M, 24, 18, 1280, 720, 3300, 750), new DetailledTimingInformation(61, "720p25", "16:9", "1:1", 74.25M, 25, 18.75M, 1280, 720, 3960, 750),
        new DetailledTimingInformation(62, "720p30", "16:9", "1:1", 74.25M, 30, 22.5M, 1280, 720, 3300, 750), new DetailledTimingInformation(63, "1080p120", "16:9", "1:1", 297, 120, 135, 1920, 1080, 2200, 1125),
        new DetailledTimingInformation(64, "1080p100", "16:9", "1:1", 297, 100, 112.5M, 1920, 1080, 2640, 1125), new DetailledTimingInformation(65, "720p24", "64:27", "4:3", 59.4M, 24, 18, 1280, 720, 3300, 750),
        new DetailledTimingInformation(66, "720p25", "64:27", "4:3", 74.25M, 25, 18.75M, 1280, 720, 3960, 750), new DetailledTimingInformation(67, "720p30", "64:27", "4:3", 74.25M, 30, 22.5M, 1280, 720, 3300, 750),
        new DetailledTimingInformation(68, "720p50", "64:27", "4:3", 74.25M, 50, 37.5M, 1280, 720, 1980, 750), new DetailledTimingInformation(69, "720p", "64:27", "4:3", 74.25M, 60, 45, 1280, 720, 1650, 750),
        new DetailledTimingInformation(70, "720p100", "64:27", "4:3", 148.5M, 100, 75, 1280, 720, 1980, 750), new DetailledTimingInformation(71, "720p120", "64:27", "4:3", 148.5M, 120, 90, 1280, 720, 1650, 750),
        new DetailledTimingInformation(72, "1080p24", "64:27", "4:3", 74.25M, 24, 27, 1920, 1080, 2750, 1125), new DetailledTimingInformation(73, "1080p25", "64:27", "4:3", 74.25M, 25, 28.125M, 1920, 1080, 2640, 1125),
        new DetailledTimingInformation(74, "1080p30", "64:27", "4:3", 74.25M, 30, 33.75M, 1920, 1080, 2200, 1125), new DetailledTimingInformation(75, "1080p50", "64:27", "4:3", 148.5M, 50, 56.25M, 1920, 1080, 2640, 1125),
        new DetailledTimingInformation(76, "1080p", "64:27", "4:3", 148.5M, 60, 67.5M, 1920, 1080, 2200, 1125), new DetailledTimingInformation(77, "1080p100", "64:27", "4:3", 297, 100, 112.5M, 1920, 1080, 2640, 1125),
        new DetailledTimingInformation(78, "1080p120", "64:27", "4:3", 297, 120, 135, 1920, 1080, 2200, 1125), new DetailledTimingInformation(79, "720p2x24", "64:27", "64:63", 59.4M, 24, 18, 1680, 720, 3300, 750),
        new DetailledTimingInformation(80, "720p2x25", "64:27", "64:63", 59.4M, 25, 18.75M, 1680, 720, 3168, 750), new DetailledTimingInformation(81, "720p2x30", "64:27", "64:63", 59.4M, 30, 22.5M, 1680, 720, 2640, 750),
        new DetailledTimingInformation(82, "720p2x50", "64:27", "64:63", 82.5M, 50, 37.5M, 1680, 720, 2200, 750), new DetailledTimingInformation(83, "720p2x", "64:27", "64:63", 99, 60, 45, 1680, 720, 2200, 750),
        new DetailledTimingInformation(84, "720p2x100", "64:27", "64:63", 165, 100, 82.5M, 1680, 720, 2000, 825), new DetailledTimingInformation(85, "720p2x120", "64:27", "64:63", 198, 120, 99, 1680, 720, 2000, 825),
        new DetailledTimingInformation(86, "1080p2x24", "64:27", "1:1", 99, 24, 26.4M, 2560, 1080, 3750, 1100), new DetailledTimingInformation(87, "1080p2x25", "64:27", "1:1", 90, 25, 28.125M, 2560, 1080, 3200, 1125),
        new DetailledTimingInformation(88, "1080p2x30", "64:27", "1:1", 118.8M, 30, 33.75M, 2560, 1080, 3520, 1125), new DetailledTimingInformation(89, "1080p2x50", "64:27", "1:1", 185.625M, 50, 56.25M, 2560, 1080, 3300, 1125),
        new DetailledTimingInformation(90, "1080p2x", "64:27", "1:1", 198, 60, 66, 2560, 1080, 3000, 1100), new DetailledTimingInformation(91, "1080p2x100", "64:27", "1:1", 371.25M, 100, 125, 2560, 1080, 2970, 1250),
        new DetailledTimingInformation(92, "1080p2x120", "64:27", "1:1", 495, 120, 150, 2560, 1080, 3300, 1250), new DetailledTimingInformation(93, "2160p24", "16:9", "1:1", 297, 24, 54, 3840, 2160, 5500, 2250),
        new DetailledTimingInformation(94, "2160p25", "16:9", "1:1", 297, 25, 56.25M, 3840, 2160, 5280, 2250), new DetailledTimingInformation(95, "2160p30", "16:9", "1:1", 297, 30, 67.5M, 3840, 2160, 4400, 2250),
        new DetailledTimingInformation(96, "2160p50", "16:9", "1:1", 594, 50, 112.5M, 3840, 2160, 5280, 2250), new DetailledTimingInformation(97, "2160p60", "16:9", "1:1", 594, 60, 135, 3840, 2160, 4400, 2250),
        new DetailledTimingInformation(98, "2160p24", "256:135", "1:1", 297, 24, 54, 4096, 2160, 5500, 2250), new DetailledTimingInformation(99, "2160p25", "256:135", "1:1", 297, 25, 56.25M, 4096, 2160, 5280, 2250),
        new DetailledTimingInformation(100, "2160p30", "256:135", "1:1", 297, 30, 67.5M, 4096, 2160, 4400, 2250), new DetailledTimingInformation(101, "2160p50", "256:135", "1:1", 594, 50, 112.5M, 4096, 2160, 5280, 2250),
        new DetailledTimingInformation(102, "2160p", "256:135", "1:1", 594, 60, 135, 4096, 2160, 4400, 2250), new DetailledTimingInformation(103, "2160p24", "64:27", "4:3", 297, 24, 54, 3840, 2160, 5500, 2250),
        new DetailledTimingInformation(104, "2160p25", "64:27", "4:3", 297, 25, 56.25M, 3840, 2160, 5280, 2250), new DetailledTimingInformation(105, "2160p30", "64:27", "4:3", 297, 30, 67.5M, 3840, 2160, 4400, 2250),
        new DetailledTimingInformation(106, "2160p50", "64:27", "4:3", 594, 50, 112.5M, 3840, 2160, 5280, 2250), new DetailledTimingInformation(107, "2160p", "64:27", "4:3", 594, 60, 135, 3840, 2160, 4400, 2250),
        new DetailledTimingInformation(108, "720p48", "16:9", "1:1", 90, 48, 36, 1280, 720, 2500, 750), new DetailledTimingInformation(109, "720p48", "64:27", "4:3", 90, 48, 36, 1280, 720, 2500, 750),
        new DetailledTimingInformation(110, "720p2x48", "64:27", "64:63", 99, 48, 36, 1680, 720, 2750, 750), new DetailledTimingInformation(111, "1080p48", "16:9", "1:1", 148.5M, 48, 54, 1920, 1080, 2750, 1125),
        new DetailledTimingInformation(112, "1080p48", "64:27", "4:3", 148.5M, 48, 54, 1920, 1080, 2750, 1125), new DetailledTimingInformation(113, "1080p2x48", "64:27", "1:1", 198, 48, 52.8M, 2560, 1080, 3750, 1100),
        new DetailledTimingInformation(114, "2160p48", "16:9", "1:1", 594, 48, 108, 3840, 2160, 5500, 2250), new DetailledTimingInformation(115, "2160p48", "256:135", "1:1", 594, 48, 108, 4096, 2160, 5500, 2250),
        new DetailledTimingInformation(116, "2160p48", "64:27", "4:3", 594, 48, 108, 3840, 2160, 5500, 2250), new DetailledTimingInformation(117, "2160p100", "16:9", "1:1", 1188, 100, 225, 3840, 2160, 5280, 2250),
        new DetailledTimingInformation(118, "2160p120", "16:9", "1:1", 1188, 120, 270, 3840, 2160, 4400, 2250), new DetailledTimingInformation(119, "2160p100", "64:27", "4:3", 1188, 100, 225, 3840, 2160, 5280, 2250),
        new DetailledTimingInformation(120, "2160p120", "64:27", "4:3", 1188, 120, 270, 3840, 2160, 4400, 2250), new DetailledTimingInformation(121, "2160p2x24", "64:27", "1:1", 396, 24, 52.8M, 5120, 2160, 7500, 2200),
        new DetailledTimingInformation(122, "2160p2x25", "64:27", "1:1", 396, 25, 55, 5120, 2160, 7200, 2200), new DetailledTimingInformation(123, "2160p2x30", "64:27", "1:1", 396, 30, 66, 5120, 2160, 6000, 2200),
        new DetailledTimingInformation(124, "2160p2x48", "64:27", "1:1", 742.5M, 48, 118.8M, 5120, 2160, 6250, 2475), new DetailledTimingInformation(125, "2160p2x50", "64:27", "1:1", 742.5M, 50, 112.5M, 5120, 2160, 6600, 2250),
        new DetailledTimingInformation(126, "2160p2x", "64:27", "1:1", 742.5M, 60, 135, 5120, 2160, 5500, 2250), new DetailledTimingInformation(127, "2160p2x100", "64:27", "1:1", 1485, 100, 225, 5120, 2160, 6600, 2250),
        new DetailledTimingInformation(193, "2160p2x120", "64:27", "1:1", 1485, 120, 270, 5120, 2160, 5500, 2250), new DetailledTimingInformation(194, "4320p24", "16:9", "1:1", 1188, 24, 108, 7680, 4320, 11000, 4500),
        new DetailledTimingInformation(195, "4320p25", "16:9", "1:1", 1188, 25, 110, 7680, 4320, 10800, 4400), new DetailledTimingInformation(196, "4320p30", "16:9", "1:1", 1188, 30, 132, 7680, 4320, 9000, 4400),
        new DetailledTimingInformation(197, "4320p48", "16:9", "1:1", 2376, 48, 216, 7680, 4320, 11000, 4500), new DetailledTimingInformation(198, "4320p50", "16:9", "1:1", 2376, 50, 220, 7680, 4320, 10800, 4400),
        new DetailledTimingInformation(199, "4320p", "16:9", "1:1", 2376, 60, 264, 7680, 4320, 9000, 4400), new DetailledTimingInformation(200, "4320p100", "16:9", "1:1", 4752, 100, 450, 7680, 4320, 10560, 4500),
        new DetailledTimingInformation(201, "4320p120", "16:9", "1:1", 4752, 120, 540, 7680, 4320, 8800, 4500), new DetailledTimingInformation(202, "4320p24", "64:27", "4:3", 1188, 24, 108, 7680, 4320, 11000, 4500),
        new DetailledTimingInformation(203, "4320p25", "64:27", "4:3", 1188, 25, 110, 7680, 4320, 10800, 4400), new DetailledTimingInformation(204, "4320p30", "64:27", "4:3", 1188, 30, 132, 7680, 4320, 9000, 4400),
        new DetailledTimingInformation(205, "4320p48", "64:27", "4:3", 2376, 48, 216, 7680, 4320, 11000, 4500), new DetailledTimingInformation(206, "4320p50", "64:27", "4:3", 2376, 50, 220, 7680, 4320, 10800, 4400),
        new DetailledTimingInformation(207, "4320p60", "64:27", "4:3", 2376, 60, 264, 7680, 4320, 9000, 4400), new DetailledTimingInformation(208, "4320p100", "64:27", "4:3", 4752, 100, 450, 7680, 4320, 10560, 4500),
        new DetailledTimingInformation(209, "4320p120", "64:27", "4:3", 4752, 120, 540, 7680, 4320, 8800, 4500), new DetailledTimingInformation(210, "4320p2x24", "64:27", "1:1", 1485, 24, 118.8M, 10240, 4320, 12500, 4950),
        new DetailledTimingInformation(211, "4320p2x25", "64:27", "1:1", 1485, 25, 110, 10240, 4320, 13500, 4400), new DetailledTimingInformation(212, "4320p2x30", "64:27", "1:1", 1485, 30, 135, 10240, 4320, 11000, 4500),
        new DetailledTimingInformation(213, "4320p2x48", "64:27", "1:1", 2970, 48, 237.6M, 10240, 4320, 12500, 4950), new DetailledTimingInformation(214, "4320p2x50", "64:27", "1:1", 2970, 50, 220, 10240, 4320, 13500, 4400),
        new DetailledTimingInformation(215, "4320p2x", "64:27", "1:1", 2970, 60, 270, 10240, 4320, 11000, 4500), new DetailledTimingInformation(216, "4320p2x100", "64:27", "1:1", 5940, 100, 450, 10240, 4320, 13200, 4500),
        new DetailledTimingInformation(217, "4320p2x120", "64:27", "1:1", 5940, 120, 540, 10240, 4320, 11000, 4500), new DetailledTimingInformation(218, "2160p100", "256:135", "1:1", 1188, 100, 225, 4096, 2160, 5280, 2250),
        new DetailledTimingInformation(219, "2160p120", "256:135", "1:1", 1188, 120, 270, 4096, 2160, 4400, 2250)
    };
        /// <summary>
        /// Finds the row whose Vic equals num by a linear scan of InformationList. Because every
        /// Vic in the table is distinct, the row returned is the only match. Any number with no row
        /// throws a plain System.Exception. That covers zero, negatives, the gap from 128 to 192,
        /// and anything above 219. Example: getByVic(4) returns the 1280×720 row with totals
        /// 1650×750, while getByVic(150) throws. toTimingList depends on this throw to reject
        /// unknown descriptor indexes.
        /// </summary>
        public static DetailledTimingInformation getByVic(int num)
        {
            // Where is deferred, so the query is not run here. The Count and First calls below
            // each walk the array again: Count reads every row, and First stops at the first
            // match.
            var requete = InformationList.Where(x => x.Vic == num);
            // This check runs before First because First on an empty sequence throws
            // InvalidOperationException. With the check in place, a missing VIC produces the
            // exception with the message below instead. If the check were removed, callers
            // catching that message-bearing System.Exception would see a different exception type.
            if (requete.Count() > 0)
                return requete.First();
            else
                throw new System.Exception("this number is not inside the list : verify your request or update the list");
        }

        /// <summary>
        /// Returns the rows for which predicate is true as a lazy sequence. The predicate runs each
        /// time the result is enumerated, not when this method is called. Because the result is
        /// typed as the non-generic IEnumerable, callers get elements as object and must cast them
        /// back to DetailledTimingInformation. A null predicate makes Enumerable.Where throw
        /// ArgumentNullException straight away. A predicate matching nothing yields an empty
        /// sequence, not an exception, unlike getByVic. Example: x =&gt; x.Vic == 5 || x.Vic == 20
        /// yields the two 1080i rows in table order.
        /// </summary>
        public static System.Collections.IEnumerable getByPredicate(System.Func<DetailledTimingInformation, bool> predicate)
        {
            // Since the filter is deferred, enumerating the result reads whatever the array holds
            // at that moment. Any change to InformationList made after this call, before
            // enumeration, is therefore reflected in what the caller sees.
            return InformationList.Where(predicate);
        }
        /// <summary>
        /// Maps each VideoDescriptor to the timing row whose Vic equals the descriptor's index,
        /// keeping the input order, and returns a new array of the same length. An empty list gives
        /// an empty array, and a null list makes Count throw ArgumentNullException. Example:
        /// descriptors with index 4 and 16 give { 720p row, 1080p row }. A descriptor index such as
        /// 0 or 150 makes getByVic throw, the whole call fails, and no partial array is returned.
        /// </summary>
        public static DetailledTimingInformation[] toTimingList(System.Collections.Generic.IEnumerable<VideoDescriptor> list)
        {
            // Count sizes the array by enumerating list once, and the foreach below enumerates it
            // a second time. The two passes must see the same items. If the second pass yields
            // more items, the write to table throws IndexOutOfRangeException. If it yields fewer,
            // the trailing slots stay null.
            DetailledTimingInformation[] table = new DetailledTimingInformation[list.Count()];
            // i is the write position in table and rises by one per descriptor. It stays in step
            // with the enumeration order, so the output order matches the input order.
            int i = 0;
            // Each descriptor is looked up on its own, so the same index appearing twice gives the
            // same row twice in the output. There is no de-duplication here.
            foreach (VideoDescriptor item in list)
            {
                // The descriptor's index field is used directly as a VIC. Any value with no row
                // stops the loop with getByVic's exception, so the table filled up to that point
                // is dropped.
                table[i] = getByVic(item.index);
                // Incrementing after the store means slot i always holds the row for the i-th
                // descriptor counted from zero. The first descriptor lands in slot 0, the second
                // in slot 1, and so on.
                i++;
            }
            // A new array is built on every call. Changing the returned array's slots does not
            // alter InformationList or the result of any other call.
            return table;
        }
    }
}
