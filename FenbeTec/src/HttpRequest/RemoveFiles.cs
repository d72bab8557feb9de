/*
 * Sends a POST to the info relay's "/file/remove/" path with an XML body holding the user id, the
 * token and the comma-joined file ids, then turns the reply's status into the response's error.
 * The builder supplies only the URL and the XML text. XmlPostRequestBuilder encodes that text as
 * UTF-8 and creates the handler, which later constructs RemoveFiles_Response and calls Init with
 * the reply body.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace FenbeTec.HttpRequest
{
	// Request子類別
	internal class RemoveFiles_Response : XmlResponse
	{
		// 子類別必須實作剖析從Web Storage回應xml的方法
		public override void Init(string strData)
		{
			// Parses a reply rooted at "remove". Only the status is kept.
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				XmlNodeList nodeList = xmlDoc.SelectNodes("remove");
			
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				this._error.Failed();
			}
			catch{
				// A missing "remove" or "status" node, a non-numeric status, or the empty string
				// passed after a read failure all end here.
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}
	
	// Builder子類別
	internal class RemoveFiles_Builder : XmlPostRequestBuilder<RemoveFiles_Response>
	{
		private LoginInfo _loginInfo;
		private String _token;
		private String _infoRelayURL;
		/// <summary>
		/// CreateXmlData reads Length, so this must not be null.
		/// </summary>
		private Int64[] _fileIds;
		
		public RemoveFiles_Builder(ApplicationInfo appInfo, LoginInfo loginInfo, String token, String infoRelayURL, 
									Int64[] fileIds,
									ResponseDelegate<RemoveFiles_Response> userDelegate, object userData)
									:base(appInfo, userDelegate, userData)
		{
			this._loginInfo = loginInfo;
			this._token = token;
			this._infoRelayURL = infoRelayURL;
			this._fileIds = fileIds;
		}
		
		//--PostRequestBuilder範本方法實作
		override protected String CreateUrl()
		{
			return _infoRelayURL+"/file/remove/";
		}
		
		override protected String CreateXmlData()
		{
			// Returning null here makes the POST go out with no body.
			if(this._loginInfo.password == null){return null;}
			
			// 分別產生xml
			XElement userID = new XElement("userid",_loginInfo.userID);
			XElement token = new XElement("token",_token);
			// "1,2,3"
			String fileIdsStr = "";
			// Joins the ids with commas. For example, {1,2,3} gives "1,2,3", and an empty array
			// gives an empty string.
			for(int n=0; n<this._fileIds.Length; ++n)
			{
				if(n>0){fileIdsStr += ",";}
				fileIdsStr += this._fileIds[n];
			}
			XElement id = new XElement("id",fileIdsStr);
			
			return new XElement("remove",userID ,token, id).ToString();
		}
	}
}
