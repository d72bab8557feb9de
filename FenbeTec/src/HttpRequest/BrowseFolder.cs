/*
 * Lists the contents of one folder through the info relay. The builder posts a browse document
 * carrying the user ID, session token, folder ID and a language tag. The parser checks the status
 * first, then reads the browsed folder's ID and turns each folder and file element into a Folder
 * or File entry. Any parse exception becomes UnknownError.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace FenbeTec.HttpRequest
{
  class BrowseFolder_Response : XmlResponse
  {
    private List<Folder> _folders;
    private List<File> _files;
    private long _browsedFolderID;

    public List<Folder> folders
    {
      get
      {
        return this._folders;
      }
    }

    public List<File> files
    {
      get
      {
        return this._files;
      }
    }

    public long BrowsedFolderID
    {
      get
      {
        return this._browsedFolderID;
      }
    }

    public override void Init(string strData)
    {
      try
      {
        // Created before parsing, so a failed status leaves them empty rather than null, and an
        // exception partway through can leave them partly filled.
        this._folders = new List<Folder>();
        this._files = new List<File>();

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(strData);
        XmlNodeList browseNodeArray = xmlDoc.SelectNodes("browse");
        // Parsing stops here on any non-success status, leaving the folder ID at 0.
        int status = Convert.ToInt32(browseNodeArray.Item(0).SelectNodes("status").Item(0).InnerText);
        this._error = new RequestError(status);
        if (this._error.Failed())
          return;

        // Read from parentfolder/id in the response; this is the ID Client reports to the browse
        // callback.
        this._browsedFolderID = Convert.ToInt64(browseNodeArray.Item(0).SelectSingleNode("parentfolder").SelectSingleNode("id").InnerText);
        // Only direct folder and file children of the browse element are read, in document order.
        foreach (XmlNode FolderNode in browseNodeArray.Item(0).SelectNodes("folder"))
        {
          Folder entry = new Folder(FolderNode);
          this._folders.Add(entry);
        }
        foreach (XmlNode FileNode in browseNodeArray.Item(0).SelectNodes("file"))
        {
          File entry = new File(FileNode);
          this._files.Add(entry);
        }
      }
      catch (Exception)
      {
        this._error = new RequestError(RequestError.Type.UnknownError);
      }
    }
  }

  class BrowseFolder_Builder : XmlPostRequestBuilder<BrowseFolder_Response>
  {
    private LoginInfo _loginInfo;
    private string _token;
    private string _infoRelayURL;
    private long _folderID;

    public BrowseFolder_Builder(ApplicationInfo appInfo, LoginInfo loginInfo, string token, string infoRelayURL, long folderID,
                                ResponseDelegate<BrowseFolder_Response> userDelegate, object userData)
      : base(appInfo, userDelegate, userData)
    {
      this._loginInfo = loginInfo;
      this._token = token;
      this._infoRelayURL = infoRelayURL;
      this._folderID = folderID;
    }

    protected override string CreateUrl()
    {
      return this._infoRelayURL + "/folder/browse/";
    }

    protected override string CreateXmlData()
    {
      // The password itself is not sent, but a null password still yields null body data.
      if (this._loginInfo.password == null)
        return null;
      // The same language tag is sent with every browse request.
      string language = "en_US";
      XElement root = new XElement("browse",
            new XElement("userid", this._loginInfo.userID),
            new XElement("token", _token),
            new XElement("folderid", this._folderID),
            new XElement("language", language)
          );

      return root.ToString();
    }
  }
}
