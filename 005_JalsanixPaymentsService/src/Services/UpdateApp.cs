/*
 * Checks a remote update API for a newer build of this assembly and, when one is offered,
 * downloads the installer into a local folder and starts it. CheckUpdate reads the API base
 * address, client, site and client name from configuration, builds the request address with
 * BuildFilesUrl, and compares the last dot-separated number of the offered version with the
 * installed file's private build part. The same named HttpClient sends both the check and the
 * download, so the x-client, x-site and User-Agent headers go with both. Any exception inside the
 * check is logged and folded into the returned text, so callers get a string instead of a throw.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using Jalsanix.Payments.Service.Interfaces;

namespace Jalsanix.Payments.Service.Services;

/// <summary>
/// Update check against the update API (the same API and request as the Evo configurator's
/// UpdateApp): GET {Api:Url}/files/37/{version}/{client}/{site}?clientName=..., answered with a
/// list of FileData. An empty string means there is nothing to install; "Actualizando a version
/// X" means the installer was downloaded and started; any other text is an error message.
/// </summary>
public class UpdateApp : IUpdateApp
{
    /// <summary>
    /// System application identifier used in the update request.
    /// </summary>
    public static int SystemApp = 37;

    private readonly IConfiguration _configuration;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<UpdateApp> _logger;

    public UpdateApp(IConfiguration configuration, IHttpClientFactory httpClientFactory, ILogger<UpdateApp> logger)
    {
        _configuration = configuration;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// force skips only the version comparison. A disabled entry, a missing download URL or a file
    /// name that resolves outside the installer folder still return an empty string. startup is
    /// used only in the error log entry.
    /// </summary>
    public async Task<string> CheckUpdate(bool force = false, bool startup = false)
    {
        try
        {
            // With no Api:Url configured, a fixed default base address is used.
            var updateApiUrl = _configuration["Api:Url"] ?? "https://updates.example";
            var assembly = typeof(UpdateApp).Assembly;
            // The version resource of the assembly file on disk supplies two values: FileVersion,
            // which goes into the request path and the User-Agent, and FilePrivatePart, the
            // installed build number compared further down.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // An empty version makes BuildFilesUrl leave out the version, client and site
            // segments.
            var version = fileVersionInfo.FileVersion ?? "";

            var httpClient = _httpClientFactory.CreateClient(nameof(UpdateApp));
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Add("x-client", _configuration["Client"]);
            httpClient.DefaultRequestHeaders.Add("x-site", _configuration["Site"]);
            // The User-Agent product token is the assembly name with the file version, for example
            // Name/1.2.0.45.
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(assembly.GetName().Name!, version));

            var url = BuildFilesUrl(
                baseUrl: updateApiUrl,
                systemApp: SystemApp.ToString(),
                version: version,
                client: int.TryParse(_configuration["Client"], out var client) ? client : 0,
                site: int.TryParse(_configuration["Site"], out var site) ? site : 0,
                clientName: _configuration["ClientName"] ?? "");

            // A non-success status returns the status name in the error text without reading the
            // body.
            var response = await httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
                return $"Error al llamar al API - {response.StatusCode}";

            // Case-insensitive matching lets lower-case JSON keys bind to FileData properties. A
            // body that is not a JSON array throws, and the catch below turns that into error
            // text.
            var files = JsonSerializer.Deserialize<List<FileData>>(await response.Content.ReadAsStringAsync(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // No entry, or a disabled one: nothing to install.
            if (files == null || files.Count == 0)
                return string.Empty;

            // Only the first entry is considered, and it counts as enabled only when Enabled is
            // exactly 1.
            var packageData = files[0];
            if (packageData.Enabled != 1)
                return string.Empty;

            var curVersion = fileVersionInfo.FilePrivatePart;
            var apiVersion = packageData.Version?.Split('.') ?? [];
            var newVersion = apiVersion.Length > 0 && int.TryParse(apiVersion[^1], out var n) ? n : 0;

            // Equal build numbers count as up to date.
            if (!force && newVersion <= curVersion)
                return string.Empty;

            if (string.IsNullOrEmpty(packageData.Url))
                return string.Empty;

            // The installer goes in an installer subfolder of RootDataPath, or of the application
            // base directory. CreateDirectory does nothing when the folder already exists.
            var rootDataPath = _configuration["RootDataPath"] ?? AppContext.BaseDirectory;
            var rootFilesFullPath = Path.GetFullPath(Path.Combine(rootDataPath, "installer"));
            Directory.CreateDirectory(rootFilesFullPath);

            // The file name comes from the API; it must stay inside the installer folder.
            var filename = packageData.FileName ?? $"{newVersion}.exe";
            // GetFullPath resolves ".." segments, so the prefix test below checks the real target.
            // A rooted FileName replaces the folder entirely in Path.Combine and then fails that
            // test. Without a FileName, build 46 is saved as 46.exe.
            var downloadedFilePath = Path.GetFullPath(Path.Combine(rootFilesFullPath, filename));
            // The separator is appended before comparing so that a sibling folder such as
            // installer2 does not pass as a subfolder. The comparison ignores case.
            if (!downloadedFilePath.StartsWith(rootFilesFullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            // ResponseHeadersRead streams the body to disk instead of buffering it whole. A failed
            // download status throws and comes back as error text. FileMode.Create overwrites an
            // earlier file with the same name. Both streams are disposed before the installer
            // starts, so the file is closed when it runs.
            using (var download = await httpClient.GetAsync(packageData.Url, HttpCompletionOption.ResponseHeadersRead))
            {
                download.EnsureSuccessStatusCode();
                await using var stream = await download.Content.ReadAsStreamAsync();
                await using var fileStream = new FileStream(downloadedFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
                await stream.CopyToAsync(fileStream);
            }

            // The installer runs directly without the shell. It gets switches for a silent run
            // with no message boxes that closes running applications. The process is not awaited,
            // so the method returns while the installer is still running.
            Process.Start(new ProcessStartInfo
            {
                FileName = downloadedFilePath,
                WorkingDirectory = rootFilesFullPath,
                Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /FORCECLOSEAPPLICATIONS",
                UseShellExecute = false
            });

            // The reported version is the text sent by the API, not the parsed build number.
            return "Actualizando a version " + packageData.Version;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error al revisar version (startup: {Startup})", startup);
            return "Error al revisar version - " + e.Message;
        }
    }

    /// <summary>
    /// files/{systemApp}[/{version}/{client}/{site}][?clientName=...]
    /// </summary>
    private static string BuildFilesUrl(string baseUrl, string systemApp, string version, int client, int site, string clientName)
    {
        // Without a version, the path is only files/{systemApp}. Client and site are added only
        // together with a version.
        var segments = new List<string> { "files", systemApp };

        if (!string.IsNullOrWhiteSpace(version))
        {
            segments.Add(version);
            segments.Add(client.ToString());
            segments.Add(site.ToString());
        }

        // Each segment is escaped on its own, so the dots in a version stay as they are, while a
        // slash inside a segment becomes %2F and cannot add path levels.
        var relativePath = string.Join("/", segments.Select(Uri.EscapeDataString));
        // The trailing slash makes the relative path append to the base path. Without it, a base
        // ending in /api would lose that segment when the relative path is resolved.
        var uri = new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), relativePath);

        // The query replaces any query already on the base address. The client name is escaped, so
        // "Shop A" is sent as clientName=Shop%20A.
        if (!string.IsNullOrWhiteSpace(clientName))
            return new UriBuilder(uri) { Query = "clientName=" + Uri.EscapeDataString(clientName) }.Uri.ToString();

        return uri.ToString();
    }
}
