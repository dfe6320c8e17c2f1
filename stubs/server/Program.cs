// Stand-in for the municipality content server that the app reads its content from; the real one
// can't be had here. It speaks the protocol of DESIGN.md ("Protocol"):
// - GET /{funktion}?k=v…  answers data/{funktion}_{gnr}.xml as text/xml where that file exists (the tile
//   menu), else a JSON array: the records of data/{funktion}.json plus the stored writes that join this
//   read, keeping those where every request parameter that the record also has as a field (name compared
//   case-insensitively) holds the same value. An unknown funktion answers [].
// - POST /{funktion} with a JSON object stores it (with the query parameters) in memory and answers it
//   back with "status": 1 and "success": true, overlaid by the "answer" of its entry in data/writes.json.
// data/writes.json, per write function: "joins" = the read (or reads) whose answer lists the stored writes;
// "id" = a field that gets a new number on each write (answered too); "answer" = fields of the answer;
// "record" = fields the stored write gets besides its values (the message a test push sends);
// "stamp" = a field that gets the time the write came in (the date a review or an enquiry shows);
// "lists" = fields that become an array of records, the n-th made of the n-th element of each named
// array of the write (an enquiry's photos from "files" and "fileNames"); "lookups" = fields taken
// from "field" of the first record of the data file "file" that has, for each "match" pair
// fileField: writeField, the write's value (the name of an enquiry's category);
// "feeds" = reads whose records summarise the writes: for each record (or each element of its array
// "in"), "field" becomes "count" (the record's value plus the number of matching writes), "avg" (the
// average of the writes' "of" values), "exists" (true if any write matches) or "add" (the matching writes
// are added to the record's array "field", a place's reviews). A write matches when, for
// each "match" pair recordField: writeField, the write's value (or one element of it) equals the record's.
// "accounts" = a data file the write must match: unless a record of it has the write's values in each
// field of "match", the write is refused (status 0, success false) and not stored (a wrong password).
// "session" = reads that answer only within a session: their request must carry the write's "id" field
// naming a stored write, and records with the fields of "by" must hold that write's values (whose card).
// "ends" = the write function whose stored writes with the same "id" value this write removes (logout).
// "deletes" = {"when", "of"}: a write whose field "when" is true is not stored but removes the stored
// write of the same function whose "id" is the write's field "of" (a review deleted by its author).
// data/reads.json, per read function: "asker" = request parameters that tell who asks, not which records
// (a ranking answers every player, the asker's own row among them): they filter nothing; "names" =
// request parameters that filter another field of the records (an enquiry's detail asks "detailonr" for
// its "onr"); "contains" = request parameters that keep the records where one of the named fields
// contains the parameter (a full-text search); "among" = a request parameter holding a comma-separated
// list that keeps the records whose named field is one of them (the tiles a search looks in); "ranks" =
// a ranking of what the players reported (the stations found in a hunt): the asking player (request
// parameter "by", the same field of the writes) gets the points of their stored writes of "writes" whose
// field named in "among" holds one of the request's list named there, each distinct value worth field
// "of" of the record of data file "file" whose field "match" holds it; the points are added to the
// player's record, or make a record of the "asker" parameters; then the records are ordered by "field",
// best first, and "rank" numbers them from 1.
// /plb/PayLifeBalanceInquiry/: the prepaid-card balance service, see MapBalanceInquiry.
// GET or HEAD /files/{name} answers data/files/{name} with the content type of its extension (the
// attachments and PDFs the content links to); "{server}" in a read's answer stands for this server's
// own address, so that the data files can link to those files.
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
		// No watch on the settings files: a test process starts a server for each app start.
		args = args.Append("--hostBuilder:reloadConfigOnChange=false").ToArray();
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
					if (Values(rule["joins"]).Any(j => Same(j, funktion)))
						records.AddRange(writes.Select(w => (JsonObject)w.DeepClone()));
					foreach (var feed in (rule["feeds"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
						if (Same(Str(feed["read"]), funktion))
							foreach (var record in records)
								Feed(record, feed, writes);
				}
			}
			var filters = request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
			foreach (var asker in ReadObject("reads.json")[funktion]?["asker"] as JsonArray ?? new JsonArray())
				filters.Remove(Str(asker));
			foreach (var (name, field) in ReadObject("reads.json")[funktion]?["names"] as JsonObject ?? new JsonObject())
				if (filters.Remove(name, out string value))
					filters[Str(field)] = value;
			foreach (var (name, fields) in ReadObject("reads.json")[funktion]?["contains"] as JsonObject ?? new JsonObject())
				if (filters.Remove(name, out string text))
					records = records.Where(r => fields.AsArray().Any(f => (Str(r[Str(f)]) ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))).ToList();
			foreach (var (name, field) in ReadObject("reads.json")[funktion]?["among"] as JsonObject ?? new JsonObject())
				if (filters.Remove(name, out string list))
					records = records.Where(r => list.Split(',').Contains(Str(r[Str(field)]))).ToList();
			foreach (var (write, rule) in ReadObject("writes.json"))
				if (rule["session"] is JsonObject session && session["reads"].AsArray().Any(r => Same(Str(r), funktion)))
				{
					string idField = Str(rule["id"]);
					JsonObject login;
					lock (stored)
						login = stored.GetValueOrDefault(write)?.LastOrDefault(w => Str(w[idField]) == filters.GetValueOrDefault(idField));
					if (login == null)
						return Results.Text("[]", "application/json");
					foreach (var by in session["by"].AsArray())
						filters[Str(by)] = Str(login[Str(by)]);
				}
			if (ReadObject("reads.json")[funktion]?["ranks"] is JsonObject ranks)
				lock (stored)
					records = Rank(records.Where(r => filters.All(q => Matches(r, q.Key, q.Value))).ToList(), ranks, ReadObject("reads.json")[funktion]["asker"].AsArray(),
						request.Query, stored.GetValueOrDefault(Str(ranks["writes"])) ?? new List<JsonObject>());
			var answer = records.Where(r => filters.All(q => Matches(r, q.Key, q.Value)));
			return Results.Text(JsonSerializer.Serialize(answer).Replace("{server}", request.Scheme + "://" + request.Host), "application/json");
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
			if (rule?["accounts"] is JsonObject accounts && !ReadArray(Str(accounts["file"])).OfType<JsonObject>()
					.Any(a => accounts["match"].AsArray().All(m => Str(a[Str(m)]) == Str(record[Str(m)]))))
				return Results.Text(new JsonObject { ["status"] = 0, ["success"] = false }.ToJsonString(), "application/json");
			if (Str(rule?["id"]) is string idField)
				record[idField] = Interlocked.Increment(ref nextId);
			foreach (var (name, value) in rule?["record"] as JsonObject ?? new JsonObject())
				record[name] = value?.DeepClone();
			if (Str(rule?["stamp"]) is string stamp)
				record[stamp] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
			foreach (var (name, fields) in rule?["lists"] as JsonObject ?? new JsonObject())
				if (record[Str(fields.AsObject().First().Value)] is JsonArray first)
					record[name] = new JsonArray(first.Select((_, i) => (JsonNode)new JsonObject(fields.AsObject()
						.Select(f => KeyValuePair.Create(f.Key, (record[Str(f.Value)] as JsonArray)?.ElementAtOrDefault(i)?.DeepClone())))).ToArray());
			foreach (var (name, lookup) in rule?["lookups"] as JsonObject ?? new JsonObject())
				if (ReadArray(Str(lookup["file"])).OfType<JsonObject>().FirstOrDefault(r => lookup["match"].AsObject().All(m => Str(r[m.Key]) == Str(record[Str(m.Value)]))) is JsonObject found)
					record[name] = found[Str(lookup["field"])]?.DeepClone();
			lock (stored)
			{
				if (Str(rule?["ends"]) is string ends && ReadObject("writes.json")[ends] is JsonObject endRule)
					stored.GetValueOrDefault(ends)?.RemoveAll(w => Str(w[Str(endRule["id"])]) == Str(record[Str(endRule["id"])]));
				if (!stored.ContainsKey(funktion))
					stored[funktion] = new List<JsonObject>();
				if (rule?["deletes"] is JsonObject deletes && Str(record[Str(deletes["when"])]) == "true")
					stored[funktion].RemoveAll(w => Str(w[Str(rule["id"])]) == Str(record[Str(deletes["of"])]));
				else
					stored[funktion].Add(record);
			}

			var answer = (JsonObject)record.DeepClone();
			answer["status"] = 1;
			answer["success"] = true;
			foreach (var (name, value) in rule?["answer"] as JsonObject ?? new JsonObject())
				answer[name] = value?.DeepClone();
			return Results.Text(answer.ToJsonString(), "application/json");
		});

		MapBalanceInquiry(app);
		app.MapMethods("/files/{name}", new[] { "GET", "HEAD" }, (string name) =>
		{
			string file = Path.Combine(DataDir, "files", Path.GetFileName(name));
			if (!File.Exists(file))
				return Results.NotFound();
			new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(file, out string type);
			return Results.File(file, type ?? "application/octet-stream");
		});
		return app;
	}

	// The prepaid-card balance service (an outside service the shopping-card page calls, reached through
	// shoppingcardView.BalanceInquiryUrl): GET …/ opens a session (cookie JSESSIONID); POST …/j_security_check
	// with j_username (card number) and j_password (control number) in that session answers the card's page
	// from data/PayLifeBalanceInquiry.json: "Remaining Balance" with the balance in <b>, then its receipts
	// as a table. A number that names no card, or no session, gets the login page again with its refusal.
	static void MapBalanceInquiry(WebApplication app)
	{
		var sessions = new HashSet<string>();
		const string path = "/plb/PayLifeBalanceInquiry/";
		const string loginPage = "<html><body><h1>Balance Inquiry</h1>{0}<form method=\"post\" action=\"j_security_check\">"
			+ "<input name=\"j_username\"/><input name=\"j_password\" type=\"password\"/></form></body></html>";

		app.MapGet(path, (HttpResponse response) =>
		{
			string id = Guid.NewGuid().ToString("N").ToUpperInvariant();
			lock (sessions)
				sessions.Add(id);
			response.Headers["Set-Cookie"] = "JSESSIONID=" + id + "; Path=/plb";
			return Results.Content(string.Format(loginPage, ""), "text/html");
		});

		app.MapPost(path + "j_security_check", async (HttpRequest request) =>
		{
			var form = await request.ReadFormAsync();
			bool inSession;
			lock (sessions)
				inSession = sessions.Contains(request.Cookies["JSESSIONID"] ?? "");
			var card = ReadArray("PayLifeBalanceInquiry.json").OfType<JsonObject>().FirstOrDefault(c =>
				Str(c["kartennummer"]) == form["j_username"].ToString() && Str(c["kontrollnummer"]) == form["j_password"].ToString());
			if (!inSession || card == null)
				return Results.Content(string.Format(loginPage, "<p class=\"error\">Invalid card number or control number.</p>"), "text/html");

			var page = new System.Text.StringBuilder("<html><body><h1>Balance Inquiry</h1><p>Card " + card["kartennummer"] + "</p>");
			page.Append("<p>Remaining Balance: <b>" + card["guthaben"] + " EUR</b></p>");
			if (card["kassabons"] is JsonArray receipts && receipts.Count > 0)
			{
				page.Append("<table><tr><td>Datum</td><td>Terminal</td><td>Händler</td><td>Beleg</td><td>Karte</td><td>Währung</td><td>Art</td><td>Betrag</td><td></td></tr>");
				foreach (var r in receipts.OfType<JsonObject>())
					page.Append("<tr><td>" + r["datum"] + "</td><td>" + r["terminal"] + "</td><td>" + r["haendler"] + "</td><td>" + r["beleg"]
						+ "</td><td>Gutscheinkarte</td><td>EUR</td><td>Kauf</td><td>" + r["betrag"] + "</td><td><a href=\"beleg?nr=" + r["beleg"] + "\">Details</a></td></tr>");
				page.Append("</table>");
			}
			page.Append("</body></html>");
			return Results.Content(page.ToString(), "text/html");
		});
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
				case "add":
					if (!(target[field] is JsonArray))
						target[field] = new JsonArray();
					foreach (var hit in hits)
						((JsonArray)target[field]).Add(hit.DeepClone());
					break;
			}
		}
	}

	// The "ranks" entry of reads.json applied to the records a read answers (see the top).
	static List<JsonObject> Rank(List<JsonObject> records, JsonObject ranks, JsonArray asker, IQueryCollection query, List<JsonObject> writes)
	{
		string by = Str(ranks["by"]), field = Str(ranks["field"]), player = query[by].ToString();
		var (list, station) = ranks["among"].AsObject().Single();
		var found = writes.Where(w => Same(Str(w[by]), player) && query[list].ToString().Split(',').Contains(Str(w[Str(station)]))).Select(w => Str(w[Str(station)])).Distinct().ToList();
		if (player != "" && found.Count > 0)
		{
			var row = records.FirstOrDefault(r => Same(Str(r[by]), player));
			if (row == null)
				records.Add(row = new JsonObject(asker.Select(a => KeyValuePair.Create(Str(a), (JsonNode)query[Str(a)].ToString()))));
			row[field] = Number(row[field]) + found.Sum(f => ReadArray(Str(ranks["file"])).OfType<JsonObject>()
				.Where(r => Str(r[Str(ranks["match"])]) == f).Sum(r => Number(r[Str(ranks["of"])])));
		}
		records = records.OrderByDescending(r => Number(r[field])).ToList();
		for (int i = 0; i < records.Count; i++)
			records[i][Str(ranks["rank"])] = i + 1;
		return records;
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
