/*
 * Runs every request asynchronously and turns the answer into a typed response.
 * RequestHandlerBase.Start either first asks for the request stream, writes the post data and then
 * asks for the response, or asks for the response at once. Each step resumes in a static callback
 * that gets the handler back from AsyncState. RequestHandler<T> then makes a new T, lets it parse
 * the WebResponse, and passes it with the user data to the delegate. XmlResponse reads the body as
 * UTF-8 text and hands it to its subclass's string Init. Cancellations and connection failures
 * reach the same delegate as a T that carries only an error type.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

// Http Request的基礎建設
namespace FenbeTec.HttpRequest
{
	// Request基礎類別
	internal abstract class Response
	{
		/// <summary>
		/// Starts with a default error, so Error is never null on a response that was not
		/// initialized.
		/// </summary>
		protected RequestError _error = new RequestError();

		public RequestError Error{get{return this._error;} set{_error = value;}}
		public abstract void Init(System.Net.WebResponse webResponse);
		/// <summary>
		/// Both forward to Error, so they throw if a caller has set Error to null.
		/// </summary>
		public bool Failed(){return this.Error.Failed();}
		public bool Succeeded(){return this.Error.Succeeded();}
	}
	
	// Request基礎類別:處理Xml格式的Request
	internal abstract class XmlResponse : Response
	{
		public override void Init(System.Net.WebResponse webResponse)
		{
			Stream resStream = null;
	
			try{
				// If this throws, the method returns without calling the string Init, and the
				// response keeps the error it already had.
				resStream = webResponse.GetResponseStream();
			}
			catch{
				resStream = null;
				return;
			}
	
			string strData = "";
			try{
				// 將response內容以字串方式傳給子類別
				StreamReader streamReader;
				UTF8Encoding utf8 = new UTF8Encoding();
				streamReader = new StreamReader(resStream, utf8);
				
				char[] buffer = new char[257];
				// Reads at most 256 characters per pass and appends each chunk. For example, a
				// 600-character body arrives as 256, 256 and 88 characters, then a read of 0 ends
				// the loop.
				int cRead = streamReader.Read(buffer, 0, 256);
				while (cRead > 0)
				{
					string strResult = new string(buffer, 0, cRead);
					strData += strResult;
					cRead = streamReader.Read(buffer, 0, 256);
					strResult = null;
				}
				utf8 = null;
				streamReader = null;
				buffer = null;
			}
			catch{
				// The subclass then gets "". LoadXml on an empty string throws, so each subclass
				// shown reports UnknownError.
				strData = "";
			}
			
			//子類別負責以XML解析strData，並且設定自己的_error
			//ex: "responseGateway" | "folderInfo"
			this.Init(strData);
			// Closed only after the subclass has finished parsing the text.
			resStream.Close();
		}
	
		// 子類別必須實作剖析從Web Storage回應xml的方法
		public abstract void Init(string responseStr);
	}
	
	// Request基礎類別:封包管理
	internal abstract class RequestHandlerBase
	{
		// 協調request的物件
		protected WebRequest _request;
		
		// PostRequest的資料
		protected byte[] _postData;

		// 非同步 [Interface] Response
		protected abstract void SendResponse(WebResponse response);
		
		// 非同步 [Interface] Response
		protected abstract void SendResponse(RequestError.Type errorType);
		
		// [property] request.
		public WebRequest request {get{return this._request;}}
		
		public RequestHandlerBase(WebRequest req) 
		{
			this._request = req;
			this._postData = null;
		}
		public RequestHandlerBase(WebRequest req, byte[] postData) 
		{
			this._request = req;
			this._postData = postData;
		}

		// 開始非同步請求流程(Cycle)
		public void Start()
		{
			// Post 且 有post內容
			if(this._request.Method == "POST" && this._postData != null)
			{
				// Only a POST with data goes through the request stream. A GET, or a POST whose
				// builder gave no body, goes straight to the response.
				this.AskForPostStream();
				return;
			}
	
			// 不然直接連絡服務器
			this.AskForResponse();
		}
	
		// prepare the upload stream，之後會進入其他cycle
		protected void AskForPostStream()
		{
			// The handler passes itself as the state object, because the static callback has no
			// other way to reach it.
			this._request.BeginGetRequestStream(new AsyncCallback(AskForPostStream_Callback), this);
		}
	
		// 處理準備 upload steam，按路徑A->B
		private static void AskForPostStream_Callback(System.IAsyncResult asynchronousResult)
		{
			//get back original RSH
			RequestHandlerBase rsh = (RequestHandlerBase)(asynchronousResult.AsyncState);
			rsh.ReceivePostStream(asynchronousResult);
		}
		private void ReceivePostStream(System.IAsyncResult asynchronousResult)
		{
			// 處理request時發生的Exception
			try
			{
				// The post stream is closed even if writing fails. The response is requested only
				// after the whole body has been written.
				Stream postStream = this._request.EndGetRequestStream(asynchronousResult);
				try{this.HandlePostStream(postStream);}
				finally{postStream.Close();}
				this.AskForResponse();
			}
			catch(WebException ex)
			{
				//Request中斷Exception (WebException.Status==WebExceptionStatus.RequestCanceled)
				//連線相關Exception (其他WebException.Status)
				if(ex.Status == WebExceptionStatus.RequestCanceled){this.SendResponse(RequestError.Type.RequestCanceled);}
				else{this.SendResponse(RequestError.Type.ConnectionError);}
			}
		}
	
		// 將Request該送出的內容送進post stream
		private void HandlePostStream(Stream postStream)
		{
			// Start routes only requests with data here, but the check keeps a null body from
			// reaching Write.
			if(this._postData == null){return;}
			postStream.Write(this._postData,0,this._postData.Length);
		}
	
		// 取得Response
		private void AskForResponse()
		{
			this._request.BeginGetResponse(new AsyncCallback(AskForResponse_Callback), this);
		}
	
		// 開始接response，按路徑A->C
		private static void AskForResponse_Callback(System.IAsyncResult asynchronousResult)
		{
			//get back original RSH
			RequestHandlerBase rsh = (RequestHandlerBase)(asynchronousResult.AsyncState);
			rsh.ReceiveResponse(asynchronousResult);
		}
		private void ReceiveResponse(System.IAsyncResult asynchronousResult)
		{
			try
			{
				// HandleResponse calls the delegate before Close, so a delegate that reads the
				// WebResponse must finish reading before it returns.
				WebResponse response = this._request.EndGetResponse(asynchronousResult);
				this.HandleResponse(response);
				response.Close();
			}
			catch(WebException ex)
			{
				// The error status's response is closed, or its connection stays held.
				if(ex.Response != null){ex.Response.Close();}
				//Request中斷Exception (WebException.Status==WebExceptionStatus.RequestCanceled)
				//連線相關Exception (其他WebException.Status)
				if(ex.Status == WebExceptionStatus.RequestCanceled){this.SendResponse(RequestError.Type.RequestCanceled);}
				else{this.SendResponse(RequestError.Type.ConnectionError);}
			}
		}
	
		// 統一的Response處理流程
		private void HandleResponse(WebResponse response)
		{
			// Overridden by RequestHandler<T>, which parses the response and calls the user
			// delegate on the same thread.
			this.SendResponse(response);
		}
	}

	// Request基礎類別:找出Response剖析結果，引導到Response子類別
	internal class RequestHandler<T> : RequestHandlerBase where T : Response,new()
	{
		// 呼叫SendResponse時所需執行的Delegate
		private ResponseDelegate<T> _delegate;
		
		// 建構者呼叫Delegate的Userdata
		private object _userData;

		//建構者
		public RequestHandler(WebRequest req, object userData, 
								ResponseDelegate<T> del) : base(req)
		{
			this._delegate = del;
			this._userData = userData;
		}
		
		//建構者
		public RequestHandler(WebRequest req, byte[] postData, object userData, 
								ResponseDelegate<T> del) : base(req, postData)
		{
			this._delegate = del;
			this._userData = userData;
		}
		
		// 發生各種Exception之後要做的事
		override protected void SendResponse(RequestError.Type errorType)
		{
			// The new() constraint allows this. The fresh T gets only the error type; its data
			// fields keep their defaults.
			T resp = new T();
			resp.Error = new RequestError(errorType);
			this._delegate(resp, this._userData);
		}
		
		// 解讀Request到一半的結果
		override protected void SendResponse(WebResponse webResponse)
		{
			T resp = new T();
			// The delegate still gets a response object, marked UnknownError, rather than a null.
			if(webResponse == null)
			{
				resp.Error = new RequestError(RequestError.Type.UnknownError);
			}
			else
			{
				resp.Init(webResponse);
			}
			// Runs on whichever thread completed the asynchronous call, not on the thread that
			// called Start.
			this._delegate(resp, this._userData);
		}
	}
}
