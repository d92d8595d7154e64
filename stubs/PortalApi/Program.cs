// Stands in for the legal-acts portal's public API (http://docs-portal.example/ and
// http://docs-test.example/), which can't be had here. The app reaches it through HttpClient's
// default proxy, which stubs/PhonePlatform's PortalApiServer points at http://127.0.0.1:PORT, so
// requests arrive in absolute form and are routed by path.
// Every answer is computed from data.json beside the program; publish, document and registration
// dates are kept there as days before today and turned into dates at request time.
using System.Globalization;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
// --urls or ASPNETCORE_URLS wins; otherwise 127.0.0.1 on --port, 5080 by default.
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration["port"] ?? "5080"}");
}
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

PortalData data = JsonSerializer.Deserialize<PortalData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

// Every block by code, top-level, child (Items) and sub-block (SubBlocks) alike, and each one's parent.
var blocks = new Dictionary<string, BlockData>();
var parents = new Dictionary<string, string>();
void IndexBlocks(IEnumerable<BlockData> list, string parent)
{
    foreach (BlockData block in list)
    {
        blocks[block.Code] = block;
        if (parent != null)
        {
            parents[block.Code] = parent;
        }
        IndexBlocks(block.Items.Concat(block.SubBlocks), block.Code);
    }
}
IndexBlocks(data.Blocks, null);

// Today's date without a time zone, so it is written without an offset.
DateTime Today() => DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);

// True when the block is the given one or lies anywhere below it.
bool IsWithin(string code, string ancestor)
{
    for (; code != null; code = parents.GetValueOrDefault(code))
    {
        if (code == ancestor)
        {
            return true;
        }
    }
    return false;
}

// Sub-blocks are not part of Items: they are served only by ?parent=.
object BlockJson(BlockData block) => new
{
    block.Id,
    block.Name,
    block.ShortName,
    block.Code,
    block.Description,
    block.ImageId,
    block.IsBlocked,
    block.Weight,
    Items = block.Items.Select(BlockJson),
    Section = data.Sections.FirstOrDefault(section => section.Id == block.SectionId),
    block.Categories,
    block.IsAgenciesOfStateAuthorities
};

// "Приказ Министерства ... от 01.12.2026 № 12н<br/>"Об утверждении ..."".
string Title(DocumentData document, DateTime today)
{
    DocumentTypeData type = data.DocumentTypes.First(t => t.Id == document.DocumentTypeId);
    string issuer = type.NoIssuer ? null : document.Issuer ?? data.SignatoryAuthorities.FirstOrDefault(a => a.Id == document.SignatoryAuthorityId)?.Genitive;
    string head = string.Join(" ", new[] { type.Name, issuer }.Where(part => !string.IsNullOrEmpty(part)));
    return $"{head} от {document.DocumentDate(today):dd.MM.yyyy} № {document.Number}<br/>\"{document.Name}\"";
}

object DocumentJson(DocumentData document, DateTime today)
{
    string title = Title(document, today);
    string complexName = title.Replace("<br/>", " ");
    if (document.JdRegNumber != null)
    {
        complexName += $" (Зарегистрирован {document.JdRegDate(today):dd.MM.yyyy} № {document.JdRegNumber})";
    }
    return new
    {
        document.Id,
        document.EoNumber,
        Title = title,
        ComplexName = complexName,
        PublishDateShort = document.PublishDate(today),
        document.PagesCount,
        document.Number,
        DocumentDate = document.DocumentDate(today),
        document.JdRegNumber,
        JdRegDate = document.JdRegDate(today),
        document.Block,
        document.Category,
        document.DocumentTypeId,
        document.SignatoryAuthorityId
    };
}

