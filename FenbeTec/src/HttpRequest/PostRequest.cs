/*
 * Supplies the POST side of the request builders. PostRequestBuilder.Create asks the subclass for
 * a URL and a body, checks ApplicationInfo, builds a WebRequest with Authorization and Cookie
 * headers, and wraps it in RequestHandler<T> together with the user delegate and data.
 * XmlPostRequestBuilder narrows the body step to an XML string, which it encodes as UTF-8. A null
 * result from Create is what Wrapper reports as WrongLoginInformation.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

namespace FenbeTec.HttpRequest
{
	// PostRequest用能力
	// 以及作為各PostRequest的範本
	internal abstract class PostRequestBuilder<T>: Builder where T : Response,new()
	{
		protected ApplicationInfo _appInfo;
		protected ResponseDelegate<T> _responseDelegate;
		protected object _userData;

		
		protected abstract String CreateUrl();			//必須實作URL的建立，由衍生者決定
		protected abstract Byte[] CreateData();			//必須實作資料的建立，由衍生者決定
		
		public PostRequestBuilder(ApplicationInfo appInfo, ResponseDelegate<T> responseDelegate, object userData)
		{
			this._appInfo = appInfo;
			this._responseDelegate = responseDelegate;
			this._userData = userData;
		}
		
		protected RequestHandler<T> CreateHandler(WebRequest req, Byte[] postData)
		{
			return new RequestHandler<T>(req, postData, this._userData, this._responseDelegate);
		}

		public override RequestHandlerBase Create()
		{			
			String url = this.CreateUrl();
			
			//建立POST資料
			Byte[] postData = CreateData();
			// CreateData has already run at this point; a null URL throws its result away and
			// returns no handler.
			if(url == null){return null;}	//data not complete
			
			return this.CreateRequest(url, postData, this._appInfo);
		}
		
		protected RequestHandlerBase CreateRequest(String url, byte[] data, ApplicationInfo appInfo)
				//配置RequestHandler物件，用於之後的request
		{
			// A missing appInfo, or an empty or null sequenceID or progKey, returns null before
			// any network call is made.
			if(appInfo == null){return null;}
			if((appInfo.sequenceID == null)||(appInfo.sequenceID == "")){return null;}
			if((appInfo.progKey == null)||(appInfo.progKey == "")){return null;}
			
			// 產生WebRequest，並且塞好相關HttpRequestHeader
			WebRequest req = WebRequest.Create(url);
			req.Method = "POST";
			req.Headers.Add("Authorization", CreateAuthorizationString(appInfo));
			req.Headers.Add("Cookie", CreateCookieString(appInfo.sequenceID));
			
			//建立RequestHandler物件
			RequestHandlerBase requestHandler;
			if(data != null)
			{ 
				// ContentLength is set only when there is a body. A POST without data leaves it
				// unset and sends nothing.
				req.ContentLength = data.Length;
				requestHandler = this.CreateHandler(req, data);		//CreateHandler實作於此
			}
			else
			{//若沒有POST資料，不配置POST資料量
				requestHandler = this.CreateHandler(req, null);
			}
			return requestHandler;
		}
		
		// 依照award演算法進行安全性編碼
		private static String CreateAuthorizationString(ApplicationInfo appInfo)
		{
			// The nonce equals the timestamp, so two requests in the same second carry the same
			// nonce. The signed text is "nonce=T&signature_method=HMAC-SHA1&timestamp=T", URL
			// encoded in upper case, then signed with progKey.
			String signatureMethod = "HMAC-SHA1";
			String timestamp = Convert.ToString(Time.GetTimestamp(DateTime.Now));
			String nonce = timestamp;
			
			StringBuilder stringBuilder = new StringBuilder();			
			stringBuilder.Append("nonce=").Append(nonce).Append("&signature_method=").Append(signatureMethod).Append("&timestamp=").Append(timestamp);
			// progKey is the key for the signature over the URL-encoded parameter string.
			String signature = Crypto.DoHMacSH1
									(Crypto.UrlEncodeUpperCase(stringBuilder.ToString()), appInfo.progKey);
			
			StringBuilder strBuilder = new StringBuilder();
			// Gives signature_method="HMAC-SHA1",timestamp="T",nonce="T",signature="S", with the
			// fields separated by commas and no spaces.
			strBuilder.Append("signature_method=\"").Append(signatureMethod).Append("\",")
				.Append("timestamp=\"").Append(timestamp).Append("\",")
				.Append("nonce=\"").Append(nonce).Append("\",")
				.Append("signature=\"").Append(signature).Append("\"");
			return strBuilder.ToString();
		}
		
		private static String CreateCookieString(String sequenceID)
		{
			// "sid" carries the same sequenceID that the upload URLs send as "dis".
			return "Cookie=OMNISTORE_VER=1_0;"+
							";EEE_MANU=MISALIN"+
							";EEE_PROD=AWS"+
							";sid="+sequenceID+";";
		}
	}
	
	// 以Xml資料的PostRequest範本
	internal abstract class XmlPostRequestBuilder<T> : PostRequestBuilder<T> where T : Response,new()
	{
		public XmlPostRequestBuilder(ApplicationInfo appInfo, ResponseDelegate<T> responseDelegate, object userData)
						:base(appInfo, responseDelegate, userData){}
	
		protected override Byte[] CreateData()
		{
			string xmlStr = this.CreateXmlData();	//必須實作XmlData的建立，由衍生者決定
			// A null XML string gives a null body, which CreateRequest treats as "no post data".
			if(xmlStr == null){return null;}
			// GetBytes writes no byte order mark, and XElement.ToString adds no XML declaration,
			// so the body starts with the root element.
			return new UTF8Encoding().GetBytes(xmlStr);
		}
		
		protected abstract String CreateXmlData();
	}
}
