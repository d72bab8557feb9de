/*
 * Fetches the ID of the user's sync root folder. GetRootFolder_Builder posts a "getmysyncfolder"
 * XML body with the user ID and token to the info relay. GetRootFolder_Response reads the status
 * and the "id" element, and ToString prints both on two lines.
 */
using System;
using System.Xml;
using System.Xml.Linq;

// root/mydocs
namespace FenbeTec.HttpRequest
{
	// Request子類別
	internal class GetRootFolder_Response:XmlResponse
	{
		private Int64 _rootFolderID;
	
		public Int64 rootFolderID{get{return _rootFolderID;}}
	
		public override void Init(string strData)
		{
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				XmlNodeList nodeList = xmlDoc.SelectNodes("getmysyncfolder");
			
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				if(this._error.Failed()){return;}
			
				// Read only after a successful status; a missing or non-numeric "id" ends as
				// UnknownError with the ID left at 0.
				this._rootFolderID = Convert.ToInt64(nodeList.Item(0).SelectNodes("id").Item(0).InnerText);
			}
			catch{
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	
		/// <summary>
		/// On a failed request this still prints "root folder ID: 0", because the ID is never set.
		/// </summary>
		public override String ToString()
		{
			String response = "";
			response += "result: "+this.Error+"\n";
			response += "root folder ID: "+this.rootFolderID+"\n";
			return response;
		}
	}
	
	
	// Builder子類別
	internal class GetRootFolder_Builder:XmlPostRequestBuilder<GetRootFolder_Response>
	{
		private LoginInfo _loginInfo;
		private String _token;
		private String _infoRelayURL;
		
		public GetRootFolder_Builder(ApplicationInfo appInfo, LoginInfo loginInfo, 
										String token, String infoRelayURL, 
										ResponseDelegate<GetRootFolder_Response> userDelegate, object userData)
										:base(appInfo, userDelegate, userData)
		{
			this._loginInfo = loginInfo;
			this._token = token;
			this._infoRelayURL = infoRelayURL;
		}
		
		//--PostRequestBuilder範本方法實作
		override protected String CreateUrl()
		{
			return _infoRelayURL+"/folder/getmysyncfolder/";
		}
		
		override protected String CreateXmlData()
		{
			// With no password the body is null and the POST goes out empty.
			if(this._loginInfo.password == null){return null;}
			
			XElement userID = new XElement("userid",_loginInfo.userID);
			XElement token = new XElement("token",_token);
			
			return new XElement("getmysyncfolder",userID ,token).ToString();
		}
	}
}
