/*
 * Gives callers a handle on each request and starts it. Wrapper holds the ApplicationInfo. Each of
 * its methods builds the matching builder from its arguments and passes it to
 * BuildAndStartRequest, which calls Create, starts the handler and returns a RequestStatus at
 * once. That status holds the WebRequest for aborting, and an error that says only whether the
 * request could be built and started. The server's result arrives later, on another thread,
 * through the delegate passed in.
 */
using System;
using System.IO;
using System.Net;

namespace FenbeTec.HttpRequest
{
	// 每次request後所回傳的對象，user可透過此物件查看Request的狀態、中斷Request等行為
	public class RequestStatus
	{
		// http library的錯誤，可能為null				
		public RequestError Error;

		// 此次request的實物												
		public WebRequest request;

		public RequestStatus(RequestError.Type errorType)
		{
			this.Error = new RequestError(errorType);
		}
		
		// 中斷目前的request
		// user無法得知AbortRequest的時機點，有時會有意料外的bugreport
		// 若要確保Callback不被call，自己加flag
		// ex: _compileNeedAbort = true;
		//	   if(_compileNeedAbort){return;}
		// 若遇到abort時會發生Exception，請catch住它
		public void AbortRequest()
		{
			// When the build failed, request stays null, so aborting does nothing.
			if(this.request == null){return;}
			// Aborting a request in flight makes the pending End call throw a WebException with
			// status RequestCanceled. That reaches the delegate as a response whose error is
			// RequestCanceled.
			this.request.Abort();
		}

		public RequestStatus()	// 建構者:request成功
		{
			this.Error = new RequestError();
			this.request = null;
		}
	}
	
	// 發出Request時所製造的wrapper
	internal class Wrapper
	{
		private ApplicationInfo _appInfo;								// 應用程式內容


		// 參考WebStorageAPIPackageC++涵式庫實作
		public Wrapper(ApplicationInfo appInfo)
		{
			this._appInfo = appInfo;
		}

		// call此方法前，required狀態必須已齊全
		// 否則回傳error:RequestError.Type.WrongLoginInformation
		private RequestStatus BuildAndStartRequest(Builder requestBuilder)
		{
			// Create returns null when the URL or the ApplicationInfo is incomplete; that is the
			// only case reported as WrongLoginInformation here.
			RequestHandlerBase requestHandler = requestBuilder.Create();
			
			RequestStatus requestStatus = new RequestStatus();
			if(requestHandler == null)		// state not ready (maybe missing loginParameter)
			{
				requestStatus.Error = new RequestError(RequestError.Type.WrongLoginInformation);
				return requestStatus;
			}
			
			// 創造非同步request service
			requestHandler.Start();	// non-blocking call
								// 當被call到時，protocol task並沒有開始進行互動中
							
			requestStatus.request = requestHandler.request;
			// NoError only means the asynchronous cycle has begun. Server and connection errors
			// come later through the delegate, not through this status.
			requestStatus.Error = new RequestError(RequestError.Type.NoError);
			return requestStatus;
		}

