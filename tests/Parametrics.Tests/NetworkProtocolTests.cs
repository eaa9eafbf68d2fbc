using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Network;
using Xunit;

namespace Tests
{
    // Common protocol of the first-generation servers; messages go to PARAMETRICS_BROADCAST_ADDR (127.0.0.1 in tests/run.sh).
    public class NetworkProtocolTests
    {
        private static NetworkProtocol Listen(int port, Request.CommandType command, BlockingCollection<Request> received)
        {
            var network = new NetworkProtocol(port);
            network.RegisterEvent(command, received.Add);
            network.StartListening();
            var watch = Stopwatch.StartNew();
            while (!network.IsStarted && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            return network;
        }

        private static Request Next(BlockingCollection<Request> received)
        {
            Assert.True(received.TryTake(out var request, 5000), "no request arrived");
            return request;
        }

        [Fact]
        public void SentRequestReachesTheHandlerOfItsCommandWithAQuotedValueKept()
        {
            var sets = new BlockingCollection<Request>();
            var gets = new BlockingCollection<Request>();
            var network = Listen(34001, Request.CommandType.SET, sets);
            network.RegisterEvent(Request.CommandType.GET, gets.Add);
            try
            {
                NetworkProtocol.Send(new Request(Request.CommandType.SET, "SRV-1", "Name", "Stage left 2"), 34001);
                var request = Next(sets);
                Assert.Equal(Request.CommandType.SET, request.Command);
                Assert.Equal("SRV-1", request.Id);
                Assert.Equal("Name", request.Property);
                Assert.Equal("Stage left 2", request.Value);
                Assert.Empty(gets);
            }
            finally
            {
                network.StopListening();
            }
        }

        [Fact]
        public void SeveralPairsInOneMessageGiveSeveralRequests()
        {
            var answers = new BlockingCollection<Request>();
            var network = Listen(34002, Request.CommandType.ANSWER, answers);
            try
            {
                NetworkProtocol.Send("ANSWER", "SRV-2", "Mode=\"PLAYER\" Name=\"Wall A\" Outputs=\"4\"", 34002);
                var received = new List<Request> { Next(answers), Next(answers), Next(answers) };
                Assert.All(received, r => Assert.Equal("SRV-2", r.Id));
                Assert.Equal(new[] { "Mode", "Name", "Outputs" }, received.ConvertAll(r => r.Property));
                Assert.Equal(new[] { "PLAYER", "Wall A", "4" }, received.ConvertAll(r => r.Value));
            }
            finally
            {
                network.StopListening();
            }
        }

        [Fact]
        public void SameNetworkIsDecidedByTheMask()
        {
            Assert.True(NetworkProtocol.CheckWhetherInSameNetwork("192.168.10.20", "255.255.255.0", "192.168.10.200"));
            Assert.False(NetworkProtocol.CheckWhetherInSameNetwork("192.168.10.20", "255.255.255.0", "192.168.11.20"));
            Assert.False(NetworkProtocol.CheckWhetherInSameNetwork("192.168.10.20", "255.255.255.0", ""));
        }
    }
}
