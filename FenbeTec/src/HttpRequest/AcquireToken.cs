/*
 * Handles login step 2, which exchanges the user's credentials for a session token and relay
 * addresses. The builder posts an aaa document with the user ID, the Triple DES–encrypted password
 * and a time field to the service gateway. The response parser reads the status first and stops on
 * any failure status, leaving the token and URLs null. Any parse exception is turned into
 * UnknownError rather than thrown to the caller.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace FenbeTec.HttpRequest
{
  class AcquireToken_Response : XmlResponse
  {
    private string _token;
    private string _infoRelayURL;
    private string _webRelayURL;
    private string _jobRelayURL;

    public string token
    {
      get
      {
        return _token;
      }
    }

    public string infoRelayURL
    {
      get
      {
        return _infoRelayURL;
      }
    }

    public string webRelayURL
    {
      get
      {
        return _webRelayURL;
      }
    }

    public string jobRelayURL
    {
      get
      {
        return _jobRelayURL;
      }
    }

    public override void Init(string strData)
    {
      try
      {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(strData);
        // Selecting from the document matches only a root element named aaa; any other root makes
        // Item(0) null, and the resulting exception becomes UnknownError.
        XmlNodeList aaaNodeList = xmlDoc.SelectNodes("aaa");

        int status = Convert.ToInt32(aaaNodeList.Item(0).SelectNodes("status").Item(0).InnerText);
        this._error = new RequestError(status);
        if (this._error.Failed())
          return;

        this._token = aaaNodeList.Item(0).SelectNodes("token").Item(0).InnerText;
        this._infoRelayURL = "https://" + aaaNodeList.Item(0).SelectNodes("inforelay").Item(0).InnerText;
        this._webRelayURL = "https://" + aaaNodeList.Item(0).SelectNodes("webrelay").Item(0).InnerText;
        this._jobRelayURL = "https://" + aaaNodeList.Item(0).SelectNodes("jobrelay").Item(0).InnerText;
      }
      catch (Exception)
      {
        this._error = new RequestError(RequestError.Type.UnknownError);
      }
    }

    public override string ToString()
    {
      string str = "";
      str += "result: " + this.Error + "\n";
      str += "token: " + this.token + "\n";
      str += "info relay URL: " + this.infoRelayURL + "\n";
      str += "web relay URL: " + this.webRelayURL + "\n";
      str += "job relay URL: " + this.jobRelayURL + "\n";
      return str;
    }
  }

  class AcquireToken_Builder : XmlPostRequestBuilder<AcquireToken_Response>
  {
    private LoginInfo _loginInfo;
    private string _serviceGatewayUrl;

    public AcquireToken_Builder(ApplicationInfo appInfo, LoginInfo loginInfo, string serviceGatewayUrl, ResponseDelegate<AcquireToken_Response> userDelegate, object userData)
      : base(appInfo, userDelegate, userData)
    {
      this._loginInfo = loginInfo;
      this._serviceGatewayUrl = serviceGatewayUrl;
    }

    protected override string CreateUrl()
    {
      // The gateway URL is the one returned by login step 1.
      return this._serviceGatewayUrl + "/member/acquiretoken/";
    }

    protected override string CreateXmlData()
    {
      string password = this._loginInfo.password;
      // A null password produces null body data instead of a request body.
      if (password == null)
        return null;
      
      // The key is the first 24 characters of the trimmed progKey as UTF-8 bytes, 24 bytes for
      // ASCII text; fewer than 24 characters makes Substring throw. The trimmed password goes out
      // as Base64 ciphertext.
      password = ThreeDES.Encrypt(password.Trim(), Encoding.UTF8.GetBytes(this._appInfo.progKey.Trim().Substring(0, 24)));
      // A fixed time string is sent, not the current time.
      string timestamp = "2008/1/1";
      XElement root = new XElement("aaa",
            new XElement("userid", this._loginInfo.userID),
            new XElement("symmetrypwd", password),
            new XElement("time", timestamp)
          );

      return root.ToString();
    }
  }
}
