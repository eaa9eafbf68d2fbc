/*
 * Carries a plain-text command protocol over UDP broadcast. A listener thread receives datagrams
 * on one port, splits each one into Request objects (one per property), and passes each to the
 * handler registered for its command type. The static Send methods broadcast replies or commands
 * through one shared socket created in the static constructor. The paired port constants let a
 * client and a server reach each other. Errors go through Log, which appends to a file, so callers
 * see no exceptions from receiving, parsing or sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Net.NetworkInformation;

namespace Network
{
    /// <summary>
    /// One parsed command for a single device id and a single property/value pair; the string
    /// "None" marks a property or value that was not given.
    /// </summary>
    public class Request
    {
        public enum CommandType { GET, SET, START, STOP, ANSWER }

        public CommandType Command { get; set; }
        public string Id { get; set; }
        public string Property { get; set; }
        public string Value { get; set; }

        public Request(CommandType command, string id, string property = "None", string value = "None")
        {
            Command = command;
            Id = id;
            Property = property;
            Value = value;
        }
    }

    public class NetworkProtocol
    {
        public delegate void RequestHandler(Request request);

        /// <summary>
        /// The ports are crossed: the client listens where the server sends and vice versa, so each
        /// side passes its peer's listen port to Send.
        /// </summary>
        public const int CLIENT_LISTEN_PORT = 33342;
        public const int CLIENT_SEND_PORT = 33343;
        public const int SERVER_LISTEN_PORT = 33343;
        public const int SERVER_SEND_PORT = 33342;
        /// <summary>
        /// Read once when the type is initialised; Send parses it with IPAddress.Parse, so an
        /// unparsable value makes every send fail into its catch.
        /// </summary>
        public static readonly string BROADCAST_ADDR = Environment.GetEnvironmentVariable("PARAMETRICS_BROADCAST_ADDR") ?? "255.255.255.255";

        /// <summary>
        /// Holds one delegate per command type; RegisterEvent combines repeated registrations into
        /// a multicast delegate.
        /// </summary>
        private Dictionary<Request.CommandType, RequestHandler> eventTable;
        private bool isRunning;
        private int listenPort;
        private UdpClient listener;
        private Thread thread;
        /// <summary>
        /// A single unbound IPv4 UDP socket shared by every instance and by both Send overloads.
        /// </summary>
        private static Socket socket;

        /// <summary>
        /// Becomes true once a UdpClient is bound to listenPort and is never set back to false.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Only stores the port to bind; no socket is opened until Listen runs.
        /// </summary>
        public NetworkProtocol(int port)
        {
            eventTable = new Dictionary<Request.CommandType, RequestHandler>();
            isRunning = false;
            IsStarted = false;
            
            listenPort = port;
        }

        /// <summary>
        /// Runs Listen on a new foreground thread, which keeps the process alive until
        /// StopListening marks it as background.
        /// </summary>
        public void StartListening()
        {
            thread = new Thread(new ThreadStart(Listen));
            thread.Name = "Network Thread : Listener";
            thread.Start();
        }

        /// <summary>
        /// The outer loop rebinds after any failure, such as a port in use or a socket error,
        /// waiting 500 ms between attempts; the inner loop blocks on Receive, one datagram at a
        /// time.
        /// </summary>
        public void Listen()
        {
            isRunning = true;
            while (isRunning == true)
            {
                try
                {
                    listener = new UdpClient(listenPort);
                    IsStarted = true;
                    while (isRunning == true)
                    {
                        IPEndPoint groupEndPoint = new IPEndPoint(IPAddress.Any, listenPort);
                        // Blocks until a datagram arrives; StopListening closes the client, which
                        // makes this throw and ends both loops.
                        byte[] bytes = listener.Receive(ref groupEndPoint);
                        var requests = ParseMessage(Encoding.ASCII.GetString(bytes, 0, bytes.Length));
                        foreach (var request in requests)
                        {
                            // Keys are unique, so this finds at most one delegate, and it yields
                            // null when no handler is registered for the command.
                            var handler = eventTable.Where(node => node.Key == request.Command).Select(node => node.Value).SingleOrDefault();
                            if (handler != null)
                            {
                                // A handler's exception is logged for that request only, so later
                                // requests in the datagram and the socket itself are unaffected.
                                try
                                {
                                    handler(request);
                                }
                                catch (Exception exception)
                                {
                                    Log("3x010 " + exception.Message);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // After StopListening the close-induced exception is expected, so it is
                    // neither logged nor waited on.
                    if (isRunning == true)
                    {
                        Log("3x020 " + exception.Message);
                        Thread.Sleep(500);
                    }
                }
                finally
                {
                    // Closes each client before the outer loop creates the next one on the same
                    // port.
                    listener?.Close();
                }
            }
        }

        /// <summary>
        /// Must follow StartListening, since thread is dereferenced here; closing the listener
        /// unblocks the pending Receive.
        /// </summary>
        public void StopListening()
        {
            isRunning = false;
            thread.IsBackground = true;
            listener?.Close();
        }

        /// <summary>
        /// Expects "COMMAND id [prop[=value] ...]". For example, SET dev1 gain="5" mode yields the
        /// tokens SET, dev1, gain=5 and mode, which give the requests (SET, dev1, gain, 5) and
        /// (SET, dev1, mode, None).
        /// </summary>
        private List<Request> ParseMessage(string message)
        {
            var requests = new List<Request>();
            try
            {
                var tokens = new List<string>();
                // Only CR and LF are trimmed, which drops the "\r" that both Send overloads
                // append; leading or trailing spaces still produce empty tokens.
                foreach (var token in ParseText(message.Trim(new char[] { '\r', '\n' }), ' ', '"'))
                    tokens.Add(token);
                // A message without both a command and an id yields an empty list.
                if (tokens.Count < 2) return requests;
                Request.CommandType command = Request.CommandType.ANSWER;
                // Matching is case-sensitive, and an unknown command discards the whole message.
                switch (tokens[0])
                {
                    case "ANSWER": command = Request.CommandType.ANSWER; break;
                    case "GET": command = Request.CommandType.GET; break;
                    case "SET": command = Request.CommandType.SET; break;
                    case "START": command = Request.CommandType.START; break;
                    case "STOP": command = Request.CommandType.STOP; break;
                    default: return requests;
                }
                string id = tokens[1];
                string[] parameters = tokens.Skip(2).ToArray();
                if (parameters.Length > 0)
                {
                    foreach (var parameter in parameters)
                    {
                        // Splitting at the first '=' only lets a value itself contain '='.
                        var split = parameter.Split(new char[] { '=' }, 2);
                        if (split.Length == 1)
                            requests.Add(new Request(command, id, split[0], "None"));
                        else if (split.Length == 2)
                            requests.Add(new Request(command, id, split[0], split[1]));
                    }
                }
                else
                {
                    // A bare "COMMAND id" still produces one request so that handlers are invoked.
                    requests.Add(new Request(command, id, "None", "None"));
                }
            }
            catch (Exception exception)
            {
                // On an exception the requests built so far are still returned.
                Log("3x030 " + exception.Message);
            }
            return requests;
        }

        /// <summary>
        /// Multiple handlers for one command run in registration order; if one throws, the rest are
        /// skipped for that request.
        /// </summary>
        public void RegisterEvent(Request.CommandType command, RequestHandler handler)
        {
            if (eventTable.ContainsKey(command) == false)
                eventTable.Add(command, handler);
            else
                eventTable[command] += handler;
        }

        static NetworkProtocol()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.EnableBroadcast = true;
        }

        /// <summary>
        /// The parameters string is sent verbatim, with no quoting; the caller must format it as
        /// prop=value tokens.
        /// </summary>
        public static void Send(string command, string id, string parameters, int port)
        {
            try
            {
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(BROADCAST_ADDR), port);
                string message = command + " " + id + " " + parameters;
                byte[] bytes = Encoding.ASCII.GetBytes(message + "\r");
                socket.SendTo(bytes, endpoint);
            }
            catch (Exception exception)
            {
                NetworkProtocol.Log("3x040 " + exception.Message);
            }
        }

        /// <summary>
        /// Always sends exactly one Property="Value" pair; the quotes let ParseText on the receiver
        /// keep spaces in the value, e.g. ANSWER dev1 name="a b". Failures here are discarded
        /// without logging.
        /// </summary>
        public static void Send(Request request, int port)
        {
            try
            {
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(BROADCAST_ADDR), port);
                string message = request.Command.ToString() + " " + request.Id + " " + request.Property + "=\"" + request.Value + "\"";
                byte[] bytes = Encoding.ASCII.GetBytes(message + "\r");
                lock (socket)
                {
                    socket.SendTo(bytes, endpoint);
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Uses the first interface whose Name equals adapterName exactly and formats it as
        /// uppercase hex pairs joined by colons, e.g. 00:1A:2B:3C:4D:5E; returns null if there is
        /// no match or on error.
        /// </summary>
        public static string GetMacId(string adapterName)
        {
            try
            {
                NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var network in networks)
                {
                    if (network.Name == adapterName)
                    {
                        PhysicalAddress address = network.GetPhysicalAddress();
                        byte[] bytes = address.GetAddressBytes();
                        string macId = "";
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            macId += bytes[i].ToString("X2");
                            if (i != bytes.Length - 1) macId += ":";
                        }
                        return macId;
                    }
                }
            }
            catch (Exception exception)
            {
                NetworkProtocol.Log("3x060 " + exception.Message);
            }
            return null;
        }

        /// <summary>
        /// Splits on the delimiter except inside quotes. A quote opens only at the start of the
        /// line or right after '=', and closes only before a delimiter or the end of the line.
        /// Quote characters are dropped. Consecutive delimiters yield empty tokens, and the final
        /// token is always yielded, so an empty line gives one empty token.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> ParseText(string line, char delimiter, char textQualifier)
        {
            if (line == null) yield break;
            char prevChar = '\0';
            char nextChar = '\0';
            char currentChar = '\0';
            bool inString = false;
            var token = new System.Text.StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                currentChar = line[i];
                if (i > 0) prevChar = line[i - 1]; else prevChar = '\0';
                if (i + 1 < line.Length) nextChar = line[i + 1]; else nextChar = '\0';
                if (currentChar == textQualifier && (prevChar == '\0' || prevChar == '=') && !inString)
                {
                    inString = true;
                    continue;
                }
                if (currentChar == textQualifier && (nextChar == '\0' || nextChar == delimiter) && inString)
                {
                    inString = false;
                    continue;
                }
                if (currentChar == delimiter && !inString)
                {
                    yield return token.ToString();
                    // Clears the builder so it can be reused for the next token.
                    token = token.Remove(0, token.Length);
                    continue;
                }
                token = token.Append(currentChar);
            }
            yield return token.ToString();
        }

        public static bool CheckWhetherInSameNetwork(string firstIP, string subNetMask, string secondIP)
        {
            if (secondIP == null || secondIP == String.Empty) return false;
            uint subnet = ConvertIPToUint(subNetMask);
            uint ip1 = ConvertIPToUint(firstIP);
            uint ip2 = ConvertIPToUint(secondIP);
            uint result1 = ip1 & subnet;
            uint result2 = ip2 & subnet;
            if (result1 == result2) return true;
            else return false;
        }

        /// <summary>
        /// Byte order is reversed, with the first octet in the low byte; because all three
        /// addresses are converted the same way, the masked comparison is still correct. Only the
        /// first four bytes are read.
        /// </summary>
        private static uint ConvertIPToUint(string ipAddress)
        {
            IPAddress address = IPAddress.Parse(ipAddress);
            byte[] bytes = address.GetAddressBytes();
            uint uintAddress = (uint)bytes[3] << 24;
            uintAddress += (uint)bytes[2] << 16;
            uintAddress += (uint)bytes[1] << 8;
            uintAddress += (uint)bytes[0];
            return uintAddress;
        }

        /// <summary>
        /// Serialises writers within this process so that appended lines do not interleave.
        /// </summary>
        static object _logLock = new object();
        /// <summary>
        /// Appends a timestamped line to a file named after the process at the root of D:, falls
        /// back to W:, and drops the message silently if both writes fail.
        /// </summary>
        public static void Log(string message)
        {
            lock (_logLock)
            {
                string processName;
                using (var process = Process.GetCurrentProcess())
                    processName = process.ProcessName;
                try
                {
                    string LogFilePath = @"D:\" +
                        processName + ".log";
                    var lines = new List<string>();
                    lines.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " +
                        processName + " " + message);
                    File.AppendAllLines(LogFilePath, lines);
                }
                catch
                {
                    try
                    {
                        string LogFilePath = @"W:\" +
                            processName + ".log";
                        var lines = new List<string>();
                        lines.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " +
                            processName + " " + message);
                        File.AppendAllLines(LogFilePath, lines);
                    }
                    catch
                    {

                    }
                }
            }
        }
    }
}
