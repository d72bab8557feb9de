/*
 * Creates a folder on the server. CreateFolder_Builder fills the template methods of
 * XmlPostRequestBuilder: it builds the info-relay URL and a "create" XML body with the user ID,
 * token, parent folder ID and Base64-encoded name, and its base class sends that body as UTF-8
 * POST data. When the server answers, the asynchronous handler calls CreateFolder_Response.Init,
 * which reads the status and, on success, the new folder's ID.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace FenbeTec.HttpRequest
{
	// Request子類別
	internal class CreateFolder_Response : XmlResponse
	{
		/// <summary>
		/// Stays 0 unless the status succeeds and the "id" element parses as a 64-bit integer.
		/// </summary>
		private Int64 _folderID;
		
		public Int64 folderID{get{return _folderID;}}
	
		public override void Init(string strData)
		{
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				XmlNodeList nodeList = xmlDoc.SelectNodes("create");
				
				// A missing "create" root, a missing "status" element or non-numeric text throws
				// here, and the catch turns it into UnknownError.
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				// On a failed status the ID is never read, so folderID keeps 0.
				if(this._error.Failed()){return;}
			
				this._folderID = Convert.ToInt64(nodeList.Item(0).SelectNodes("id").Item(0).InnerText);
			}
			catch{
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}

	internal class CreateFolder_Builder : XmlPostRequestBuilder<CreateFolder_Response>
	{
		private LoginInfo _loginInfo;
		private String _token;
		private String _infoRelayURL;
		private Int64 _parentFolderID;
		private String _folderName;
	
		public CreateFolder_Builder(ApplicationInfo appInfo, LoginInfo loginInfo, String token, 
									String infoRelayURL, Int64 parentFolderID, String folderName, 
									ResponseDelegate<CreateFolder_Response> userDelegate, object userData)
			:base(appInfo, userDelegate, userData) 
		{
			this._loginInfo = loginInfo;
			this._token = token;
			this._infoRelayURL = infoRelayURL;
			this._parentFolderID = parentFolderID;
			this._folderName = folderName;
		}
	
		// PostRequestBuilder範本方法實作
		override protected String CreateUrl()
		{
			return _infoRelayURL + "/folder/create/";
		}
	
		override protected String CreateXmlData()
		{
			// A null return gives CreateData null as well, so the request is still sent, as a POST
			// with no body, rather than being refused.
			if(this._loginInfo.password == null){return null;}
	
			//製作建立時間
			DateTime dt1970 = new DateTime(1970,1,1);
			// Whole seconds since the 1970 epoch, taken from UTC. For example, 90.7 seconds
			// past it gives "90". All three attribute times get the same value.
			String nowTime = Convert.ToString(Convert.ToUInt64((DateTime.UtcNow-dt1970).TotalSeconds));
			//--
			return new XElement("create",
									new XElement("userid", this._loginInfo.userID),
									new XElement("token", this._token),
									new XElement("parent", this._parentFolderID),
									new XElement("display", FenbeTec.Base64.Encode(this._folderName)),
									new XElement("isencrypted", 0),
									new XElement("attribute",
													new XElement("creationtime", nowTime),
													new XElement("lastaccesstime", nowTime),
													new XElement("lastwritetime", nowTime)
												)
									).ToString();
		}
	}
}
