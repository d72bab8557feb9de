using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using StorageService;
using Xunit;

namespace FenbeTec.Tests
{
  // One service for all tests: the https:// prefix can be registered once per process.
  public class ClientTests
  {
    private const string Key = "0123456789abcdefghijklmnopqrstuv";
    private static readonly StorageServer Service = StartService();

    private static StorageServer StartService()
    {
      StorageServer service = new StorageServer("alice", "secret", Key);
      WebRequest.RegisterPrefix("https://", service);
      return service;
    }

    private static T Wait<T>(Action<Action<T>> start)
    {
      TaskCompletionSource<T> done = new TaskCompletionSource<T>();
      start(done.SetResult);
      Assert.True(done.Task.Wait(10000), "no callback");
      return done.Task.Result;
    }

    private static RequestError Login(Client client, string password)
    {
      return Wait<RequestError>(done => client.Login(new LoginInfo("alice", password), (error, u) => done(error), null));
    }

    private static Client LoggedIn()
    {
      Client client = new Client(new ApplicationInfo("1", Key));
      Assert.True(Login(client, "secret").Succeeded());
      return client;
    }

    private static long CreateFolder(Client client, long parent, string name)
    {
      return Wait<long>(done => client.CreateFolder(parent, name, (error, p, n, id, u) => done(id), null));
    }

    private static (RequestError error, long fileID) Upload(Client client, string text, string name, long folder, long overwrite = 0)
    {
      MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(text));
      return Wait<(RequestError, long)>(done => client.Upload(stream, name, folder, overwrite, (error, f, n, id, u) => done((error, id)), null));
    }

    private static (List<Folder> folders, List<File> files) Browse(Client client, long folder)
    {
      return Wait<(List<Folder>, List<File>)>(done => client.Browse(folder, (error, id, folders, files, u) => done((folders, files)), null));
    }

    private static (RequestError error, string name, string text) Download(Client client, long fileID)
    {
      return Wait<(RequestError, string, string)>(done => client.Download(fileID, (error, id, name, stream, u) =>
        done((error, name, stream == null ? null : new StreamReader(stream).ReadToEnd())), null));
    }

    [Fact]
    public void LoginConnectsWithUserAndRootFolder()
    {
      Client client = LoggedIn();
      Assert.True(client.Connected);
      Assert.Equal("alice", client.UserID);
      Assert.NotEqual(0, client.RootFolderID);
    }

    [Fact]
    public void LoginWithWrongPasswordGivesServiceErrorAndStaysDisconnected()
    {
      Client client = new Client(new ApplicationInfo("1", Key));
      Assert.True(Login(client, "wrong").Equals(RequestError.Type.AuthenticationFail));
      Assert.False(client.Connected);
      Assert.Equal("---", client.UserID);
    }

    [Fact]
    public void LogoutDisconnects()
    {
      Client client = LoggedIn();
      client.Logout();
      Assert.False(client.Connected);
      Assert.Equal("---", client.UserID);
    }

    [Fact]
    public void BrowseListsFoldersAndFilesWithNamesAndSizes()
    {
      Client client = LoggedIn();
      long folder = CreateFolder(client, client.RootFolderID, "Browse");
      CreateFolder(client, folder, "Grüße");
      Upload(client, "abc", "a.txt", folder);
      (List<Folder> folders, List<File> files) = Browse(client, folder);
      Assert.Equal(new[] { "Grüße | 0" }, folders.ConvertAll(f => f.name + " | " + f.size));
      Assert.Equal(new[] { "a.txt | 3" }, files.ConvertAll(f => f.name + " | " + f.size));
    }

    [Fact]
    public void FindGivesTheEntryOrEntryDoesNotExist()
    {
      Client client = LoggedIn();
      long folder = CreateFolder(client, client.RootFolderID, "Find");
      long sub = CreateFolder(client, folder, "sub");
      Assert.Equal(sub, Wait<long>(done => client.Find(folder, "sub", (error, p, n, id, u) => done(id), null)));
      RequestError absent = Wait<RequestError>(done => client.Find(folder, "absent", (error, p, n, id, u) => done(error), null));
      Assert.True(absent.Equals(RequestError.Type.EntryDoesNotExist));
    }

