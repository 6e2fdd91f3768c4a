// Stands in for the OneDrive archive behind Microsoft Graph: serves a local folder as Graph drive
// items on 127.0.0.1 (children listings and file downloads), as MicrosoftGraphClient reads them.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace GraphServer;

public class DriveItemServer
{
    // The folder ids MicrosoftGraphClient asks for; every other item id is the item's path
    // relative to the served folder.
    private static readonly Dictionary<string, string> KnownFolderIds = new() { ["<sw-folder-id>"] = "SW", ["<hw-folder-id>"] = "HW" };

    private readonly string _root;
    private readonly HttpListener _listener = new();

    private int Port { get; }

    public string BaseUrl => $"http://127.0.0.1:{Port}";

    /// <summary>
    /// Port 0 picks a free loopback port.
    /// </summary>
    public DriveItemServer(string folder, int port = 0)
    {
        _root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        Port = port > 0 ? port : FreePort();
        _listener.Prefixes.Add(BaseUrl + "/");
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public void Stop() => _listener.Close();

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; } // closed by Stop
            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            // Segments are split before unescaping, so an id holding an escaped '/' stays one segment.
            var segments = context.Request.RawUrl!.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            int drives = Array.LastIndexOf(segments, "drives");
            if (segments.Length == 2 && segments[0] == "download" && Resolve(segments[1]) is string file && File.Exists(file))
            {
                Write(response, 200, "application/octet-stream", File.ReadAllBytes(file));
            }
            else if (drives >= 0 && segments.Length == drives + 5 && segments[drives + 2] == "items" && segments[drives + 4] == "children"
                     && Resolve(KnownFolderIds.GetValueOrDefault(segments[drives + 3], segments[drives + 3])) is string folder && Directory.Exists(folder))
            {
                var items = new JsonArray();
                foreach (var entry in Directory.GetFileSystemEntries(folder).Order(StringComparer.Ordinal))
                {
                    items.Add(Item(entry, segments[drives + 1]));
                }
                Write(response, 200, "application/json", Encoding.UTF8.GetBytes(new JsonObject { ["value"] = items }.ToJsonString()));
            }
            else
            {
                var error = new JsonObject { ["error"] = new JsonObject { ["code"] = "itemNotFound", ["message"] = "The resource could not be found." } };
                Write(response, 404, "application/json", Encoding.UTF8.GetBytes(error.ToJsonString()));
            }
        }
        catch (Exception)
        {
            response.Abort();
        }
    }

    /// <summary>
    /// The full path of an item id, or null when it points outside the served folder.
    /// </summary>
    private string? Resolve(string relativePath)
    {
        var full = Path.GetFullPath(Path.Combine(_root, relativePath));
        return full == _root || full.StartsWith(_root + Path.DirectorySeparatorChar) ? full : null;
    }

    private JsonObject Item(string fullPath, string driveId)
    {
        string relative = Path.GetRelativePath(_root, fullPath).Replace('\\', '/');
        string parent = Path.GetDirectoryName(relative)!.Replace('\\', '/');
        bool isFolder = Directory.Exists(fullPath);
        var item = new JsonObject
        {
            ["id"] = relative,
            ["name"] = Path.GetFileName(fullPath),
            ["size"] = isFolder
                ? Directory.EnumerateFiles(fullPath, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length)
                : new FileInfo(fullPath).Length,
            ["lastModifiedDateTime"] = (isFolder ? Directory.GetLastWriteTimeUtc(fullPath) : File.GetLastWriteTimeUtc(fullPath)).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
            // Graph gives the parent as "/drives/{drive-id}/root:/path/of/folder".
            ["parentReference"] = new JsonObject { ["driveId"] = driveId, ["path"] = $"/drives/{driveId}/root:" + (parent.Length > 0 ? "/" + parent : "") },
        };
        if (isFolder)
        {
            item["folder"] = new JsonObject { ["childCount"] = Directory.GetFileSystemEntries(fullPath).Length };
        }
        else
        {
            item["file"] = new JsonObject { ["mimeType"] = "application/octet-stream" };
            item["@microsoft.graph.downloadUrl"] = $"{BaseUrl}/download/{Uri.EscapeDataString(relative)}";
        }
        return item;
    }

    private static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
        response.Close();
    }
}
