using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Parametrics.EDID;
using Xunit;

namespace Tests
{
    public class EdidTests
    {
        // Hex text of an EDID of tests/Parametrics.Tests/data, without its line breaks
        internal static string Hex(string file) => Regex.Replace(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file)), @"\s", "");

        [Fact]
        public void ParseReadsNamesAndDefaultResolutionAndGivesItsTextBack()
        {
            var edid = EDID.Parse(Hex("1080p60.txt"));
            Assert.Equal("PRM", edid.ManufacturerName);
            Assert.Equal("PARAM 1080P", edid.MonitorName);
            Assert.Equal(Tuple.Create(1920, 1080, 60, false), edid.DefaultResolution);
            Assert.Equal("1080p", edid.DefaultResolutionName);
            Assert.Null(edid.Name);
            Assert.Equal(Hex("1080p60.txt"), edid.ToString());
            Assert.Equal("", EDID.Parse(Hex("1080p60.txt").Replace("000000FC00", "0000001000")).MonitorName);
        }

        [Fact]
        public void ParseMultipleSplitsOnAnyNonHexCharacter()
        {
            var edids = EDID.ParseMultiple(Hex("1080p60.txt") + "|" + Hex("1080i60.txt"));
            Assert.Equal(new[] { EDID.Parse(Hex("1080p60.txt")), EDID.Parse(Hex("1080i60.txt")) }, edids);
            Assert.True(edids[0] != edids[1]);
            Assert.Empty(EDID.ParseMultiple(""));
        }

        [Fact]
        public void ResolutionWithoutCeaTimingIsNamedByItsSizeAndInterlacedOneByItsField()
        {
            Assert.Equal("1280x1024p60", EDID.Parse(Hex("1280x1024p60.txt")).DefaultResolutionName);
            var interlaced = EDID.Parse(Hex("1080i60.txt"));
            Assert.Equal(Tuple.Create(1920, 1080, 60, true), interlaced.DefaultResolution);
            Assert.Equal("1080i", interlaced.DefaultResolutionName);
        }

        [Fact]
        public void EveryCeaTimingAgreesWithItsClockAndTotals()
        {
            foreach (var t in CEA_DetailledTimingInformations.InformationList)
            {
                Assert.True(t.HActive < t.HTotal && t.VActive < t.VTotal, $"VIC {t.Vic}: more active pixels or lines than its totals");
                double lineRate = (double)t.PixelClockMHz * 1000 / t.HTotal, refresh = (double)t.HFreq * 1000 / t.VTotal;
                Assert.True(Math.Abs(lineRate - (double)t.HFreq) < 0.005 * (double)t.HFreq, $"VIC {t.Vic}: {t.HFreq} kHz, its clock over its total gives {lineRate}");
                Assert.True(Math.Abs(refresh - (double)t.VFreq) < 0.005 * (double)t.VFreq, $"VIC {t.Vic}: {t.VFreq} Hz, its line rate over its total gives {refresh}");
            }
        }

        [Theory]
        [InlineData("00FFFFFFFFFFFF00ZZ")] // not hex
        [InlineData("00FFFFFFFFFFFF00424D")] // fewer than 128 bytes
        [InlineData("header")] // replaced by a wrong header below
        public void ParseOfTextThatIsNoEdidThrows(string text)
        {
            if (text == "header")
                text = "11" + Hex("1080p60.txt").Substring(2);
            Assert.Throws<FormatException>(() => EDID.Parse(text));
        }

        [Fact]
        public void DatabaseListsItsFolderAndAddsValidFilesOnly()
        {
            string home = Path.Combine(Path.GetTempPath(), "parametrics-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home); // ApplicationData under Mono
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Parametrics", "EDID");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Stage.txt"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "1080p60.txt")));

            string source = Path.Combine(home, "source");
            Directory.CreateDirectory(source);
            string sxga = Hex("1280x1024p60.txt");
            File.WriteAllBytes(Path.Combine(source, "Sxga.bin"), Enumerable.Range(0, sxga.Length / 2).Select(i => Convert.ToByte(sxga.Substring(i * 2, 2), 16)).ToArray());
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "1080i60.txt"), Path.Combine(source, "Interlaced.txt"));
            File.WriteAllText(Path.Combine(source, "Broken.txt"), "00FFFFFFFFFFFF00");

            EDID.addToDatabase(Path.Combine(source, "Sxga.bin"));
            Assert.Equal(new[] { "Stage", "Sxga" }, EDID.Database.Select(e => e.Name)); // its first use: the new file is listed once
            Assert.Equal(EDID.Parse(Hex("1080p60.txt")), EDID.Database[0]);
            EDID.addToDatabase(Path.Combine(source, "Interlaced.txt"));
            Assert.Throws<FormatException>(() => EDID.addToDatabase(Path.Combine(source, "Broken.txt")));

            Assert.Equal(new[] { "Stage", "Sxga", "Interlaced" }, EDID.Database.Select(e => e.Name));
            Assert.Equal(EDID.Parse(Hex("1280x1024p60.txt")), EDID.Database[1]);
            Assert.True(File.Exists(Path.Combine(folder, "Sxga.bin")));
            Assert.True(File.Exists(Path.Combine(folder, "Interlaced.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "Broken.txt")));

            // an EDID read from a server is written as an .edid file named after it
            EDID.addToDatabase(EDID.Parse(Hex("1080i60.txt")));
            Assert.Equal("PRM_PARAM 1080I_1080i", EDID.Database.Last().Name);
            Assert.True(File.Exists(Path.Combine(folder, "PRM_PARAM 1080I_1080i.edid")));
            // another EDID of the same names (its serial number differs) gets a file of its own
            string other = Hex("1080i60.txt").Substring(0, 24) + "12345678" + Hex("1080i60.txt").Substring(32);
            EDID.addToDatabase(EDID.Parse(other));
            Assert.Equal("PRM_PARAM 1080I_1080i_2", EDID.Database.Last().Name);
            Assert.Equal(Hex("1080i60.txt"), BitConverter.ToString(File.ReadAllBytes(Path.Combine(folder, "PRM_PARAM 1080I_1080i.edid"))).Replace("-", ""));
            Assert.Equal(other, BitConverter.ToString(File.ReadAllBytes(Path.Combine(folder, "PRM_PARAM 1080I_1080i_2.edid"))).Replace("-", ""));
        }
    }
}
