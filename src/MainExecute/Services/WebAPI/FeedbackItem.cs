/*
 * Describes a feedback submission sent by POST with four string parameters: pic_id, content, score
 * and email. Each is stored in Paramters under a key that Encrypt.Decrypt produces on every
 * access. The constructor sets only the route and method, so every parameter stays unset until it
 * is assigned.
 */
using System;
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class FeedbackItem : HttpWebAPI_Base<Q.MainExecute.Models.APIResult.ResultModelBase>
    {

        public string pic_id
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3dZB037HtyAbw==")];//pic_id
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3dZB037HtyAbw==")] = value;//pic_id
            }
        }
        /// <summary>
        /// 反馈内容
        /// </summary>
        public string content
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3fwoWRjcP2BIQ==")];//content
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3fwoWRjcP2BIQ==")] = value;//content
            }
        }
        /// <summary>
        /// String，是，软件评分
        /// </summary>
        public string score
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3ebjTCO9mx1Ew==")];// score
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3ebjTCO9mx1Ew==")] = value;// score
            }
        }

        /// <summary>
        /// The email is stored exactly as given, and no format check happens here.
        /// </summary>
        public string email
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3ciVfomtu9Zug==")];// email
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3ciVfomtu9Zug==")] = value;// email
            }
        }

        public FeedbackItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3eL8ZKv/G9Ahg==");//feedback
            Method = HttpMethod.POST;
        }

    }
}
