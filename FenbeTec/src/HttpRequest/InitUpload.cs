/*
 * Opens an upload transaction. InitUpload_Builder builds a query string with the token,
 * destination folder, URL-encoded Base64 file name, URL-encoded XML attributes, file size and
 * sequence ID, and with the ID of a file to overwrite when one is given. The request is a POST
 * with no body. InitUpload_Response reads the status, the transaction ID and the latest checksum;
 * the perform and finish steps take these back as their transactionID and lastChecksum parameters.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace FenbeTec.HttpRequest
{
	// Request子類別
	internal class InitUpload_Response : XmlResponse
	{
		/// <summary>
		/// Null when the reply has no "transid" element.
		/// </summary>
		private String _transactionID;
		private String _lastChecksum;

		public String transactionID{get{return _transactionID;}}
		public String lastChecksum{get{return _lastChecksum;}}

		public override void Init(string strData)
		{
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				XmlNodeList nodeList = xmlDoc.SelectNodes("initbinaryupload ");
				
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				if(this._error.Failed()){return;}
		
				// Both elements are optional. A missing one leaves its property null while the
				// status still counts as success.
				if((nodeList.Item(0).SelectNodes("transid") != null) && 
					(nodeList.Item(0).SelectNodes("transid").Item(0) != null))
				{
					this._transactionID = nodeList.Item(0).SelectNodes("transid").Item(0).InnerText;
				}
				if((nodeList.Item(0).SelectNodes("latestchecksum") != null) && 
					(nodeList.Item(0).SelectNodes("latestchecksum").Item(0) != null))
				{
					this._lastChecksum = nodeList.Item(0).SelectNodes("latestchecksum").Item(0).InnerText;
				}
			}
			catch{
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}

	// Builder子類別
	internal class InitUpload_Builder : XmlPostRequestBuilder<InitUpload_Response>
	{
		private String _token;
		private String _webRelayURL;
		private Int64 _destFolderID;
		private String _fileName;
		private Int32 _fileSize;
		private Int64 _overwriteFileID;
	
		public InitUpload_Builder(ApplicationInfo appInfo, String token, String webRelayURL, 
									Int64 destFolderID, String fileName, Int32 fileSize, Int64 overwriteFileID,
									ResponseDelegate<InitUpload_Response> userDelegate, object userData)
			:base(appInfo, userDelegate, userData) 
		{
			this._token = token;
			this._webRelayURL = webRelayURL;
			this._destFolderID = destFolderID;
			this._fileName = fileName;
			this._fileSize = fileSize;
			this._overwriteFileID = overwriteFileID;
		}
	
		// PostRequestBuilder範本方法實作
		override protected String CreateUrl()
		{
			// The name is Base64-encoded and then URL-encoded, because Base64 text can contain
			// '+', '/' and '=', which have meaning in a query string.
			String displayBase64= Base64.Encode(this._fileName);
			String urlEncodedDisplayBase64 = Crypto.UrlEncodeUpperCase(displayBase64);
			
			String nowTime = Convert.ToString(Time.GetTimestamp(DateTime.UtcNow));
			
			// 製作file attributes內容
			String fileAttribute = "";
			// Concatenation uses XElement.ToString. With timestamp T the result is
			// "<creationtime>T</creationtime><lastaccesstime>T</lastaccesstime><lastwritetime>T</lastwritetime>",
			// three elements with no root.
			fileAttribute += new XElement("creationtime", nowTime);
			fileAttribute += new XElement("lastaccesstime", nowTime);
			fileAttribute += new XElement("lastwritetime", nowTime);
			String urlEncodedFileAttribute = Crypto.UrlEncodeUpperCase(fileAttribute);

			// 串URL
			String url = this._webRelayURL+"/webrelay/initbinaryupload/";
			
			url += "?tk="+this._token;
			url += "&pa="+this._destFolderID;
			url += "&na="+urlEncodedDisplayBase64;
			url += "&at="+urlEncodedFileAttribute;
			// "sg" is always sent, with an empty value.
			url += "&sg=";
			url += "&fs="+this._fileSize;
			url += "&dis="+this._appInfo.sequenceID;
			// 0 means no file to overwrite; any other ID adds "fi" with that ID.
			if(this._overwriteFileID != 0)
			{
				url += "&fi="+this._overwriteFileID;
			}
			
			return url;
		}
	
		override protected String CreateXmlData()
		{
			// No body: every value travels in the URL built above.
			return null;
		}
	}
}
