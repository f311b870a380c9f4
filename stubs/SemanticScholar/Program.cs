// Replacement for the Semantic Scholar Graph API (https://api.semanticscholar.org/graph/v1), which Pelvetro's
// reference search calls through ISematicScholorApi: paper/search, paper/{id}, paper/{id}/references and
// paper/{id}/citations, all GET, errors as JSON {message, code}. It answers from the papers in papers.json beside
// it (--data <file> for another), keeping the fields asked for, and counting references and citations from the
// references the papers list. It listens on this machine only, http://127.0.0.1:5180 (--urls to change it);
// Pelvetro reaches it when its configuration value SemanticScholarAddress is http://127.0.0.1:5180/graph/v1.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5180");
WebApplication app = builder.Build();

string dataFile = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "papers.json");
List<JsonObject> papers = JsonNode.Parse(File.ReadAllText(dataFile))!.AsArray().Select(paper => paper!.AsObject()).ToList();

RouteGroupBuilder api = app.MapGroup("/graph/v1");

api.MapGet("/paper/search", (string? query, string? fields, int? limit, int? offset) => Answer(fields, requested =>
{
    string[] terms = Regex.Matches((query ?? string.Empty).ToLowerInvariant(), @"\w+").Select(match => match.Value).ToArray();
    if (terms.Length == 0)
        return Error(400, "Missing required parameter: 'query'");

    List<JsonNode> found = papers.Where(paper => terms.All(SearchText(paper).Contains))
        .OrderByDescending(paper => terms.Count(((string?)paper["title"] ?? string.Empty).ToLowerInvariant().Contains))
        .ThenByDescending(paper => Citations(paper).Count())
        .Select(paper => (JsonNode)Select(paper, requested)).ToList();
    return Results.Json(Page(found, offset, limit));
}));

// The id may carry its slashes encoded (DOI:10.1103%2F...) or plain (DOI:10.1103/...), then /references or /citations.
api.MapGet("/paper/{**id}", (string id, string? fields, int? limit, int? offset) => Answer(fields, requested =>
{
    string? list = new[] { "references", "citations" }.FirstOrDefault(name => id.EndsWith("/" + name));
    JsonObject? paper = Find(list == null ? id : id[..^(list.Length + 1)]);
    if (paper == null)
        return Error(404, "Paper not found");
    if (list == null)
        return Results.Json(Select(paper, requested));

    IEnumerable<JsonNode> related = list == "references"
        ? References(paper).Select(cited => new JsonObject { ["citedPaper"] = Select(cited, requested) })
        : Citations(paper).Select(citing => new JsonObject { ["citingPaper"] = Select(citing, requested) });
    return Results.Json(Page(related.ToList(), offset, limit));
}));

app.Run();

IResult Error(int code, string message) => Results.Json(new { message, code = code.ToString() }, statusCode: code);

IResult Answer(string? fields, Func<string[], IResult> answer) =>
    answer((fields ?? "title").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

JsonObject? Find(string id)
{
    id = Uri.UnescapeDataString(id);
    int colon = id.IndexOf(':');
    string? idType = colon < 0 ? null : id[..colon].ToUpperInvariant() switch
    {
        "DOI" => "DOI", "ARXIV" => "ArXiv", "CORPUSID" => "CorpusId", _ => null
    };
    if (idType == null)
        return papers.FirstOrDefault(paper => (string?)paper["paperId"] == id);
    return papers.FirstOrDefault(paper => string.Equals(paper["externalIds"]?[idType]?.ToString(), id[(colon + 1)..], StringComparison.OrdinalIgnoreCase));
}

IEnumerable<JsonObject> References(JsonObject paper) =>
    (paper["references"]?.AsArray() ?? new JsonArray()).Select(reference => Find((string)reference!)).OfType<JsonObject>();

IEnumerable<JsonObject> Citations(JsonObject paper) => papers.Where(citing => References(citing).Contains(paper));

string SearchText(JsonObject paper) => string.Join(" ", new[] { paper["title"], paper["abstract"], paper["venue"], paper["journal"]?["name"] }
    .Select(node => (string?)node).Concat(paper["authors"]?.AsArray().Select(author => (string?)author!["name"]) ?? [])).ToLowerInvariant();

JsonObject Select(JsonObject paper, string[] requested)
{
    JsonObject result = new() { ["paperId"] = paper["paperId"]?.DeepClone() };
    foreach (string field in requested)
    {
        result[field] = field switch
        {
            "referenceCount" => References(paper).Count(),
            "citationCount" => Citations(paper).Count(),
            _ => paper[field]?.DeepClone(),
        };
    }
    return result;
}

JsonObject Page(List<JsonNode> items, int? offset, int? limit)
{
    // Limits outside 1 to 1000 are clamped here rather than refused. Search takes up to 1000 too,
    // while the Graph API's search takes no more than 100.
    int start = Math.Max(offset ?? 0, 0), count = Math.Clamp(limit ?? 100, 1, 1000);
    JsonObject page = new() { ["total"] = items.Count, ["offset"] = start, ["data"] = new JsonArray(items.Skip(start).Take(count).ToArray()) };
    if (start + count < items.Count)
        page["next"] = start + count;
    return page;
}
