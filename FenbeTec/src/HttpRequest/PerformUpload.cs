using System;
using System.IO;
using System.Xml;

namespace FenbeTec.HttpRequest
{
	// Request子類別
	internal class PerformUpload_Response : XmlResponse
	{
		// 子類別必須實作剖析從Web Storage回應xml的方法
		public override void Init(string strData)
		{
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				// Only the status is read. There is no data beyond the error.
				XmlNodeList nodeList = xmlDoc.SelectNodes("resumebinaryupload ");
			
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				this._error.Failed();
			}
			catch{
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}

	// Builder子類別
	internal class PerformUpload_Builder : PostRequestBuilder<PerformUpload_Response>
	{
		private String _token;
		private String _webRelayURL;
		private String _transactionID;
		private Stream _stream;

		public PerformUpload_Builder(ApplicationInfo appInfo, String token, String webRelayURL, String transactionID, 
									Stream streamToUpload, 
									ResponseDelegate<PerformUpload_Response> userDelegate, object userData)
									:base(appInfo, userDelegate, userData) 
		{
			this._token = token;
			this._webRelayURL = webRelayURL;
			this._transactionID = transactionID;
			this._stream = streamToUpload;
		}

		// PostRequestBuilder範本方法實作
		override protected String CreateUrl()
		{
			// Sends the token, the transaction id from InitUpload and the sequence id in the
			// query.
			return this._webRelayURL+"/webrelay/resumebinaryupload/"+
						"?tk="+this._token+"&tx="+this._transactionID+"&dis="+this._appInfo.sequenceID;
		}

		/// <summary>
		/// The body is the raw stream bytes, not XML, so this builder derives from
		/// PostRequestBuilder directly. The array is sized to the stream's Length, and the whole
		/// stream is read from its start, as many Read calls as it takes.
		/// </summary>
		override protected byte[] CreateData()
		{
			Byte[] results = new Byte[this._stream.Length];
			this._stream.Position = 0;
			for(int read = 0, n = 1; n > 0 && read < results.Length; read += n){n = this._stream.Read(results, read, results.Length - read);}
			return results;
		}
	}
}
