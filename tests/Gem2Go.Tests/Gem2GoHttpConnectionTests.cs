using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.json;
using Gem2Go.Server;
using Xunit;

namespace Gem2Go.Tests
{
    // Gem2GoHttpConnection.ServerUrl is static: every test class that sets it joins this collection.
    [Collection("ServerUrl")]
    public class Gem2GoHttpConnectionTests
    {
        // The fields of a getGmdKonfig record this test reads.
        public class gmdKonfig : jsonDataItem
        {
            public string mobilename { get; set; }
        }

        [Fact]
        public async Task ReadSendsGnrAndParametersAndReadsTheRecords()
        {
            Gem2GoHttpConnection.ServerUrl = ContentServer.Start();

            // gnr comes from the connection ...
            var byGnr = await new Gem2GoHttpConnection(99002).getDataList<gmdKonfig>("getGmdKonfig");
            // ... the other parameters from the call; gnr 0 is not sent, so it filters nothing.
            var byParameter = await new Gem2GoHttpConnection(0).getDataList<gmdKonfig>("getGmdKonfig", new KeyValuePair<string, string>("domain", "musterdorf.example"));

            Assert.Equal("Beispielstadt", Assert.Single(byGnr).mobilename);
            Assert.Equal(99001, Assert.Single(byParameter).gnr);
        }

        [Fact]
        public async Task FailedReadGivesNull()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Gem2GoHttpConnection.ServerUrl = "http://127.0.0.1:" + closedPort;

            Assert.Null(await new Gem2GoHttpConnection(99001).getDataList<gmdKonfig>("getGmdKonfig"));
        }
    }
}
