// Replacement for the publisher's location server (publisher.example/Locations/...), from which Pelvetro's public
// library and document locations read, by GET, {location}/SymList.xml and {location}/{version zip file} (SymList,
// SymLocation, HTTPComm). It serves the folder Locations beside it (--root <folder> for another), which holds location
// folders as Pelvetro's publishing leaves them: each location's files, and its Published folder with SymList.xml and
// the zip file of each version. A file is served as it stands; a version's zip file that isn't there is made as
// publishing makes it, from the files that the version lists in SymList.xml. It listens on this machine only,
// http://127.0.0.1:5181 (--urls to change it). A location is named by its Published folder or by its own folder:
// Pelvetro's configuration value PublisherAddress set to http://127.0.0.1:5181/ makes its default locations
// (Libraries, Documents) and references, and its example files, read from here.
using System.IO.Compression;
using System.Xml.Linq;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5181");
WebApplication app = builder.Build();

string root = Path.GetFullPath(app.Configuration["root"] ?? Path.Combine(AppContext.BaseDirectory, "Locations"));

app.MapGet("/{**path}", (string? path) =>
{
    string file = Path.GetFullPath(Path.Combine(root, string.Join('/', (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries))));
    if (Path.GetRelativePath(root, file).StartsWith(".."))
        return Results.NotFound();
    if (!File.Exists(file) && !File.Exists(Path.Combine(Path.GetDirectoryName(file)!, "SymList.xml")))   // a location named by its folder, as the publisher's address names it
        file = Path.Combine(Path.GetDirectoryName(file)!, "Published", Path.GetFileName(file));
    if (File.Exists(file))
        return Results.File(file, Path.GetExtension(file) == ".xml" ? "application/xml" : "application/octet-stream");
    byte[]? zip = ZipOfVersion(file);
    return zip == null ? Results.NotFound() : Results.File(zip, "application/zip");
});

app.Run();

// The files of a version, from the location folder above Published, each at the path SymList.xml gives it.
byte[]? ZipOfVersion(string zipFile)
{
    string published = Path.GetDirectoryName(zipFile)!;
    string symList = Path.Combine(published, "SymList.xml");
    if (!File.Exists(symList))
        return null;
    XElement? version = XElement.Load(symList).Elements("Version").FirstOrDefault(v => (string?)v.Attribute("fileName") == Path.GetFileName(zipFile));
    if (version == null)
        return null;

    string location = Path.GetDirectoryName(published)!;
    using MemoryStream stream = new();
    using (ZipArchive archive = new(stream, ZipArchiveMode.Create))
    {
        foreach (string relativePath in version.Elements().Select(file => (string?)file.Attribute("fileName")).OfType<string>())
            archive.CreateEntryFromFile(Path.Combine(location, relativePath.Replace('\\', '/')), relativePath);
    }
    return stream.ToArray();
}
