using System;
using System.Text;

using System.Xml.Linq;
using System.Security.Cryptography;

namespace FenbeTec.HttpRequest
{
    /// <summary>
    /// This request provides the gateway info that allow launch all the server cluster.
    /// </summary>
    class RequestServiceGateway_Builder : XmlPostRequestBuilder<RequestServiceGateway_Response>
    {
        private LoginInfo _loginInfo;

        // Default setting, need modified according server setting and testing environment.
        private static String servicePortalURL = "https://gateway.service.example";

        /// <summary>
        /// Construct
        /// </summary>
        public RequestServiceGateway_Builder(ApplicationInfo appInfo,
                                             LoginInfo loginInfo,
                                             ResponseDelegate<RequestServiceGateway_Response> userDelegate,
                                             Object userData)
            : base(appInfo, userDelegate, userData)
        {
            _loginInfo = loginInfo;
        }

        /// <summary>
        /// Create URL
        /// </summary>
        protected override String CreateUrl()
        {
            // The trailing slash is part of the endpoint path appended to the portal address.
            return servicePortalURL + "/member/requestservicegateway/";
        }

        /// <summary>
        /// Create Xml Data
        /// </summary>
        protected override String CreateXmlData()
        {
            string pass = _loginInfo.password;
            if (pass != null)
            {
                MD5CryptoServiceProvider oMd5 = new MD5CryptoServiceProvider();
                // The password is lower-cased before hashing, so passwords that differ only in
                // letter case give the same digest. The 16-byte MD5 hash prints as 47 hyphenated
                // hex characters, and removing the hyphens leaves 32 uppercase hex digits.
                string pass_encrypt = BitConverter.ToString(oMd5.ComputeHash(Encoding.UTF8.GetBytes(pass.ToLower()))).Replace("-", "");
                string language = "en_US"; // The language of requesting-user's preference. Ex.: en_US, zh_TW, ... etc.
                int service = 1;
                string time = "2008/1/1"; // The last server update time of storage infomation. If the user passed is a new user, the time is "2008/1/1".

                return new XElement("requestservicegateway",
                                        new XElement("userid", _loginInfo.userID),
                                        new XElement("password", pass_encrypt),
                                        new XElement("language", language),
                                        new XElement("service", service),
                                        new XElement("time", time)).ToString();
            }
            else
            {
                // Without a password no request body is built, and null is returned instead of
                // XML.
                return null;
            }
        }
    }
}
