/*
 * Plain data holder for a signed-in user's account, storage figures and access token, with no
 * behaviour of its own.
 */
namespace Q.MainExecute.Services
{
    /// <summary>
    /// 用户信息类
    /// </summary>
    public class UserInfo
    {
        public long UserId { get; set; }
        public string AccountName { get; set; }
        public string UserName { get; set; }
        public string Phone { get; set; }
        public string NickName { get; set; }
        public string Email { get; set; }
        public long DeaultFolder { get; set; }
        public long Id { get; set; }
        public long TotalSpace { get; set; }
        public long UsedSpace { get; set; }
        public string AccessToken { get; set; }
    }
}