// Keeps documents whose date lies within KEYFrom..KEYTo (dd.MM.yyyy, both days included).
IEnumerable<DocumentData> Between(IEnumerable<DocumentData> documents, IQueryCollection query, string key, Func<DocumentData, DateTime?> date)
{
    if (DateTime.TryParseExact(query[key + "From"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime from))
    {
        documents = documents.Where(d => date(d) >= from);
    }
    if (DateTime.TryParseExact(query[key + "To"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime to))
    {
        documents = documents.Where(d => date(d) <= to);
    }
    return documents;
}

app.MapGet("/api/publicblocks/", (string parent) =>
{
    if (parent == null)
    {
        return Results.Ok(data.Blocks.Select(BlockJson));
    }
    // An unknown parent has no children.
    IEnumerable<BlockData> children = blocks.TryGetValue(parent, out BlockData block) ? block.Items.Concat(block.SubBlocks) : Enumerable.Empty<BlockData>();
    return Results.Ok(children.Select(BlockJson));
});

app.MapGet("/File/Index/{imageId:guid}", (Guid imageId) =>
{
    BlockData block = blocks.Values.FirstOrDefault(b => b.ImageId == imageId);
    if (block == null)
    {
        return Results.NotFound();
    }
    string[] colors = { "#1f5fa8", "#b03a2e", "#1e8449", "#7d3c98", "#b9770e", "#117a65", "#2e4053", "#a04000" };
    string color = colors[block.Code.Sum(c => c) % colors.Length];
    string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"48\" height=\"48\" viewBox=\"0 0 48 48\">"
        + $"<circle cx=\"24\" cy=\"24\" r=\"23\" fill=\"{color}\"/>"
        + $"<text x=\"24\" y=\"31\" font-family=\"sans-serif\" font-size=\"22\" font-weight=\"bold\" text-anchor=\"middle\" fill=\"#ffffff\">{block.ShortName[0]}</text>"
        + "</svg>";
    return Results.Text(svg, "image/svg+xml");
});

// daily: published today; weekly: since Monday of this week; monthly: since the 1st of this
// month — the calendar periods the app's block page filters by. A block's count includes the
// documents of every block below it.
app.MapGet("/api/blockstatistics/{period}", (string period) =>
{
    DateTime today = Today();
    DateTime? from = period switch
    {
        "daily" => today,
        "weekly" => today.AddDays(-(((int)today.DayOfWeek + 6) % 7)),
        "monthly" => new DateTime(today.Year, today.Month, 1),
        _ => null
    };
    if (from == null)
    {
        return Results.NotFound();
    }
    List<DocumentData> published = data.Documents.Where(d => d.PublishDate(today) >= from && d.PublishDate(today) <= today).ToList();
    var statistics = blocks.Keys
        .Select(code => new { Block = code, DocumentsCount = published.Count(d => IsWithin(d.Block, code)) })
        .Where(statistic => statistic.DocumentsCount > 0);
    return Results.Ok(statistics);
});

app.MapGet("/api/signatoryauthorities/", () => data.SignatoryAuthorities.Select(a => new { a.Id, a.Name }));

// With SignatoryAuthorityId, only the types of documents that authority signed.
app.MapGet("/api/documenttypes/", (Guid? signatoryAuthorityId) =>
{
    IEnumerable<DocumentTypeData> types = data.DocumentTypes;
    if (signatoryAuthorityId != null)
    {
        types = types.Where(t => data.Documents.Any(d => d.SignatoryAuthorityId == signatoryAuthorityId && d.DocumentTypeId == t.Id));
    }
    return types.Select(t => new { t.Id, t.Name });
});

app.MapGet("/api/categories/", (string block) =>
    block != null && blocks.TryGetValue(block, out BlockData found) ? found.Categories : new List<CategoryData>());

// Block takes the block and every block below it. NumberSearchType 3 (what the search page
// sends) finds numbers containing Number; any other value wants the whole number. Name and
// DocumentText are case-insensitive substrings of the title and of the text. SortedBy 1 sorts by
// document date, anything else by publish date; SortDestination 1 is ascending, anything else
// descending.
app.MapGet("/api/documents/", (HttpRequest request) =>
{
    IQueryCollection query = request.Query;
    DateTime today = Today();
    IEnumerable<DocumentData> found = data.Documents;

    string block = query["Block"];
    if (!string.IsNullOrEmpty(block))
    {
        found = found.Where(d => IsWithin(d.Block, block));
    }
    string category = query["Category"];
    if (!string.IsNullOrEmpty(category))
    {
        found = found.Where(d => d.Category == category);
    }
    string number = query["Number"];
    if (!string.IsNullOrEmpty(number))
    {
        found = query["NumberSearchType"] == "3"
            ? found.Where(d => d.Number.Contains(number, StringComparison.OrdinalIgnoreCase))
            : found.Where(d => string.Equals(d.Number, number, StringComparison.OrdinalIgnoreCase));
    }
    string name = query["Name"];
    if (!string.IsNullOrEmpty(name))
    {
        found = found.Where(d => Title(d, today).Contains(name, StringComparison.OrdinalIgnoreCase));
    }
    string eoNumber = query["EoNumber"];
    if (!string.IsNullOrEmpty(eoNumber))
    {
        found = found.Where(d => d.EoNumber.Contains(eoNumber));
    }
    found = Between(found, query, "DocumentDate", d => d.DocumentDate(today));
    found = Between(found, query, "PublishDate", d => d.PublishDate(today));
    found = Between(found, query, "JdRegDate", d => d.JdRegDate(today));
    string regNumber = query["JdRegNumber"];
    if (!string.IsNullOrEmpty(regNumber))
    {
        found = found.Where(d => string.Equals(d.JdRegNumber, regNumber, StringComparison.OrdinalIgnoreCase));
    }
    if (Guid.TryParse(query["SignatoryAuthorityId"], out Guid authorityId))
    {
        found = found.Where(d => d.SignatoryAuthorityId == authorityId);
    }
    string text = query["DocumentText"];
    if (!string.IsNullOrEmpty(text))
    {
        found = found.Where(d => d.Text != null && d.Text.Contains(text, StringComparison.OrdinalIgnoreCase));
    }
    List<Guid> typeIds = query["DocumentTypes"].Select(id => Guid.TryParse(id?.Trim(), out Guid typeId) ? typeId : Guid.Empty).ToList();
    if (typeIds.Any())
    {
        found = found.Where(d => typeIds.Contains(d.DocumentTypeId));
    }

    Func<DocumentData, DateTime> sortKey = query["SortedBy"] == "1" ? d => d.DocumentDate(today) : d => d.PublishDate(today);
    found = query["SortDestination"] == "1"
        ? found.OrderBy(sortKey).ThenBy(d => d.EoNumber)
        : found.OrderByDescending(sortKey).ThenByDescending(d => d.EoNumber);

    List<DocumentData> all = found.ToList();
    int index = int.TryParse(query["Index"], out int i) && i > 0 ? i : 1;
    int pageSize = int.TryParse(query["PageSize"], out int size) && size > 0 ? size : 30;
    return new
    {
        Items = all.Skip((index - 1) * pageSize).Take(pageSize).Select(d => DocumentJson(d, today)),
        ItemsTotalCount = all.Count
    };
});

app.MapGet("/api/document/", (string eoNumber) =>
{
    DocumentData document = data.Documents.FirstOrDefault(d => d.EoNumber == eoNumber);
    return document == null ? Results.NotFound() : Results.Ok(DocumentJson(document, Today()));
});

app.MapGet("/api/documenttext/", (string eoNumber) => data.Documents.Any(d => d.EoNumber == eoNumber && d.Text != null));

// The text opens with the document's title, then the body kept in data.json.
app.MapGet("/api/document/text", (string eoNumber) =>
{
    DocumentData document = data.Documents.FirstOrDefault(d => d.EoNumber == eoNumber);
    if (document == null)
    {
        return Results.NotFound();
    }
    if (document.Text == null)
    {
        return Results.Ok(new { Text = (string)null, Status = "NotFound", Error = "Текст документа отсутствует" });
    }
    string html = $"<p style=\"text-align:center\"><b>{Title(document, Today())}</b></p>{document.Text}";
    return Results.Ok(new { Text = html, Status = "OK", Error = (string)null });
});

app.MapGet("/GetImage", (Guid documentId, int pageNumber) =>
{
    DocumentData document = data.Documents.FirstOrDefault(d => d.Id == documentId);
    if (document == null || pageNumber < 1 || pageNumber > document.PagesCount)
    {
        return Results.NotFound();
    }
    return Results.File(PageImage.Render(documentId, pageNumber), "image/png");
});

app.Run();

/// <summary>
/// Contents of data.json.
/// </summary>
public class PortalData
{
    /// <summary>Sections blocks refer to by SectionId.</summary>
    public List<SectionData> Sections { get; set; }

    /// <summary>Top-level blocks, with their children and sub-blocks inside.</summary>
    public List<BlockData> Blocks { get; set; }

    /// <summary>Signatory authorities.</summary>
    public List<AuthorityData> SignatoryAuthorities { get; set; }

    /// <summary>Document types.</summary>
    public List<DocumentTypeData> DocumentTypes { get; set; }

    /// <summary>Published documents.</summary>
    public List<DocumentData> Documents { get; set; }
}

/// <summary>
/// Section a block is grouped under.
/// </summary>
public class SectionData
{
    /// <summary>Id.</summary>
    public Guid Id { get; set; }

    /// <summary>Name.</summary>
    public string Name { get; set; }

    /// <summary>Weight; heavier sections come first.</summary>
    public int Weight { get; set; }
}

/// <summary>
/// Category of a block.
/// </summary>
public class CategoryData
{
    /// <summary>Name.</summary>
    public string Name { get; set; }

    /// <summary>Code documents refer to.</summary>
    public string Code { get; set; }
}

/// <summary>
/// Block; Items are its children in the tree, SubBlocks are served only by ?parent=.
/// </summary>
public class BlockData
{
    /// <summary>Id.</summary>
    public Guid Id { get; set; }

    /// <summary>Name.</summary>
    public string Name { get; set; }

    /// <summary>Short name.</summary>
    public string ShortName { get; set; }

    /// <summary>Code, unique among all blocks.</summary>
    public string Code { get; set; }

    /// <summary>Description.</summary>
    public string Description { get; set; }

    /// <summary>Id of its image (File/Index/{ImageId}), set when the block has one.</summary>
    public Guid? ImageId { get; set; }

    /// <summary>Blocked flag.</summary>
    public bool IsBlocked { get; set; }

    /// <summary>Weight within its section.</summary>
    public int Weight { get; set; }

    /// <summary>Section id, or null.</summary>
    public Guid? SectionId { get; set; }

    /// <summary>Categories.</summary>
    public List<CategoryData> Categories { get; set; } = new List<CategoryData>();

    /// <summary>True for blocks whose sub-blocks open on their own page.</summary>
    public bool IsAgenciesOfStateAuthorities { get; set; }

    /// <summary>Children in the tree.</summary>
    public List<BlockData> Items { get; set; } = new List<BlockData>();

    /// <summary>Sub-blocks, served by ?parent= only.</summary>
    public List<BlockData> SubBlocks { get; set; } = new List<BlockData>();
}

/// <summary>
/// Signatory authority.
/// </summary>
public class AuthorityData
{
    /// <summary>Id.</summary>
    public Guid Id { get; set; }

    /// <summary>Name.</summary>
    public string Name { get; set; }

    /// <summary>Name in the genitive, as it stands in titles.</summary>
    public string Genitive { get; set; }
}

/// <summary>
/// Document type.
/// </summary>
public class DocumentTypeData
{
    /// <summary>Id.</summary>
    public Guid Id { get; set; }

    /// <summary>Name.</summary>
    public string Name { get; set; }

    /// <summary>True when titles of this type name no issuer ("Федеральный закон от ...").</summary>
    public bool NoIssuer { get; set; }
}

/// <summary>
/// Document; its dates are kept as days before today.
/// </summary>
public class DocumentData
{
    /// <summary>Id, the key of its page images.</summary>
    public Guid Id { get; set; }

    /// <summary>EO number, unique.</summary>
    public string EoNumber { get; set; }

    /// <summary>Code of its block.</summary>
    public string Block { get; set; }

    /// <summary>Category code, or null.</summary>
    public string Category { get; set; }

    /// <summary>Document type id.</summary>
    public Guid DocumentTypeId { get; set; }

    /// <summary>Signatory authority id, or null.</summary>
    public Guid? SignatoryAuthorityId { get; set; }

    /// <summary>Issuer in the genitive for the title, when not the authority's.</summary>
    public string Issuer { get; set; }

    /// <summary>Document number.</summary>
    public string Number { get; set; }

    /// <summary>The act's own name, "О ...".</summary>
    public string Name { get; set; }

    /// <summary>Days between publishing and today.</summary>
    public int PublishDaysAgo { get; set; }

    /// <summary>Days between signing and today.</summary>
    public int DocumentDaysAgo { get; set; }

    /// <summary>Minjust registration number, or null.</summary>
    public string JdRegNumber { get; set; }

    /// <summary>Days between registration and today, or null.</summary>
    public int? JdRegDaysAgo { get; set; }

    /// <summary>Number of page images.</summary>
    public int PagesCount { get; set; }

    /// <summary>HTML text, or null when it has none.</summary>
    public string Text { get; set; }

    /// <summary>Publish date counted back from today.</summary>
    public DateTime PublishDate(DateTime today) => today.AddDays(-PublishDaysAgo);

    /// <summary>Signing date counted back from today.</summary>
    public DateTime DocumentDate(DateTime today) => today.AddDays(-DocumentDaysAgo);

    /// <summary>Registration date counted back from today, or null.</summary>
    public DateTime? JdRegDate(DateTime today) => JdRegDaysAgo == null ? null : today.AddDays(-JdRegDaysAgo.Value);
}
