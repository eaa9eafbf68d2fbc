using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Parametrics.EDID {
    /// <summary>
    /// An EDID (VESA E-EDID: a 128 byte base block, then its extensions), and the EDID database of this computer.
    /// </summary>
    public class EDID {
        private static readonly byte[] Header = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };
        private static ObservableCollection<EDID> _database;
        private readonly byte[] _bytes;

        private EDID(byte[] bytes, string name = null) {
            if (bytes.Length < 128)
                throw new FormatException($"An EDID has at least 128 bytes, this one has {bytes.Length}.");
            if (!bytes.Take(8).SequenceEqual(Header))
                throw new FormatException("This is no EDID: it does not begin with the EDID header 00 FF FF FF FF FF FF 00.");
            _bytes = bytes;
            Name = name;
        }

        /// <summary>Name of the file in the database, null for an EDID that is not from the database.</summary>
        public string Name { get; private set; }

        public string ManufacturerName {
            get {
                var bits = new BitArray(new[] { _bytes[8] << 8 | _bytes[9] });
                return new string(new[] { 10, 5, 0 }.Select(i => Converters.BitArrayToChar(bits[i], bits[i + 1], bits[i + 2], bits[i + 3], bits[i + 4])).ToArray());
            }
        }

        public string MonitorName {
            get {
                foreach (int offset in new[] { 54, 72, 90, 108 }) {
                    if (_bytes[offset] == 0 && _bytes[offset + 1] == 0 && _bytes[offset + 3] == 0xFC) {
                        string text = Encoding.ASCII.GetString(_bytes, offset + 5, 13);
                        int end = text.IndexOf('\n');
                        return (end < 0 ? text : text.Substring(0, end)).TrimEnd(' ');
                    }
                }
                return "";
            }
        }

        /// <summary>Width, height, refresh rate in Hz and interlaced, from the first detailed timing descriptor.</summary>
        public Tuple<int, int, int, bool> DefaultResolution {
            get {
                int d = 54;
                double pixelClock = (_bytes[d] | _bytes[d + 1] << 8) * 10000.0;
                int hActive = _bytes[d + 2] | (_bytes[d + 4] & 0xF0) << 4;
                int hBlank = _bytes[d + 3] | (_bytes[d + 4] & 0x0F) << 8;
                int vActive = _bytes[d + 5] | (_bytes[d + 7] & 0xF0) << 4;
                int vBlank = _bytes[d + 6] | (_bytes[d + 7] & 0x0F) << 8;
                bool interlaced = (_bytes[d + 17] & 0x80) != 0;
                double total = (double)(hActive + hBlank) * (vActive + vBlank);
                int refresh = total == 0 ? 0 : (int)Math.Round(pixelClock / total);
                return Tuple.Create(hActive, interlaced ? vActive * 2 : vActive, refresh, interlaced);
            }
        }

        /// <summary>Short name of the CEA-861 timing of the default resolution, else its {W}x{H}{i|p}{Hz}.</summary>
        public string DefaultResolutionName {
            get {
                var resolution = DefaultResolution;
                int vActive = resolution.Item4 ? resolution.Item2 / 2 : resolution.Item2;
                var timing = CEA_DetailledTimingInformations.InformationList.FirstOrDefault(t => t.HActive == resolution.Item1 && t.VActive == vActive && Math.Round(t.VFreq) == resolution.Item3);
                return timing?.ShortName ?? $"{resolution.Item1}x{resolution.Item2}{(resolution.Item4 ? "i" : "p")}{resolution.Item3}";
            }
        }

        /// <summary>The EDID of the bytes given as hexadecimal text.</summary>
        public static EDID Parse(string text) {
            if (text.Length % 2 != 0 || !text.All(Uri.IsHexDigit))
                throw new FormatException("An EDID is written as hexadecimal text, two digits a byte.");
            return new EDID(Converters.StringToByteArray(text));
        }

        /// <summary>The EDIDs of a text where they are separated by characters that are no hexadecimal digits.</summary>
        public static List<EDID> ParseMultiple(string text) {
            return Regex.Split(text, "[^0-9A-Fa-f]+").Where(s => s.Length > 0).Select(Parse).ToList();
        }

        public override string ToString() {
            return BitConverter.ToString(_bytes).Replace("-", "");
        }

        public override bool Equals(object obj) {
            return obj is EDID other && _bytes.SequenceEqual(other._bytes);
        }

        public override int GetHashCode() {
            return _bytes.Aggregate(17, (hash, b) => hash * 31 + b);
        }

        public static bool operator ==(EDID a, EDID b) {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(EDID a, EDID b) {
            return !(a == b);
        }

        #region Database

        private static string DatabaseFolder {
            get {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Parametrics", "EDID");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>The EDID database: the .edid, .bin (raw bytes) and .txt (hexadecimal text) files of its folder.</summary>
        public static ObservableCollection<EDID> Database {
            get {
                if (_database == null) {
                    _database = new ObservableCollection<EDID>();
                    foreach (string file in Directory.GetFiles(DatabaseFolder)) {
                        try {
                            _database.Add(ReadFile(file));
                        }
                        catch (Exception) {
                            // not an EDID file, or not a valid one: left out of the database
                        }
                    }
                }
                return _database;
            }
        }

        private static EDID ReadFile(string fileName) {
            string name = Path.GetFileNameWithoutExtension(fileName);
            switch (Path.GetExtension(fileName).ToLowerInvariant()) {
                case ".edid":
                case ".bin":
                    return new EDID(File.ReadAllBytes(fileName), name);
                case ".txt":
                    return new EDID(Parse(Regex.Replace(File.ReadAllText(fileName), @"\s", ""))._bytes, name);
                default:
                    throw new FormatException($"{Path.GetFileName(fileName)}: an EDID file is an .edid, .bin or .txt file.");
            }
        }

        /// <summary>Copies an EDID file into the database folder and adds its EDID to the database.</summary>
        public static void addToDatabase(string fileName) {
            EDID edid = ReadFile(fileName);
            ObservableCollection<EDID> database = Database; // read before the file is written, or its first read would list it too
            string target = Path.Combine(DatabaseFolder, Path.GetFileName(fileName));
            if (File.Exists(target)) // the file it replaces, or itself: its entry leaves the database
                database.Remove(database.FirstOrDefault(e => e.Name == edid.Name));
            if (!string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(target)))
                File.Copy(fileName, target, true);
            database.Add(edid);
        }

        /// <summary>Writes an EDID into the database folder, named after its manufacturer, monitor and resolution (then _2, _3 and on, for another EDID of the same names), and adds it to the database.</summary>
        public static void addToDatabase(EDID edid) {
            string baseName = $"{edid.ManufacturerName}_{edid.MonitorName}_{edid.DefaultResolutionName}";
            baseName = string.Concat(baseName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            string name = baseName;
            for (int i = 2; File.Exists(Path.Combine(DatabaseFolder, name + ".edid")); i++)
                name = $"{baseName}_{i}";
            ObservableCollection<EDID> database = Database;
            File.WriteAllBytes(Path.Combine(DatabaseFolder, name + ".edid"), edid._bytes);
            database.Add(new EDID(edid._bytes, name));
        }

        #endregion
    }
}
