/*
 * Prepares an unauthorized third-party binding request to ubc/thirdbind, whose fields live in the
 * base class's Paramters dictionary. Start adds thirdtype and timestamp, signs all the fields with
 * an MD5 digest, and only then hands off to base.Start, so the fields must be set before Start is
 * called.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services.Ex;

namespace Q.MainExecute.Services.WebAPI
{
    class ThirdLoginBindItem : HttpWebAPI_Base<ResultModelBase>
    {
        public ThirdLoginBindItem()
        {
            IsAuthor = false;
            RUrl = "ubc/thirdbind";
        }

        public ThirdType ThridType { get; set; }

        /// <summary>
        /// Each property reads and writes Paramters under its own key, so setting a property is
        /// what puts the value into the request.
        /// </summary>
        public string name
        {
            get { return Paramters["name"]; }
            set { Paramters["name"] = value; }
        }

        public string access_token
        {
            get { return Paramters["access_token"]; }
            set { Paramters["access_token"] = value; }
        }

        public string bid
        {
            get { return Paramters["bid"]; }
            set { Paramters["bid"] = value; }
        }

        public string refresh_token
        {
            get { return Paramters["refresh_token"]; }
            set { Paramters["refresh_token"] = value; }
        }


        public string phone
        {
            get { return Paramters["phone"]; }
            set { Paramters["phone"] = value; }
        }

        public string vcode
        {
            get { return Paramters["vcode"]; }
            set { Paramters["vcode"] = value; }
        }

        public override void Start()
        {
            var timestamp = DateTimeEx.ToTimeStamp(DateTime.Now).ToString();
            Paramters["thirdtype"] = ((int)ThridType).ToString();
            Paramters["timestamp"] = timestamp;
            var md5Provider = new MD5CryptoServiceProvider();
            // The values are joined with no separators, in this fixed order, followed by a fixed
            // suffix; changing the order or format changes the hash.
            var sign = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}SIGN_SALT_PLACEHOLDER", access_token, bid, (int)ThridType,
                name, phone, refresh_token, timestamp, vcode);
            var md5 = md5Provider.ComputeHash(Encoding.UTF8.GetBytes(sign));
            // BitConverter yields pairs such as "0A-1B"; removing the dashes and lowering the case
            // leaves a 32-character lowercase hex digest.
            Paramters["sign"] = BitConverter.ToString(md5).Replace("-", "").ToLower();
            base.Start();
        }
    }
}