    [Fact]
    public void CreateFolderShowsUpInBrowse()
    {
      Client client = LoggedIn();
      long folder = CreateFolder(client, client.RootFolderID, "Create");
      Assert.NotEqual(0, folder);
      Assert.Contains(Browse(client, client.RootFolderID).folders, f => f.ID == folder && f.name == "Create");
    }

    [Fact]
    public void UploadCreatesAFileAndOverwritesItByID()
    {
      Client client = LoggedIn();
      long fileID = Upload(client, "one", "upload.txt", client.RootFolderID).fileID;
      Assert.NotEqual(0, fileID);
      Assert.Equal(fileID, Upload(client, "two!", "upload.txt", client.RootFolderID, fileID).fileID);
      Assert.Equal("two!", Download(client, fileID).text);
      MemoryStream written = new MemoryStream(); // not rewound: the whole stream is still sent
      written.Write(Encoding.UTF8.GetBytes("three"), 0, 5);
      Assert.Equal(fileID, Wait<long>(done => client.Upload(written, "upload.txt", client.RootFolderID, fileID, (e, f, n, id, u) => done(id), null)));
      Assert.Equal("three", Download(client, fileID).text);
    }

    [Fact]
    public void DownloadGivesNameAndBytes()
    {
      Client client = LoggedIn();
      long fileID = Upload(client, "hello", "download.txt", client.RootFolderID).fileID;
      (RequestError error, string name, string text) = Download(client, fileID);
      Assert.True(error.Succeeded());
      Assert.Equal(("download.txt", "hello"), (name, text));
    }

    [Fact]
    public void RemoveFilesTakesThemOutOfBrowse()
    {
      Client client = LoggedIn();
      long folder = CreateFolder(client, client.RootFolderID, "Remove");
      long[] ids = { Upload(client, "1", "one", folder).fileID, Upload(client, "2", "two", folder).fileID };
      Assert.True(Wait<RequestError>(done => client.RemoveFiles(ids, (error, i, u) => done(error), null)).Succeeded());
      Assert.Empty(Browse(client, folder).files);
    }

    [Fact]
    public void AbortGivesRequestCanceled()
    {
      Client client = LoggedIn();
      RequestError error;
      using (new TcpClient("127.0.0.1", Service.Port)) // holds the service, which answers one request at a time
      {
        error = Wait<RequestError>(done => client.Browse(client.RootFolderID, (e, id, d, f, u) => done(e), null).AbortRequest());
      }
      Assert.True(error.Equals(RequestError.Type.RequestCanceled));
    }

    [Fact]
    public void CallsBeforeLoginGiveNotConnected()
    {
      Client client = new Client(new ApplicationInfo("1", Key));
      Client.RequestStatus[] statuses = { client.Browse(1, null, null), client.Find(1, "a", null, null), client.CreateFolder(1, "a", null, null),
        client.Download(1, null, null), client.Upload(new MemoryStream(), "a", 1, 0, null, null), client.RemoveFiles(new long[] { 1 }, null, null) };
      Assert.All(statuses, status => Assert.True(status.Error.Equals(RequestError.Type.NotConnected)));
    }

    [Fact]
    public void DownloadOfAnAbsentFileGivesConnectionError()
    {
      (RequestError error, string name, string text) = Download(LoggedIn(), 999999);
      Assert.True(error.Equals(RequestError.Type.ConnectionError));
      Assert.Null(name);
    }

    [Fact]
    public void UploadOverAnAbsentFileGivesTheServiceError()
    {
      (RequestError error, long fileID) = Upload(LoggedIn(), "x", "absent.txt", 1, 999999);
      Assert.True(error.Equals(RequestError.Type.FileDoesNotExist));
      Assert.Equal(0, fileID);
    }
  }
}
