/*
 * Closes an upload transaction. FinishUpload_Builder puts the token, transaction ID, sequence ID
 * and, when known, the last checksum into the query string of a POST with no body.
 * FinishUpload_Response reads the status and the file ID of the stored file. The transaction ID
 * and checksum are the kind of values InitUpload_Response reads.
 */
using System;
using System.Xml;

namespace FenbeTec.HttpRequest
{
	internal class FinishUpload_Response : XmlResponse
	{
		private Int64 _fileID;
		
		public Int64 fileID{get{return _fileID;}}
		
		public override void Init(string strData)
		{
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				XmlNodeList nodeList = xmlDoc.SelectNodes("finishbinaryupload ");
				
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				if(this._error.Failed()){return;}
				
				// The "fileid" element is optional. When it is absent, fileID stays 0 and the
				// status still counts as success.
				if((nodeList.Item(0).SelectNodes("fileid") != null) && 
					(nodeList.Item(0).SelectNodes("fileid").Item(0) != null))
				{
					this._fileID = Convert.ToInt64(nodeList.Item(0).SelectNodes("fileid").Item(0).InnerText);
				}
			}
			catch{
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}

	internal class FinishUpload_Builder : XmlPostRequestBuilder<FinishUpload_Response>
	{
		private String _token;
		private String _webRelayURL;
		private String _transactionID;
		private String _lastChecksum;
	
		public FinishUpload_Builder(ApplicationInfo appInfo, String token, String webRelayURL, 
									String transactionID, String lastChecksum,
									ResponseDelegate<FinishUpload_Response> userDelegate, object userData)
			:base(appInfo, userDelegate, userData) 
		{
			this._token = token;
			this._webRelayURL = webRelayURL;
			this._transactionID = transactionID;
			this._lastChecksum = lastChecksum;
		}
	
		// PostRequestBuilder範本方法實作
		override protected String CreateUrl()
		{
			String url = this._webRelayURL+"/webrelay/finishbinaryupload/";
			
			url += "?tk="+this._token;
			url += "&tx="+this._transactionID;
			url += "&dis="+this._appInfo.sequenceID;
			// "lsg" is left out when the checksum is null, as InitUpload_Response leaves it when
			// the reply has no "latestchecksum".
			if(this._lastChecksum != null){url += "&lsg="+this._lastChecksum;}
			
			return url;
		}
	
		override protected String CreateXmlData()
		{
			// A null body makes RequestHandler skip the request stream, so all the data travels in
			// the URL.
			return null;
		}
	}
}
