// Stand-in for the cloud file storage service that FenbeTec (part 008) talks to over HTTP + XML: not the real service.
// It answers on 127.0.0.1 (port chosen at run time), one request at a time, from an in-memory tree of folders and files
// with one account that its caller sets up. WebRequest.RegisterPrefix("https://", server) routes the client's https:// URLs to it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace StorageService
{
  /// <summary>
  /// Runs on a background thread that takes connections one after another. Answer reads the request
  /// head byte by byte up to the blank line and then reads Content-Length body bytes, sending 100
  /// Continue first when an Expect header came. It then routes on the last path segment. A
  /// webrelay/directdownload path returns a file's bytes as an attachment: 403 unless the third
  /// segment is an issued token, and 404 when no file has the fi id. Every other known call gets an
  /// XML reply rooted in its own name, or in aaa for acquiretoken. That reply's status holds
  /// Handle's code, with 12 for malformed XML and 999 for any other exception.
  /// requestservicegateway checks the MD5 of the lowercased password. acquiretoken checks the 3DES
  /// password and issues the token that later calls carry, in the body or, for uploads, in tk. An
  /// upload opens with initbinaryupload, appends with resumebinaryupload, and stores the file at
  /// finishbinaryupload only when the byte count matches the declared size.
  /// </summary>
  public class StorageServer : IWebRequestCreate
  {
    private class Entry { public long ID, Parent; public string Name; public bool IsFolder; public byte[] Data = new byte[0]; }
    private class Upload { public long Parent; public string Name; public Entry Target; public int Size; public MemoryStream Data = new MemoryStream(); }

    private readonly string _userID, _password, _progKey;
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly List<Entry> _entries = new List<Entry>();
    private readonly HashSet<string> _tokens = new HashSet<string>();
    private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
    private long _nextID = 1;

    public int Port { get; private set; }

    /// <summary>Sets up the one account; progKey is the application's key, which the client encrypts the password with.</summary>
    public StorageServer(string userID, string password, string progKey)
    {
      _userID = userID;
      _password = password;
      _progKey = progKey;
      Add(0, "", true);
      _listener.Start();
      Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
      new Thread(Serve) { IsBackground = true }.Start();
    }

    // https://host/path?query becomes http://127.0.0.1:port/path?query
    public WebRequest Create(Uri uri)
    {
      return WebRequest.Create("http://127.0.0.1:" + Port + uri.PathAndQuery);
    }

    private string Host { get { return "127.0.0.1:" + Port; } }

    private void Serve()
    {
      while (true)
      {
        using (TcpClient connection = _listener.AcceptTcpClient())
        {
          try { Answer(connection.GetStream()); }
          catch (IOException) { }
        }
      }
    }

    private void Answer(NetworkStream net)
    {
      StringBuilder head = new StringBuilder();
      while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
      {
        int b = net.ReadByte();
        if (b < 0) return;
        head.Append((char)b);
      }
      string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
      Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      foreach (string line in lines.Skip(1))
        headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
      byte[] body = new byte[headers.ContainsKey("Content-Length") ? int.Parse(headers["Content-Length"]) : 0];
      if (headers.ContainsKey("Expect")) Write(net, "100 Continue", null, null);
      for (int read = 0; read < body.Length; )
      {
        int n = net.Read(body, read, body.Length - read);
        if (n == 0) return;
        read += n;
      }

      Uri uri = new Uri("http://" + Host + lines[0].Split(' ')[1]);
      NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
      string[] path = uri.AbsolutePath.Trim('/').Split('/');
      if (path[0] == "webrelay" && path[1] == "directdownload")
      {
        Entry file = _entries.Find(e => !e.IsFolder && e.ID.ToString() == query["fi"]);
        string status = !_tokens.Contains(path[2]) ? "403 Forbidden" : file == null ? "404 Not Found" : "200 OK";
        Write(net, status, file == null ? null : "Content-Disposition: attachment;filename=\"" + file.Name + "\"\r\n", file == null ? new byte[0] : file.Data);
        return;
      }
      string[] calls = { "requestservicegateway", "acquiretoken", "getmysyncfolder", "browse", "propfind", "create", "remove",
                         "initbinaryupload", "resumebinaryupload", "finishbinaryupload" };
      string call = path[path.Length - 1];
      if (!calls.Contains(call))
      {
        Write(net, "404 Not Found", null, new byte[0]);
        return;
      }
      XElement reply = new XElement(call == "acquiretoken" ? "aaa" : call, new XElement("status", 0));
      int code;
      try { code = Handle(call, body, query, reply); }
      catch (XmlException) { code = 12; }
      catch (Exception) { code = 999; }
      reply.Element("status").Value = code.ToString();
      Write(net, "200 OK", null, Encoding.UTF8.GetBytes(reply.ToString()));
    }

    private static void Write(Stream net, string status, string headers, byte[] body)
    {
      string head = "HTTP/1.1 " + status + "\r\n";
      if (body != null) head += headers + "Content-Length: " + body.Length + "\r\nConnection: close\r\n";
      byte[] bytes = Encoding.UTF8.GetBytes(head + "\r\n");
      net.Write(bytes, 0, bytes.Length);
      if (body != null) net.Write(body, 0, body.Length);
    }

    // Fills the reply and returns the status code that RequestError knows.
    private int Handle(string call, byte[] body, NameValueCollection query, XElement reply)
    {
      if (call.EndsWith("binaryupload"))
        return HandleUpload(call, body, query, reply);

      XElement request = XElement.Parse(Encoding.UTF8.GetString(body));
      if (request.Name != reply.Name) return 12; // a request is rooted like its reply
      if ((string)request.Element("userid") != _userID) return 2;
      if (call == "requestservicegateway")
      {
        string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(_password.ToLower()))).Replace("-", "");
        if (!md5.Equals((string)request.Element("password"), StringComparison.OrdinalIgnoreCase)) return 2;
        reply.Add(new XElement("servicegateway", Host));
        return 0;
      }
      if (call == "acquiretoken")
      {
        if (Decrypt((string)request.Element("symmetrypwd")) != _password) return 2;
        string token = Guid.NewGuid().ToString("N");
        _tokens.Add(token);
        reply.Add(new XElement("token", token), new XElement("inforelay", Host), new XElement("webrelay", Host), new XElement("jobrelay", Host));
        return 0;
      }
      if (!_tokens.Contains((string)request.Element("token"))) return 2;

      switch (call)
      {
        case "getmysyncfolder":
          reply.Add(new XElement("id", _entries[0].ID));
          return 0;
        case "browse":
          Entry folder = Folder((long)request.Element("folderid"));
          if (folder == null) return 218;
          reply.Add(new XElement("parentfolder", new XElement("id", folder.ID)));
          foreach (Entry e in _entries.Where(e => e.Parent == folder.ID))
            reply.Add(new XElement(e.IsFolder ? "folder" : "file", new XElement("id", e.ID), new XElement("display", Encode(e.Name)),
                                   new XElement(e.IsFolder ? "treesize" : "size", Size(e))));
          return 0;
        case "propfind":
          long parent = (long)request.Element("parent");
          if (Folder(parent) == null) return 218;
          Entry found = Child(parent, Decode((string)request.Element("find")));
          reply.Add(new XElement("type", found == null ? "system.notfound" : found.IsFolder ? "system.folder" : "system.file"));
          if (found != null) reply.Add(new XElement("id", found.ID));
          return 0;
        case "create":
          parent = (long)request.Element("parent");
          string name = Decode((string)request.Element("display"));
          int code = CheckNewName(parent, name);
          if (code != 0) return code;
          reply.Add(new XElement("id", Add(parent, name, true).ID));
          return 0;
        default: // remove: the ids of the files, joined by commas
          List<Entry> files = ((string)request.Element("id")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(id => _entries.Find(e => !e.IsFolder && e.ID == long.Parse(id))).ToList();
          if (files.Contains(null)) return 219;
          _entries.RemoveAll(files.Contains);
          return 0;
      }
    }

    private int HandleUpload(string call, byte[] body, NameValueCollection query, XElement reply)
    {
      if (!_tokens.Contains(query["tk"] ?? "")) return 2;
      if (call == "initbinaryupload")
      {
        Upload upload = new Upload { Parent = long.Parse(query["pa"]), Name = Decode(query["na"]), Size = int.Parse(query["fs"]) };
        if (query["fi"] != null)
        {
          upload.Target = _entries.Find(e => !e.IsFolder && e.ID.ToString() == query["fi"]);
          if (upload.Target == null) return 219;
        }
        else
        {
          int code = CheckNewName(upload.Parent, upload.Name);
          if (code != 0) return code;
        }
        string transactionID = Guid.NewGuid().ToString("N");
        _uploads[transactionID] = upload;
        reply.Add(new XElement("transid", transactionID));
        return 0;
      }
      Upload running;
      if (!_uploads.TryGetValue(query["tx"] ?? "", out running)) return 251;
      if (call == "resumebinaryupload")
      {
        running.Data.Write(body, 0, body.Length);
        return 0;
      }
      _uploads.Remove(query["tx"]);
      if (running.Data.Length != running.Size) return 225;
      Entry file = running.Target ?? Add(running.Parent, running.Name, false);
      file.Data = running.Data.ToArray();
      reply.Add(new XElement("fileid", file.ID));
      return 0;
    }

    private Entry Add(long parent, string name, bool isFolder)
    {
      Entry entry = new Entry { ID = _nextID++, Parent = parent, Name = name, IsFolder = isFolder };
      _entries.Add(entry);
      return entry;
    }

    private Entry Folder(long id) { return _entries.Find(e => e.IsFolder && e.ID == id); }

    private Entry Child(long parent, string name) { return _entries.Find(e => e.Parent == parent && e.Name == name); }

    private int CheckNewName(long parent, string name)
    {
      if (Folder(parent) == null) return 218;
      if (string.IsNullOrWhiteSpace(name)) return 211;
      return Child(parent, name) != null ? 214 : 0;
    }

    private long Size(Entry entry)
    {
      return entry.IsFolder ? _entries.Where(e => e.Parent == entry.ID).Sum(e => Size(e)) : entry.Data.Length;
    }

    private static string Encode(string text) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }

    private static string Decode(string base64) { return Encoding.UTF8.GetString(Convert.FromBase64String(base64)); }

    // The client sends the password 3DES-encrypted (ECB, PKCS7) with the first 24 characters of the application's key.
    private string Decrypt(string base64)
    {
      try
      {
        TripleDES des = TripleDES.Create();
        des.Key = Encoding.UTF8.GetBytes(_progKey.Trim().Substring(0, 24));
        des.Mode = CipherMode.ECB;
        des.Padding = PaddingMode.PKCS7;
        byte[] cipher = Convert.FromBase64String(base64);
        return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
      }
      catch (CryptographicException) { return null; }
    }
  }
}
