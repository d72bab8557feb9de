/*
 * Asynchronous front end over a Wrapper that turns each user operation into one or more HTTP
 * requests and reports the outcome through a typed callback delegate. Login chains three requests:
 * service gateway lookup, token acquisition and root folder lookup. It stores the token and relay
 * URLs that every later operation reads, so those operations return NotConnected until a token
 * exists. Each public call returns a RequestStatus handle and threads an AsynchronousData (user
 * delegate, that handle, caller's userData and per-operation state) through every callback step.
 * Each chained step re-points the same handle at the request now running. Upload chains init,
 * perform and finish steps the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

using FenbeTec.HttpRequest;

namespace FenbeTec
{
  public class Client : INotifyPropertyChanged
  {
    #region Data members

    /// <summary>
    /// Builds and sends every HTTP request; created once per client from the ApplicationInfo.
    /// </summary>
    private Wrapper _wrapper;
    /// <summary>
    /// Set at the start of Login, before any request succeeds, so UserID already shows the new user
    /// while the login is still in flight; cleared by any login failure or Logout.
    /// </summary>
    private LoginInfo _loginInfo;
    // -- connect to this server until logout ----------------
    private string _token;
    private string _infoRelayURL;
    private string _webRelayURL;
    private string _jobRelayURL;
    /// <summary>
    /// 0 means unknown; set only when the last login step succeeds.
    /// </summary>
    private long _rootFolderID;
    // ----------------------------------------------
    #endregion Data members

    // INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Handlers run synchronously before this method returns; nothing is raised when there are no
    /// subscribers.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    // INotifyPropertyChanged

    #region Public methods

    public Client(ApplicationInfo appInfo)
    {
      // A new client holds no session; every operation except Login returns NotConnected until a
      // token is stored.
      this._wrapper = new Wrapper(appInfo);
    }

    #region Getter/Setter
    public bool Connected
    {
      get
      {
        // Becomes true as soon as the token arrives, one step before the root folder is known, so
        // RootFolderID can still read 0 while Connected is true.
        return this._token != null;
      }
    }

    public string UserID
    {
      get
      {
        // "---" stands in when no login is stored.
        return (this._loginInfo != null ? this._loginInfo.userID : "---");
      }
    }

    public long RootFolderID
    {
      get
      {
        return this._rootFolderID;
      }
    }
    #endregion

    #region Client.Login
    public RequestStatus Login(LoginInfo loginInfo, ResponseDelegate del, object userData)
    {
      // Any earlier session is discarded first, and listeners are told, so a failed new login
      // leaves the client disconnected rather than on the old session.
      ClearLoginInfo();
      this.OnPropertyChanged("Connected");
      this.OnPropertyChanged("UserID");
      // Kept for the callbacks; the same instance is passed to the token, root folder, browse,
      // find, create and remove requests.
      this._loginInfo = loginInfo;

      RequestStatus requestStatus = new RequestStatus();
      // The outer handle goes back to the caller at once; each later login step replaces its
      // wrapper status, so Error and AbortRequest always refer to the request currently running.
      HttpRequest.RequestStatus wrapperRequestStatus = this._wrapper.RequestServiceGateway(loginInfo, RequestServiceGateway_Returned, new AsynchronousData(del, requestStatus, userData));
      requestStatus.WrapperRequestStatus = wrapperRequestStatus;
      return requestStatus;
    }

    /// <summary>
    /// Login step 1: on success the gateway URL from the response feeds token acquisition; on
    /// failure the session is cleared and the user delegate receives the error, ending the chain.
    /// </summary>
    private void RequestServiceGateway_Returned(RequestServiceGateway_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      if (res.Failed())
      {
        ClearLoginInfo();
        ((ResponseDelegate)aData.userDelegate)(res.Error, aData.userData);
        return;
      }

      HttpRequest.RequestStatus wrapperRequestStatus = this._wrapper.AcquireToken(this._loginInfo, res.serviceGatewayUrl, AcquireToken_Returned, asynchronousData);
      // The same AsynchronousData is reused, so the user delegate, handle and userData survive
      // into the next step.
      aData.reqStatus.WrapperRequestStatus = wrapperRequestStatus;
    }

    /// <summary>
    /// Login step 2: storing the token makes Connected true; the root folder is then requested from
    /// the info relay just received.
    /// </summary>
    private void AcquireToken_Returned(AcquireToken_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      if (res.Failed())
      {
        ClearLoginInfo();
        ((ResponseDelegate)aData.userDelegate)(res.Error, aData.userData);
        return;
      }
      
      this._token = res.token;
      this._infoRelayURL = res.infoRelayURL;
      this._webRelayURL = res.webRelayURL;
      this._jobRelayURL = res.jobRelayURL;

      // If this last step fails, the token and relays stored above are cleared again.
      aData.reqStatus.WrapperRequestStatus = this._wrapper.GetRootFolder(this._loginInfo, this._token, this._infoRelayURL, GetRootFolder_Returned, asynchronousData);
    }

    /// <summary>
    /// Login step 3: only here does a successful login reach the user delegate, after the property
    /// events, so handlers already see the completed session.
    /// </summary>
    private void GetRootFolder_Returned(GetRootFolder_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      ResponseDelegate userDelegate = (ResponseDelegate)aData.userDelegate;
      if (res.Failed())
      {
        ClearLoginInfo();
        userDelegate(res.Error, aData.userData);
        return;
      }

      // CONNECTED ... response with root folder ID
      this._rootFolderID = res.rootFolderID;
      this.OnPropertyChanged("Connected");
      this.OnPropertyChanged("UserID");
      this.OnPropertyChanged("RootFolderID");
      userDelegate(res.Error, aData.userData);
    }
    #endregion Client.Login

    #region Client.Logout
    /// <summary>
    /// Purely local: clears the session and notifies listeners; no request is sent to the server.
    /// </summary>
    public void Logout()
    {
      ClearLoginInfo();
      this.OnPropertyChanged("Connected");
      this.OnPropertyChanged("UserID");
    }
    #endregion Client.Logout

    #region Client.Browse
    /// <summary>
    /// The callback reports the folder ID read from the response, not the folderID passed in here.
    /// </summary>
    public RequestStatus Browse(long folderID, BrowseDelegate del, object userData)
    {
      if (!this.Connected)
      {
        // Nothing is sent and the delegate is never called; the returned handle's Error is
        // NotConnected.
        return new RequestStatus(RequestError.Type.NotConnected);
      }

      RequestStatus requestStatus = new RequestStatus();
      AsynchronousData asynchronousData = new AsynchronousData(del, requestStatus, userData, folderID);
      HttpRequest.RequestStatus wrapperRequestStatus = this._wrapper.BrowseFolder(this._loginInfo, this._token, this._infoRelayURL, folderID, BrowseFolder_Returned, asynchronousData);
      requestStatus.WrapperRequestStatus = wrapperRequestStatus;
      return requestStatus;
    }

    private void BrowseFolder_Returned(BrowseFolder_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      BrowseDelegate userDelegate = (BrowseDelegate)aData.userDelegate;
      // On failure the delegate receives ID 0 and null lists, so the error must be checked before
      // using them.
      long browsedFolderID = 0;
      List<Folder> folders = null;
      List<File> files = null;
      if (res.Succeeded())
      {
        browsedFolderID = res.BrowsedFolderID;
        folders = res.folders;
        files = res.files;
      }
      userDelegate(res.Error, browsedFolderID, folders, files, aData.userData);
    }
    #endregion Client.Browse

    #region Client.Find
    /// <summary>
    /// Carries the request arguments to the callback, since the response only supplies the found
    /// entry ID.
    /// </summary>
    private struct FindInternalData
    {
      public long parentFolderID;
      public string entryName;
      public FindInternalData(long folderID, string name) { this.parentFolderID = folderID; this.entryName = name; }
    }

    public RequestStatus Find(long parentFolderID, string entryName, FindDelegate del, object userData)
    {
      if (!this.Connected)
      {
        return new RequestStatus(RequestError.Type.NotConnected);
      }

      RequestStatus requestStatus = new RequestStatus();
      AsynchronousData aData = new AsynchronousData(del, requestStatus, userData, new FindInternalData(parentFolderID, entryName));
      HttpRequest.RequestStatus wrapperRequestStatus = this._wrapper.FindEntry(this._loginInfo, this._token, this._infoRelayURL, parentFolderID, entryName, Find_Returned, aData);
      requestStatus.WrapperRequestStatus = wrapperRequestStatus;
      return requestStatus;
    }

    /// <summary>
    /// Echoes the parent folder and name back, so one delegate can tell concurrent finds apart; the
    /// found ID is 0 on any error.
    /// </summary>
    private void Find_Returned(FindEntry_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      FindDelegate userDelegate = (FindDelegate)aData.userDelegate;

      FindInternalData aInternalData = (FindInternalData)aData.internalData;
      long foundEntryID = 0;
      if (res.Succeeded())
      {
        foundEntryID = res.entryID;
      }
      userDelegate(res.Error, aInternalData.parentFolderID, aInternalData.entryName, foundEntryID, aData.userData);
    }
    #endregion Client.Find

    #region Client.CreateFolder
    private struct CreateFolderInternalData
    {
      public long parentFolderID;
      public string folderName;
      public CreateFolderInternalData(long folderID, string name)
      {
        this.parentFolderID = folderID;
        this.folderName = name;
      }
    }

    public RequestStatus CreateFolder(long parentFolderID, string folderName, CreateFolderDelegate del, object userData)
    {
      if (!this.Connected)
      {
        return new RequestStatus(RequestError.Type.NotConnected);
      }

      RequestStatus requestStatus = new RequestStatus();
      AsynchronousData aData = new AsynchronousData(del, requestStatus, userData, new CreateFolderInternalData(parentFolderID, folderName));
      HttpRequest.RequestStatus wrapperRequestStatus = 
        this._wrapper.CreateFolder(this._loginInfo, this._token, this._infoRelayURL, parentFolderID, folderName, CreateFolder_Returned, aData);
      requestStatus.WrapperRequestStatus = wrapperRequestStatus;
      return requestStatus;
    }

    /// <summary>
    /// folderID stays 0 whenever the server reports any error.
    /// </summary>
    private void CreateFolder_Returned(CreateFolder_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      CreateFolderDelegate userDelegate = (CreateFolderDelegate)aData.userDelegate;

      CreateFolderInternalData aInternalData = (CreateFolderInternalData)aData.internalData;
      long folderID = 0;
      if (res.Succeeded())
      {
        folderID = res.folderID;
      }
      userDelegate(res.Error, aInternalData.parentFolderID, aInternalData.folderName, folderID, aData.userData);
    }
    #endregion Client.CreateFolder

    #region Client.Download
    private struct DownloadInternalData
    {
      public long fileID;
      public DownloadInternalData(long fID) { this.fileID = fID; }
    }

    /// <summary>
    /// Goes to the web relay and sends no LoginInfo; only the token identifies the session.
    /// </summary>
    public RequestStatus Download(long fileID, DownloadDelegate del, object userData)
    {
      if (!this.Connected)
      {
        return new RequestStatus(RequestError.Type.NotConnected);
      }

      RequestStatus requestStatus = new RequestStatus();
      AsynchronousData aData = new AsynchronousData(del, requestStatus, userData, new DownloadInternalData(fileID));
      HttpRequest.RequestStatus wrapperRequestStatus = this._wrapper.Download(this._webRelayURL, this._token, fileID, Download_Returned, aData);
      requestStatus.WrapperRequestStatus = wrapperRequestStatus;
      return requestStatus;
    }

    /// <summary>
    /// fileID is echoed from the request, not read from the response; on failure the delegate gets
    /// 0, a null name and a null stream.
    /// </summary>
    private void Download_Returned(Download_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      DownloadDelegate userDelegate = (DownloadDelegate)aData.userDelegate;
      DownloadInternalData intData = (DownloadInternalData)aData.internalData;
      long fileID = 0;
      string fileName = null;
      Stream stream = null;
      if (res.Succeeded())
      {
        fileID = intData.fileID;
        fileName = res.fileName;
        stream = res.DownloadStream;
      }
      userDelegate(res.Error, fileID, fileName, stream, aData.userData);
    }
    #endregion Client.Download

    #region Client.Upload
    /// <summary>
    /// State for the three upload steps; each step builds a fresh AsynchronousData whose subclass
    /// holds just what the next step needs.
    /// </summary>
    private class UploadInternalData
    {
      public long destFolderID;
      public string fileName;
      public UploadInternalData(long folderID, string name)
      {
        this.destFolderID = folderID;
        this.fileName = name;
      }
    }

    /// <summary>
    /// Holds the caller's stream until init returns a transaction ID.
    /// </summary>
    private class InitUploadInternalData : UploadInternalData
    {
      public Stream stream;
      public InitUploadInternalData(long folderID, string name, Stream s)
        : base(folderID, name)
      {
        this.stream = s;
      }
    }

    /// <summary>
    /// Carries the transaction ID and checksum from init through to the finish step.
    /// </summary>
    private class PerformUploadInternalData : UploadInternalData
    {
      public string transactionID;
      public string lastChecksum;
      public PerformUploadInternalData(long folderID, string name, string transID, string checksum)
        : base(folderID, name)
      {
        this.transactionID = transID;
        this.lastChecksum = checksum;
      }
    }
    
    /// <summary>
    /// overwriteFileID is passed straight to the server; the same delegate receives the outcome of
    /// whichever step ends the chain.
    /// </summary>
    public RequestStatus Upload(Stream uploadStream, string fileName, long destFolderID, long overwriteFileID, UploadDelegate del, object userData)
    {
      if (!this.Connected)
      {
        return new RequestStatus(RequestError.Type.NotConnected);
      }

      RequestStatus requestStatus = new RequestStatus();
      AsynchronousData aData = new AsynchronousData(del, requestStatus, userData, new InitUploadInternalData(destFolderID, fileName, uploadStream));
      // The size sent is uploadStream.Length cast to int, so the stream must support Length; a
      // stream that cannot report it throws before any request is made.
      HttpRequest.RequestStatus wrapperRequestStatus =
        this._wrapper.InitUpload(this._webRelayURL, this._token, destFolderID, fileName, (int)uploadStream.Length, overwriteFileID, InitUpload_Returned, aData);
      requestStatus.WrapperRequestStatus = wrapperRequestStatus;
      return requestStatus;
    }

    /// <summary>
    /// Upload step 1: on failure the delegate gets fileID 0 and the chain stops, but unlike a login
    /// failure the session is kept.
    /// </summary>
    private void InitUpload_Returned(InitUpload_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      UploadDelegate userDelegate = (UploadDelegate)aData.userDelegate;
      InitUploadInternalData intData = (InitUploadInternalData)aData.internalData;
      if (res.Failed())
      {
        userDelegate(res.Error, intData.destFolderID, intData.fileName, 0, aData.userData);
        return;
      }

      string transactionID = res.transactionID;
      string lastChecksum = res.lastChecksum;
      Stream stream = intData.stream;
      // The same handle is re-pointed, so an abort by the caller now targets the data transfer.
      aData.reqStatus.WrapperRequestStatus = this._wrapper.PerformUpload(this._webRelayURL, this._token, transactionID, stream, PerformUpload_Returned, new AsynchronousData(userDelegate, aData.reqStatus, aData.userData, new PerformUploadInternalData(intData.destFolderID, intData.fileName, transactionID, lastChecksum)));
    }

    /// <summary>
    /// Upload step 2: finish is sent the checksum returned by init, not one computed locally.
    /// </summary>
    private void PerformUpload_Returned(PerformUpload_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      UploadDelegate userDelegate = (UploadDelegate)aData.userDelegate;
      PerformUploadInternalData intData = (PerformUploadInternalData)aData.internalData;
      if (res.Failed())
      {
        userDelegate(res.Error, intData.destFolderID, intData.fileName, 0, aData.userData);
        return;
      }

      string transactionID = intData.transactionID;
      string lastChecksum = intData.lastChecksum;
      
      aData.reqStatus.WrapperRequestStatus = this._wrapper.FinishUpload(this._webRelayURL, this._token, transactionID, lastChecksum, FinishUpload_Returned, new AsynchronousData(userDelegate, aData.reqStatus, aData.userData, new UploadInternalData(intData.destFolderID, intData.fileName)));
    }

    /// <summary>
    /// Upload step 3: the only place where the new file's ID reaches the caller; 0 on failure.
    /// </summary>
    private void FinishUpload_Returned(FinishUpload_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      UploadDelegate userDelegate = (UploadDelegate)aData.userDelegate;
      UploadInternalData intData = (UploadInternalData)aData.internalData;
      long fileID = 0;
      if (res.Succeeded())
      {
        fileID = res.fileID;
      }
      userDelegate(res.Error, intData.destFolderID, intData.fileName, fileID, aData.userData);
    }
    #endregion Client.Upload

    #region Client.RemoveFiles
    /// <summary>
    /// Keeps the requested IDs so the callback can echo them.
    /// </summary>
    private struct RemoveFilesInternalData
    {
      public long[] fileIds;
      public RemoveFilesInternalData(long[] fIds) { this.fileIds = fIds; }
    }

    public RequestStatus RemoveFiles(long[] fileIds, RemoveFilesDelegate del, object userData)
    {
      if (!this.Connected)
      {
        return new RequestStatus(RequestError.Type.NotConnected);
      }

      RequestStatus requestStatus = new RequestStatus();
      AsynchronousData aData = new AsynchronousData(del, requestStatus, userData, new RemoveFilesInternalData(fileIds));
      HttpRequest.RequestStatus wrapperRequestStatus =
        this._wrapper.RemoveFiles(this._loginInfo, this._token, this._infoRelayURL, fileIds, RemoveFiles_Returned, aData);
      requestStatus.WrapperRequestStatus = wrapperRequestStatus;
      return requestStatus;
    }

    private void RemoveFiles_Returned(RemoveFiles_Response res, object asynchronousData)
    {
      AsynchronousData aData = (AsynchronousData)asynchronousData;
      RemoveFilesDelegate userDelegate = (RemoveFilesDelegate)aData.userDelegate;
      RemoveFilesInternalData intData = (RemoveFilesInternalData)aData.internalData;
      // The delegate gets one overall error for the whole batch, not a result per file.
      userDelegate(res.Error, intData.fileIds, aData.userData);
    }
    #endregion Client.RemoveFiles
    #endregion Public methods

    #region RequestStatus
    /// <summary>
    /// Caller-facing handle that forwards Error, Failed, Succeeded and AbortRequest to the wrapper
    /// status of whichever request is current. Until WrapperRequestStatus is assigned the inner
    /// status is null and those members throw; the public Client methods assign it before
    /// returning.
    /// </summary>
    public class RequestStatus
    {
      private HttpRequest.RequestStatus _wrapperRequestStatus;

      public RequestStatus()
      { 
      }

      /// <summary>
      /// Used for immediate failures such as NotConnected, where no request exists to wrap.
      /// </summary>
      public RequestStatus(RequestError.Type errorType)
      {
        this._wrapperRequestStatus = new HttpRequest.RequestStatus(errorType);
      }

      public RequestError Error
      {
        get
        {
          return this._wrapperRequestStatus.Error;
        }
      }

      public bool Failed()
      {
        return (this.Error.Failed());
      }

      public bool Succeeded()
      {
        return (this.Error.Succeeded());
      }

      public void AbortRequest()
      {
        this._wrapperRequestStatus.AbortRequest();
      }

      /// <summary>
      /// Write-only; Client assigns it after every wrapper call, so one handle follows a multi-step
      /// operation.
      /// </summary>
      public HttpRequest.RequestStatus WrapperRequestStatus
      {
        set
        {
          this._wrapperRequestStatus = value;
        }
      }

      /// <summary>
      /// Built from the inner status's hash code, so the text can change when a multi-step
      /// operation moves to its next request.
      /// </summary>
      public override string ToString()
      {
        return Convert.ToString(_wrapperRequestStatus.GetHashCode());
      }
    }
    #endregion RequestStatus

    #region Client's private methods
    /// <summary>
    /// Resets every session field, which makes Connected false. Raises no events itself; callers
    /// that must inform listeners raise them afterwards.
    /// </summary>
    private void ClearLoginInfo()
    {
      this._loginInfo = null;
      this._token = null;
      this._infoRelayURL = null;
      this._webRelayURL = null;
      this._jobRelayURL = null;
      this._rootFolderID = 0;
    }
    #endregion Client's private methods

    #region Client Callback Delegates
    /* Declaration of callback delegates */
    public delegate void ResponseDelegate(RequestError error, object userData);
    public delegate void BrowseDelegate(RequestError error, long browsedFolderID, List<Folder> folders, List<File> files, object userData);
    /// <summary>
    /// The second argument receives the parent folder that was searched, and foundEntryID is 0 on
    /// any failure.
    /// </summary>
    public delegate void FindDelegate(RequestError error, long browsedFolderID, string entryName, long foundEntryID, object userData);
    public delegate void CreateFolderDelegate(RequestError error, long parentFolderID, string folderName, long folderID, object userData);
    public delegate void DownloadDelegate(RequestError error, long fileID, string fileName, Stream stream, object userData);
    public delegate void UploadDelegate(RequestError error, long destFolderID, string filename, long fileID, object userData);
    public delegate void RemoveFilesDelegate(RequestError error, long[] fileIds, object userData);
    #endregion Client Callback Delegates

    #region AsynchronousData class
    /// <summary>
    /// Passed as the opaque userData of every wrapper call and cast back in each callback.
    /// internalData is null for login and otherwise must be cast to exactly the type the starting
    /// method stored.
    /// </summary>
    private class AsynchronousData {
      public object userDelegate;
      public RequestStatus reqStatus;
      public object internalData;
      public object userData;
      public AsynchronousData(object d, RequestStatus status, object userDataObj) { this.userDelegate = d; this.reqStatus = status; this.userData = userDataObj; this.internalData = null; }
      public AsynchronousData(object d, RequestStatus status, object userDataObj, object internalDataObj) { this.userDelegate = d; this.reqStatus = status; this.userData = userDataObj; this.internalData = internalDataObj; }
    }
    #endregion AsynchronousData class
  }
}
