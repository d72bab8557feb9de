using System;
using System.Xml;

namespace FenbeTec.HttpRequest 
{
	internal class RequestServiceGateway_Response : XmlResponse
	{
		private String _serviceGatewayUrl;
		
		public String serviceGatewayUrl{get{return _serviceGatewayUrl;}}
	
		public override void Init(string strData)
		{
			try{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(strData);
				XmlNodeList nodeList = xmlDoc.SelectNodes("requestservicegateway");
				
				Int32 errCode = Convert.ToInt32(nodeList.Item(0).SelectNodes("status").Item(0).InnerText);
				this._error = new RequestError(errCode);
				if(this._error.Failed()){return;}
				
				this._serviceGatewayUrl = "https://"+nodeList.Item(0).SelectNodes("servicegateway").Item(0).InnerText;
			}
			catch{
				// Also reached when the reply is not XML, or lacks "status" or "servicegateway".
				this._error = new RequestError(RequestError.Type.UnknownError);
			}
		}
	}
}
