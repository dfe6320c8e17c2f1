// Stand-in for the municipality content server that the app reads its content from; the real one
// can't be had here. It speaks the protocol of DESIGN.md ("Protocol"):
// - GET /{funktion}?k=v…  answers data/{funktion}_{gnr}.xml as text/xml where that file exists (the tile
//   menu), else a JSON array: the records of data/{funktion}.json plus the stored writes that join this
//   read, keeping those where every request parameter that the record also has as a field (name compared
//   case-insensitively) holds the same value. An unknown funktion answers [].
// - POST /{funktion} with a JSON object stores it (with the query parameters) in memory and answers it
//   back with "status": 1 and "success": true, overlaid by the "answer" of its entry in data/writes.json.
// data/writes.json, per write function: "joins" = the read whose answer lists the stored writes;
// "id" = a field that gets a new number on each write (answered too); "answer" = fields of the answer;
// "feeds" = reads whose records summarise the writes: for each record (or each element of its array
// "in"), "field" becomes "count" (the record's value plus the number of matching writes), "avg" (the
// average of the writes' "of" values) or "exists" (true if any write matches). A write matches when, for
// each "match" pair recordField: writeField, the write's value (or one element of it) equals the record's.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Gem2Go.Server;

public static class ContentServer
{
	static readonly string DataDir = Path.Combine(Path.GetDirectoryName(typeof(ContentServer).Assembly.Location), "data");

	// dotnet run --project stubs/server -- --urls http://127.0.0.1:5080
	public static void Main(string[] args)
	{
		Build(args, null).Run();
	}

	// Starts the server in this process on a free 127.0.0.1 port and returns its base address,
	// e.g. "http://127.0.0.1:54321".
	public static string Start()
	{
		var app = Build(new string[0], "http://127.0.0.1:0");
		app.StartAsync().GetAwaiter().GetResult();
		return app.Urls.First();
	}

	static WebApplication Build(string[] args, string urls)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = DataDir });
		if (urls != null)
			builder.Logging.ClearProviders(); // inside another process: no log lines on its screen
		urls ??= builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
		foreach (var url in urls.Split(';'))
			if (!new Uri(url).IsLoopback)
				throw new ArgumentException("The content server stand-in binds loopback only, not " + url);
		builder.WebHost.UseUrls(urls);

		var app = builder.Build();
		var stored = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
		int nextId = 1000;

		app.MapGet("/{funktion}", (string funktion, HttpRequest request) =>
		{
			string xml = DataFile(funktion + "_" + request.Query["gnr"] + ".xml");
			if (xml != null)
				return Results.Text(File.ReadAllText(xml), "text/xml");

			var records = ReadArray(funktion + ".json").OfType<JsonObject>().ToList();
			lock (stored)
			{
				foreach (var (write, rule) in ReadObject("writes.json"))
				{
					var writes = stored.GetValueOrDefault(write) ?? new List<JsonObject>();
					if (Same(Str(rule["joins"]), funktion))
						records.AddRange(writes.Select(w => (JsonObject)w.DeepClone()));
					foreach (var feed in (rule["feeds"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
						if (Same(Str(feed["read"]), funktion))
							foreach (var record in records)
								Feed(record, feed, writes);
				}
			}
			var answer = records.Where(r => request.Query.All(q => Matches(r, q.Key, q.Value)));
			return Results.Text(JsonSerializer.Serialize(answer), "application/json");
		});

		app.MapPost("/{funktion}", async (string funktion, HttpRequest request) =>
		{
			string body = await new StreamReader(request.Body).ReadToEndAsync();
			var record = new JsonObject();
			foreach (var q in request.Query)
				record[q.Key] = q.Value.ToString();
			foreach (var (name, value) in string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject())
				record[name] = value?.DeepClone();

			var rule = ReadObject("writes.json").FirstOrDefault(p => Same(p.Key, funktion)).Value as JsonObject;
			if (Str(rule?["id"]) is string idField)
				record[idField] = Interlocked.Increment(ref nextId);
			lock (stored)
			{
				if (!stored.ContainsKey(funktion))
					stored[funktion] = new List<JsonObject>();
				stored[funktion].Add(record);
			}

			var answer = (JsonObject)record.DeepClone();
			answer["status"] = 1;
			answer["success"] = true;
			foreach (var (name, value) in rule?["answer"] as JsonObject ?? new JsonObject())
				answer[name] = value?.DeepClone();
			return Results.Text(answer.ToJsonString(), "application/json");
		});

		return app;
	}

	// One "feeds" entry of writes.json applied to one record of the read.
	static void Feed(JsonObject record, JsonObject feed, List<JsonObject> writes)
	{
		var targets = feed["in"] == null ? new List<JsonObject> { record } : (record[Str(feed["in"])] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
		foreach (var target in targets)
		{
			var hits = writes.Where(w => feed["match"].AsObject().All(m => Values(w[Str(m.Value)]).Contains(Str(target[m.Key])))).ToList();
			string field = Str(feed["field"]);
			switch (Str(feed["op"]))
			{
				case "count":
					target[field] = Number(target[field]) + hits.Count;
					break;
				case "avg":
					if (hits.Count > 0)
						target[field] = hits.Average(w => Number(w[Str(feed["of"])]));
					break;
				case "exists":
					if (hits.Count > 0)
						target[field] = true;
					break;
			}
		}
	}

	// A record passes a request parameter unless it has that field with another value.
	static bool Matches(JsonObject record, string name, string value)
	{
		var field = record.FirstOrDefault(p => Same(p.Key, name));
		return field.Key == null || Str(field.Value) == value;
	}

	static string DataFile(string name) =>
		Directory.EnumerateFiles(DataDir).FirstOrDefault(f => Same(Path.GetFileName(f), name));

	static JsonArray ReadArray(string name) =>
		DataFile(name) is string f ? JsonNode.Parse(File.ReadAllText(f)).AsArray() : new JsonArray();

	static JsonObject ReadObject(string name) =>
		DataFile(name) is string f ? JsonNode.Parse(File.ReadAllText(f)).AsObject() : new JsonObject();

	static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

	// A JSON value as the string a query parameter would carry (strings unquoted).
	static string Str(JsonNode node) =>
		node is JsonValue v && v.TryGetValue<string>(out var s) ? s : node?.ToJsonString();

	static IEnumerable<string> Values(JsonNode node) =>
		node is JsonArray a ? a.Select(Str) : new[] { Str(node) };

	static double Number(JsonNode node) =>
		node == null ? 0 : double.Parse(Str(node), CultureInfo.InvariantCulture);
}
