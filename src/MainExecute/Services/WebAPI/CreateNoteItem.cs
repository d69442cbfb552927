/*
 * Describes a note-creation request sent by POST, plus the reply model that carries the new note's
 * id. Each of the eight string properties maps to one Paramters entry whose key Encrypt.Decrypt
 * produces on every get and set. Coordinates and radius are held as strings, so any number
 * formatting is up to the caller. Parent and AttachmemtFileList are plain auto-properties that
 * never touch Paramters, so they travel with the object without being part of the parameter set.
 */
using GalaSoft.MvvmLight;
using Q.MainExecute.Util;
using Q.MainExecute.Views.UCs;
using System.Collections.Generic;

namespace Q.MainExecute.Services.WebAPI
{
    class CreateNoteItem : HttpWebAPI_Base<CreateNoteItemResultModel>
    {
        public string title
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3f8cBT+y5R6kA==")];//title
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3f8cBT+y5R6kA==")] = value;//title
            }
        }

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

        public string tags
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3fBbILv+E+FrA==")];//tags
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3fBbILv+E+FrA==")] = value;//tags
            }
        }

        public string folder_id
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3fdagGQ/KlX1g==")];// folder_id
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3fdagGQ/KlX1g==")] = value;// folder_id
            }
        }

        /// <summary>
        /// Longitude, latitude, address and radius are separate entries, and nothing here checks
        /// that they are set together.
        /// </summary>
        public string longitude
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3eO0sh/MfDbEA==")];// longitude
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3eO0sh/MfDbEA==")] = value;// longitude
            }
        }

        public string latitude
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3eeJ1hB5H/ffw==")];// latitude
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3eeJ1hB5H/ffw==")] = value;// latitude
            }
        }

        public string address
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3cTcl9uMLELtw==")];// address
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3cTcl9uMLELtw==")] = value;// address
            }
        }

        public string radius
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3eQ0FTi782hnw==")];// radius
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3eQ0FTi782hnw==")] = value;// radius
            }
        }

        /// <summary>
        /// 父级树节点信息
        /// </summary>
        public NoteFolderTreeViewItem Parent { get; set; }

        /// <summary>
        /// 附件文件路径列表
        /// </summary>
        public List<string> AttachmemtFileList { get; set; }
    
        
        /// <summary>
        /// Only the route and method are set here. Unlike the tag and folder requests, no parameter
        /// gets a default, so each entry stays unset until its property is assigned.
        /// </summary>
        public CreateNoteItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3eO0sh/MfBiaw==");//notes
            Method = HttpMethod.POST;
        }

    }

    /// <summary>
    /// This is the reply to the creation call, and id holds the created note's identifier as a
    /// long.
    /// </summary>
    class CreateNoteItemResultModel : Q.MainExecute.Models.APIResult.ResultModelBase
    {
        public long id { get; set; }
    }

}