		///先取得ServiceGateway，會用在LogIn服務
		///用loginInfo取得全域ServiceGateway URL
		internal RequestStatus RequestServiceGateway(LoginInfo loginInfo, ResponseDelegate<RequestServiceGateway_Response> del, object userData)
		{
			//製作該功能用builder
			Builder requestBuilder = new RequestServiceGateway_Builder(this._appInfo, loginInfo, del, userData);
										
			//建立connection request (GET製作時needParams="ts，pw"，POST製作時data="<用Xml編輯的資料>")
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		///用HTTP的POST指令在server上登入帳號資訊，進入server authentication部分，成功時回傳access token
		///透過Server要求Service Token
		///回傳token及infoRelayURL
		internal RequestStatus AcquireToken(LoginInfo loginInfo, String serviceGatewayURL, ResponseDelegate<AcquireToken_Response> del, object userData)
		{
			Builder requestBuilder = new AcquireToken_Builder(this._appInfo, loginInfo, serviceGatewayURL, del, userData);
										
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，取得rootFolder的ID
		internal RequestStatus GetRootFolder(LoginInfo loginInfo, String token, String infoRelayURL, ResponseDelegate<GetRootFolder_Response> del, object userData)
		{
			Builder requestBuilder = new GetRootFolder_Builder(this._appInfo, loginInfo, token, infoRelayURL, del, userData);
									
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，瀏覽folder
		internal RequestStatus BrowseFolder(LoginInfo loginInfo, String token, String infoRelayURL, Int64 folderID, ResponseDelegate<BrowseFolder_Response> del, object userData)
		{
			Builder requestBuilder = new BrowseFolder_Builder(this._appInfo, loginInfo, token, infoRelayURL, folderID, del, userData);
									
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，尋找指定folder中的檔案或folder
		internal RequestStatus FindEntry(LoginInfo loginInfo, String token, String infoRelayURL, Int64 parentFolderID, String entryName, ResponseDelegate<FindEntry_Response> del, object userData)
		{
			Builder requestBuilder = new FindEntry_Builder(this._appInfo, loginInfo, token, infoRelayURL, parentFolderID, entryName, del, userData);
									
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，建立folder
		internal RequestStatus CreateFolder(LoginInfo loginInfo, String token, String infoRelayURL, Int64 parentFolderID, String folderName, ResponseDelegate<CreateFolder_Response> del, object userData)
		{
			Builder requestBuilder = new CreateFolder_Builder(this._appInfo, loginInfo, token, infoRelayURL, parentFolderID, folderName, del, userData);
									
			return this.BuildAndStartRequest(requestBuilder);
		}

		//發出connection要求，download某檔案
		internal RequestStatus Download(String webRelayURL, String token, Int64 fileID, ResponseDelegate<Download_Response> del, object userData)
		{
			// Download takes no ApplicationInfo and sends no Authorization or Cookie header. Its
			// builder never returns null, so this status is NoError whenever WebRequest.Create
			// accepts the URL.
			Builder requestBuilder = new Download_Builder(webRelayURL, token, fileID, del, userData);
										
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，init upload
		internal RequestStatus InitUpload(String webRelayURL, String token, Int64 destFolderID, String fileName, Int32 fileSize, Int64 overwriteFileID, ResponseDelegate<InitUpload_Response> del, object userData)
		{
			// The builder takes the token before the relay URL, the reverse of this method's
			// parameter order.
			Builder requestBuilder = new InitUpload_Builder(this._appInfo, token, webRelayURL, destFolderID, fileName, fileSize, overwriteFileID, del, userData);
										
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，perform upload
		internal RequestStatus PerformUpload(String webRelayURL, String token, String transactionID, Stream streamToUpload, ResponseDelegate<PerformUpload_Response> del, object userData)
		{
			// The stream's Length must be known, since the builder reads the whole stream into one
			// array, starting at position 0.
			Builder requestBuilder = new PerformUpload_Builder(this._appInfo, token, webRelayURL, transactionID, streamToUpload, del, userData);
										
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，finish upload
		internal RequestStatus FinishUpload(String webRelayURL, String token, String transactionID, String lastChecksum, ResponseDelegate<FinishUpload_Response> del, object userData)
		{
			// Passing a null lastChecksum leaves the "lsg" parameter out of the URL.
			Builder requestBuilder = new FinishUpload_Builder(this._appInfo, token, webRelayURL, transactionID, lastChecksum,  del, userData);
										
			return this.BuildAndStartRequest(requestBuilder);
		}
		
		//發出connection要求，remove files
		internal RequestStatus RemoveFiles(LoginInfo loginInfo, String token, String infoRelayURL, Int64[] fileIds, ResponseDelegate<RemoveFiles_Response> del, object userData)
		{
			Builder requestBuilder = new RemoveFiles_Builder(this._appInfo, loginInfo, token, infoRelayURL, fileIds, del, userData);
									
			return this.BuildAndStartRequest(requestBuilder);
		}
	}
}
