/*
 * Looks up an entry by name inside a parent folder. FindEntry_Builder posts a "propfind" XML body
 * holding the user ID, token, parent ID, Base64-encoded name and a fixed type. FindEntry_Response
 * reads the status, then the returned type, then the entry ID. A reply whose status succeeds but
 * whose type is "system.notfound" becomes EntryDoesNotExist, so callers must check Error and not
 * treat a 0 ID as an answer.
 */
using System;
using System.Xml;
using System.Xml.Linq;

// Http Request "find"
namespace FenbeTec.HttpRequest
{
	// Response子類別
	internal class FindEntry_Response : XmlResponse
	{
		/// <summary>
		/// Stays 0 on a failed status, on "system.notfound" and on any parse error.
		/// </summary>
		private Int64 _entryID;
		
		public Int64 entryID{get{return _entryID;}}
	
		public override void Init(string strData)
		{
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				XmlNodeList nodeList = xmlDoc.SelectNodes("propfind");
				
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				if(this._error.Failed()){return;}
				
				// Checked only after the status succeeds. A reply without a "type" element throws
				// here and ends as UnknownError.
				if(nodeList.Item(0).SelectNodes("type").Item(0).InnerText == "system.notfound")
				{
					this._error = new RequestError(RequestError.Type.EntryDoesNotExist);
					return;
				}
				
				this._entryID = Convert.ToInt64(nodeList.Item(0).SelectNodes("id").Item(0).InnerText);
			}
			catch{
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}
	
	// Builder子類別
	internal class FindEntry_Builder : XmlPostRequestBuilder<FindEntry_Response>
	{
		private LoginInfo _loginInfo;
		private String _token;
		private String _infoRelayURL;
		private Int64 _parentFolderID;
		private String _entryName;
	
		public FindEntry_Builder(ApplicationInfo appInfo, LoginInfo loginInfo, String token, 
									String infoRelayURL, Int64 parentFolderID, String entryName, 
									ResponseDelegate<FindEntry_Response> userDelegate, object userData)
			:base(appInfo, userDelegate, userData) 
		{
			this._loginInfo = loginInfo;
			this._token = token;
			this._infoRelayURL = infoRelayURL;
			this._parentFolderID = parentFolderID;
			this._entryName = entryName;
		}
	
		// PostRequestBuilder範本方法實作
		override protected String CreateUrl()
		{
			return this._infoRelayURL+"/find/propfind/";
		}
	
		override protected String CreateXmlData()
		{
			// A null return leaves the POST with no body; the request is still sent.
			if(this._loginInfo.password == null){return null;}
	
			XElement userID = new XElement("userid",this._loginInfo.userID);
			XElement token = new XElement("token",this._token);
			XElement parent = new XElement("parent",this._parentFolderID);
			XElement find = new XElement("find",FenbeTec.Base64.Encode(this._entryName));
			// The type sent is always "system.unknown"; only the reply's type is compared with
			// "system.notfound".
			XElement type = new XElement("type","system.unknown");
			
			return new XElement("propfind",userID,token,parent,find,type).ToString();
		}
	}
}
