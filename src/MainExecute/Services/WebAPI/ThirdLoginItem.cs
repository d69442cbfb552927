/*
 * Posts an unauthorized third-party login for ThirdId. Start fills in bid, thirdtype and
 * timestamp, signs them with MD5, then lets the base class send the request.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Q.MainExecute.Models;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services.Ex;

namespace Q.MainExecute.Services.WebAPI
{
    class ThirdLoginItem : HttpWebAPI_Base<LoginResultModel>
    {
        public string ThirdId { get; set; }
        public ThirdType ThridType { get; set; }

        public ThirdLoginItem()
        {
            RUrl = "ubc/thirdlogin";
            Method = HttpMethod.POST;
            IsAuthor = false;
        }

        public override void Start()
        {
            var timestamp = DateTimeEx.ToTimeStamp(DateTime.Now).ToString();
            Paramters["bid"] = ThirdId;
            Paramters["thirdtype"] = ((int)ThridType).ToString();
            Paramters["timestamp"] = timestamp;
            var md5Provider = new MD5CryptoServiceProvider();
            // Only the id, the numeric type and the timestamp are signed, joined without
            // separators and followed by a fixed suffix, so the hash changes whenever any one of
            // them does.
            var sign = string.Format("{0}{1}{2}SIGN_SALT_PLACEHOLDER", ThirdId, (int)ThridType, timestamp);
            var md5 = md5Provider.ComputeHash(Encoding.UTF8.GetBytes(sign));
            Paramters["sign"] = BitConverter.ToString(md5).Replace("-", "").ToLower();
            base.Start();
        }
    }
}
