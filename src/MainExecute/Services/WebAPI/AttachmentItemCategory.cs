/*
 * Maps file extensions to numeric codes in blocks of ten thousand: images 1xxxx, audio 2xxxx,
 * video 3xxxx, documents 4xxxx, plus unkown 50000.
 */
namespace Q.MainExecute.Services.WebAPI
{
    public enum AttachmentItemCategory
    {
        gif = 10001,
        jpg = 10002,
        /// <summary>
        /// jpeg, docx and xlsx reuse the value above them, so ToString may give either name.
        /// </summary>
        jpeg = 10002,
        bmp = 10003,
        png = 10004,
        svg = 10005,
        ico = 10006,
        tif = 10007,
        mp3 = 20001,
        mid = 20002,
        wav = 20003,
        mpeg = 30001,
        mov = 30002,
        avi = 30003,
        pdf = 40001,
        txt = 40002,
        doc = 40003,
        docx = 40003,
        rtf = 40004,
        ppt = 40005,
        html = 40006,
        htm = 40007,
        xml = 40008,
        xls = 40009,
        xlsx = 40009,
        unkown = 50000
    }
}
