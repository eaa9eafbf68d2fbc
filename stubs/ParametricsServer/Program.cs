// Stand-in for a Parametrics display server: there is no device here, so this program plays one server of each
// generation, to run Parametrics against. It is no device and changes nothing on this machine: what it is sent
// changes only its own state, which it reports back.
// - first generation: Common's NetworkProtocol (GET, SET and START on SERVER_LISTEN_PORT, ANSWER to CLIENT_LISTEN_PORT);
// - second generation: mDNS records published by MDNSAddress, and "\r\n"-ended JSON over TCP.
// Usage: ParametricsServer [EDID files (.edid or .bin: raw bytes; .txt: hexadecimal text) of the displays connected to it]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Parametrics.EDID;

namespace ParametricsServer
{
    internal static class Program
    {
        public const int Outputs = 4;

        private static void Main(string[] args)
        {
            new FirstGenerationServer(args).Start();
            var secondGeneration = new SecondGenerationServer(args);
            secondGeneration.Start();
            Console.CancelKeyPress += (sender, e) => secondGeneration.Stop();
            Console.WriteLine("Parametrics stand-in server: running until Ctrl+C");
            Thread.Sleep(Timeout.Infinite);
        }

        // EDIDs of the displays connected to the outputs, read from the files named on the command line
        public static List<EDID> ReadEdids(string[] files)
        {
            return files.Select(file => EDID.Parse(Path.GetExtension(file).ToLowerInvariant() == ".txt"
                ? Regex.Replace(File.ReadAllText(file), @"\s", "")
                : BitConverter.ToString(File.ReadAllBytes(file)).Replace("-", ""))).ToList();
        }
    }
}
