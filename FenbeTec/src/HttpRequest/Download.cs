/*
 * Downloads one file by its ID with a plain request to the web relay, with the token in the path
 * and the ID as the "fi" query value. Download_Builder creates the WebRequest and wraps it in
 * RequestHandler. When the answer arrives, Download_Response.Init gets the raw WebResponse, not
 * parsed XML text: it takes the file name from Content-Disposition and copies the body into
 * memory.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

// Http Request "directdownload"
namespace FenbeTec.HttpRequest
{
	// Request子類別
	internal class Download_Response: Response
	{
		private Stream _downloadStream = null;
		private String _fileName;
	
		public Stream DownloadStream{get{return _downloadStream;}}
		public String fileName{get{return _fileName;}}
	
		public override void Init(WebResponse webResponse)
		{
			try{
				//從Header中取得下載回來的檔名
				// Content-Disposition: attachment;filename="D.png";filename*=utf-8''D.png
				string contentDispositionStr = webResponse.Headers["Content-Disposition"];
				// 比對以下部分
				// filename="(比對的對象)"
				Regex myRegex = new Regex("filename=\"(.*?)\"");
				// With no such header the string is null, Match throws and the catch reports
				// UnknownError. If the header has no quoted filename, Groups[1] is empty and the
				// name becomes "".
				Match myMatch = myRegex.Match(contentDispositionStr);
				_fileName = myMatch.Groups[1].ToString();
				
				// 將檔案內容讀至DownloadStream
				Stream respStream = webResponse.GetResponseStream();
				_downloadStream = new MemoryStream();
				
				byte[] buffer = new Byte[256];
				int bytesRead = 0;
				do
				{
					// Read returns 0 only at the end of the stream, so the last pass writes
					// nothing and ends the loop.
					bytesRead = respStream.Read(buffer, 0, buffer.Length);
					_downloadStream.Write(buffer, 0, bytesRead);
				}while(bytesRead > 0);
				// Rewound so the delegate can read the copied body from its first byte.
				_downloadStream.Position = 0;
				
				this._error = new RequestError(RequestError.Type.NoError);
				
				respStream.Close();
			}
			catch{
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}
	
	// Builder子類別
	internal class Download_Builder:Builder
	{
		private String _webRelayURL;
		private String _token;
		private Int64 _fileID;
		private ResponseDelegate<Download_Response> _userDelegate;
		private object _userData;

		public Download_Builder(String webRelayURL, String token, Int64 fileID, 
								ResponseDelegate<Download_Response> userDelegate, object userData)
		{
			this._webRelayURL = webRelayURL;
			this._token = token;
			this._fileID = fileID;
			this._userDelegate = userDelegate;
			this._userData = userData;
		}
		
		public override RequestHandlerBase Create()
		{
			string url = _webRelayURL+
							"/webrelay/directdownload/"+_token+"/?fi="+_fileID;
			
			WebRequest req = WebRequest.Create(url);
			// No post data is given, so Start skips the request stream and asks for the response
			// at once, with WebRequest's default method.
			return new RequestHandler<Download_Response>(req, _userData, _userDelegate);
		}		
	}
}
