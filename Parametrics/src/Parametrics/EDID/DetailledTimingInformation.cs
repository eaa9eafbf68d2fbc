/*
 * Holds one video timing entry as read-only values set once by the constructor, with no checks or
 * derived fields.
 */
namespace Parametrics.EDID {
    public class DetailledTimingInformation {
        public int Vic { get; private set; }
        public string ShortName { get; private set; }
        public string DisplayAspectRatio { get; private set; }
        public string PixelAspectRatio { get; private set; }
        public decimal PixelClockMHz { get; private set; }
        public decimal HFreq { get; private set; }
        public decimal VFreq { get; private set; }
        public int HActive { get; private set; }
        public int VActive { get; private set; }
        /// <summary>
        /// The totals are doubles while the active sizes are ints, so callers can pass fractional
        /// totals.
        /// </summary>
        public double HTotal { get; private set; }
        public double VTotal { get; private set; }
        /// <summary>
        /// The vertical rate comes before the horizontal rate here, the reverse of the property
        /// order, so swapping arguments silently swaps HFreq and VFreq.
        /// </summary>
        public DetailledTimingInformation(int vic, string shortName, string displayAspectRatio, string pixelAspectRatio, decimal pixelClockMHz, decimal vFreq, decimal hFreq, int hActive, int vActive, double hTotal, double vTotal) {
            Vic = vic;
            ShortName = shortName;
            DisplayAspectRatio = displayAspectRatio;
            PixelAspectRatio = pixelAspectRatio;
            PixelClockMHz = pixelClockMHz;
            HFreq = hFreq;
            VFreq = vFreq;
            HActive = hActive;
            VActive = vActive;
            HTotal = hTotal;
            VTotal = vTotal;
        }
    }
}
