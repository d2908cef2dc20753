/*
 * Checks a remote update service for a newer build of the running program and, if the user agrees,
 * downloads and runs its installer. The constructor stores the API base URL in a static field and
 * prepares one HttpClient with client and site headers and a User-Agent. CheckUpdate merges two
 * JSON settings files to get client, site and client name, and builds the query URL through
 * BuildFilesUrl. It reads the first package entry, compares versions and asks the user.
 * DownloadFileV2Async then saves the installer and StartProcess launches it elevated and exits the
 * application. Failures are shown in message boxes and not rethrown.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jalsanix.Payments.Service.Services;

namespace Jalsanix.Payments.Configurator.Evo.Services;

/// <summary>
/// Update Config.
/// </summary>
public class UpdateApp
{
    /// <summary>
    /// Base URL for the update API.
    /// </summary>
    public static string UpdateApiUrl;
    /// <summary>
    /// System application identifier used in the update request.
    /// </summary>
    public static int SystemApp = 37;
    /// <summary>
    /// Configuration interface for accessing app settings.
    /// </summary>
    private readonly IConfiguration _configuration;
    /// <summary>
    /// HTTP client for making API calls to check for updates.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Constructor of the "UpdateApp" class
    /// </summary>
    /// <param name="configuration"></param>
    public UpdateApp(IConfiguration configuration)
    {
        _configuration = configuration;
        // UpdateApiUrl is static, so each new instance overwrites it for every other instance.
        UpdateApiUrl = _configuration["Api:Url"] ?? "https://updates.example";
        
        var targetFramework = "N/A";
        var assembly = Assembly.GetExecutingAssembly();
        var attribute = assembly.GetCustomAttribute<System.Runtime.Versioning.TargetFrameworkAttribute>();
        // FrameworkName has the form ".NETCoreApp,Version=v8.0", so the text after '=' gives
        // "v8.0"; without an '=' the header keeps "N/A".
        if (attribute != null && attribute.FrameworkName.Contains('='))
        {
            targetFramework = attribute.FrameworkName.Split('=')[1];
        }
        
        _httpClient = new HttpClient();
        _httpClient.DefaultRequestHeaders.Clear();
        // These headers come from IConfiguration, while the URL built in CheckUpdate takes Client
        // and Site from the merged JSON files, so the two sources can differ.
        _httpClient.DefaultRequestHeaders.Add("x-client", _configuration["Client"]);
        _httpClient.DefaultRequestHeaders.Add("x-site", _configuration["Site"]);
        _httpClient.DefaultRequestHeaders.UserAgent.Clear();
        _httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(".NET",
            targetFramework));
        _httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(assembly.GetName().Name,
            FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion));
        _httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("(+" + UpdateApiUrl + ")"));
    }
    /// <summary>
    /// Checks for updates by calling the update API.
    /// If a new version is available, it downloads and installs it.
    /// </summary>
    /// <param name="force"></param>
    /// <returns></returns>
    public async Task CheckUpdate(bool force = false)
    {
        try
        {
            var rootDataPath = _configuration["RootDataPath"] ?? "C:\\JalsanixDocs\\WebApi_Payments_Service\\";
            var settingsPath = Path.Combine(rootDataPath, "Data", "settings.json");
            var appSettingsPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "appsettings.json"));
            
            // appsettings.json, one folder above the base directory, is merged first and
            // settings.json second, so keys present in both take the settings.json value.
            var mergedSettings = new JObject();
            
            if (File.Exists(appSettingsPath))
            {
                var appSettingsContent = await File.ReadAllTextAsync(appSettingsPath);
                var appSettingsJson = JsonConvert.DeserializeObject<JObject>(appSettingsContent);
                if (appSettingsJson != null)
                    mergedSettings.Merge(appSettingsJson);
            }
            
            if (File.Exists(settingsPath))
            {
                var settingsContent = await File.ReadAllTextAsync(settingsPath);
                var settingsJson = JsonConvert.DeserializeObject<JObject>(settingsContent);
                if (settingsJson != null)
                    mergedSettings.Merge(settingsJson);
            }
            
            var version = FileVersionInfo.GetVersionInfo(Environment.ProcessPath!).FileVersion ?? "";
            // int.Parse below throws FormatException on non-numeric values; the outer catch turns
            // that into an error message. The defaults parse to 0.
            var clientStr = mergedSettings["Client"]?.ToString() ?? "000000";
            var siteStr = mergedSettings["Site"]?.ToString() ?? "00";
            var clientName = mergedSettings["ClientName"]?.ToString() ?? "";
            
            var url = BuildFilesUrl(
                baseUrl: UpdateApiUrl,
                systemApp: SystemApp.ToString(),
                version: version,
                client: int.Parse(clientStr),
                site: int.Parse(siteStr),
                clientName: clientName
            );
            
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                MessageBox.Show($"Error al llamar al API - {response.StatusCode}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            var responseString = await response.Content.ReadAsStringAsync();
            
            var files = JsonConvert.DeserializeObject<List<FileData>>(responseString);
            
            // Validate that we have at least one file data entry
            if (files == null || files.Count == 0)
            {
                // A forced check stays silent when nothing is returned, while a manual check tells
                // the user.
                if (!force)
                    MessageBox.Show("No se encontraron actualizaciones disponibles.", "Actualización", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // Only the first entry is used, and a disabled entry ends the check without a message.
            var packageData = files[0];
            
            // Check if the update is enabled
            if (packageData.Enabled != 1)
                return;
            
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Environment.ProcessPath!);
            var curVersion = fileVersionInfo.FilePrivatePart;
            var apiVersion = packageData.Version?.Split('.') ?? [];
            var newVersion = apiVersion.Length > 0 ? int.Parse(apiVersion[^1]) : 0;
            
            if (!force && newVersion <= curVersion)
            {
                MessageBox.Show("Tiene la ultima version: " + packageData.Version, 
                    "Actualización", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Information);
                return;
            }
            var result = MessageBox.Show("Se encuentra disponible una nueva version: " + packageData.Version +". ¿Deseas actualizar a la ultima version disponible?",
                "Version Actual: " + fileVersionInfo.FileVersion,
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question);
            if (result != DialogResult.Yes)
                return;
            
            var rootFilesPath = Path.Combine(rootDataPath, "installer");
            Directory.CreateDirectory(rootFilesPath);
            
            // Use the filename from the API response, or generate one from version
            var filename = packageData.FileName ?? $"{newVersion}.exe";
            var rootFilesFullPath = Path.GetFullPath(rootFilesPath);
            var downloadedFilePath = Path.GetFullPath(Path.Combine(rootFilesFullPath, filename));
            // The trailing separator keeps a sibling such as "installer2" from matching the
            // "installer" prefix; a file name that resolves outside the installer folder ends the
            // check without downloading.
            var rootFilesPrefix = rootFilesFullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                  + Path.DirectorySeparatorChar;
            if (!downloadedFilePath.StartsWith(rootFilesPrefix, StringComparison.OrdinalIgnoreCase))
                return;
            
            if (string.IsNullOrEmpty(packageData.Url))
                return;
            
            // Download the file
            await DownloadFileV2Async(packageData.Url, downloadedFilePath);
            
            // Start the installer
            StartProcess(downloadedFilePath, "/VERYSILENT /SUPPRESSMSGBOXES /FORCECLOSEAPPLICATIONS");
        }
        catch (Exception e)
        {
            MessageBox.Show("Error al revisar version - " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
    /// <summary>
    /// Builds the queries for the url
    /// </summary>
    /// <param name="baseUrl"></param>
    /// <param name="systemApp"></param>
    /// <param name="version"></param>
    /// <param name="client"></param>
    /// <param name="site"></param>
    /// <param name="clientName"></param>
    /// <returns></returns>
    /// <exception cref="UriFormatException"></exception>
    private string BuildFilesUrl(
        string baseUrl,
        string systemApp,
        string version,
        int client,
        int site,
        string clientName)
    {
        var segments = new List<string>
        {
            "files",
            systemApp
        };

        if (!string.IsNullOrWhiteSpace(version))
        {
            segments.Add(version);
            segments.Add(client.ToString());
            segments.Add(site.ToString());
        }

        // Each segment is escaped on its own before joining, so a '/' inside a value is encoded
        // and adds no extra path level.
        var relativePath = string.Join("/", segments.Select(Uri.EscapeDataString));
        var uri = new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), relativePath);

        if (!string.IsNullOrWhiteSpace(clientName))
        {
            // The query holds only the clientName parameter, escaped so spaces and '&' stay inside
            // the value.
            var builder = new UriBuilder(uri)
            {
                Query = "clientName=" + Uri.EscapeDataString(clientName)
            };

            return builder.Uri.ToString();
        }
        return uri.ToString();
    }
    /// <summary>
    /// Downloads a file from the specified URL and saves it to the destination path.
    /// </summary>
    /// <param name="fileUrl"></param>
    /// <param name="destinationPath"></param>
    /// <returns></returns>
    /// <exception cref="HttpRequestException"></exception>
    private async Task DownloadFileV2Async(string fileUrl, string destinationPath)
    {
        // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk instead
        // of buffered in memory. A failure status throws HttpRequestException, which CheckUpdate's
        // catch reports.
        var response = await _httpClient.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();

        using var stream = await response.Content.ReadAsStreamAsync();
        // FileMode.Create overwrites an earlier download of the same name; the last argument
        // enables asynchronous file I/O.
        using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write,
            FileShare.None, 8192, true);
        await stream.CopyToAsync(fileStream);
    }
    /// <summary>
    /// Starts a process with the specified file path and arguments.
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="arguments"></param>
    /// <returns></returns>
    private bool StartProcess(string filePath, string arguments)
    {
        if (!File.Exists(filePath))
            return false;
        
        // The "runas" verb requests elevation and takes effect only with UseShellExecute set to
        // true.
        var processStartInfo = new ProcessStartInfo
        {
            FileName = filePath,
            WorkingDirectory = Path.GetDirectoryName(filePath),
            Arguments = arguments,
            UseShellExecute = true,
            Verb = "runas",
            WindowStyle = ProcessWindowStyle.Minimized
        };
        try
        {
            Process.Start(processStartInfo);
            // The application exits right after launching so the installer can replace its files.
            // If the start fails, for example when elevation is declined, the exception is shown
            // and the application keeps running.
            Application.Exit();
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al iniciar el proceso de actualizacion: " + ex.Message);
            return false;
        }
    }
}
