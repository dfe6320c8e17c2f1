/*
 * Tests the stub content server over plain HTTP, without the app. ContentServer.Start gives the
 * base address, and each test builds its own HttpClient on it. One test checks that a read keeps
 * only the records matching a request parameter that is a record field. The other checks that a
 * POST to a write function raises the count its matching read reports.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Gem2Go.Server;
using Xunit;

namespace Gem2Go.Tests
{
	public class ContentServerTests
	{
		[Fact]
		public async Task ReadFiltersByTheRequestParameters()
		{
			var http = new HttpClient { BaseAddress = new System.Uri(ContentServer.Start()) };

			// gnr is a field of the records and filters; lang is none and doesn't.
			var konfig = JsonNode.Parse(await http.GetStringAsync("/getGmdKonfig?gnr=99002&lang=1")).AsArray();

			Assert.Single(konfig);
			Assert.Equal("Beispielstadt", (string)konfig[0]["mobilename"]);
		}

		[Fact]
		public async Task WriteIsSeenByTheReadItFeeds()
		{
			var http = new HttpClient { BaseAddress = new System.Uri(ContentServer.Start()) };
			// Reads the count of the first value of detail 501 fresh on each call, so the test
			// compares the count before and after the vote rather than a fixed number.
			async Task<int> votesYes() => (int)JsonNode.Parse(await http.GetStringAsync("/TelevotingDetail?gnr=99001&detailonr=501"))[0]["werte"][0]["anzahl"];
			int before = await votesYes();

			// writes.json: setTelevoting feeds TelevotingDetail, counting the votes into werte[].anzahl.
			var answer = await http.PostAsync("/setTelevoting?gnr=99001", new StringContent("{\"onr\":501,\"werteOnrs\":[5011]}", Encoding.UTF8, "application/json"));

			Assert.Equal(1, (int)JsonNode.Parse(await answer.Content.ReadAsStringAsync())["status"]);
			Assert.Equal(before + 1, await votesYes());
		}
	}
}
