using Newtonsoft.Json;

namespace Q.MainExecute.Models.APIResult
{
    /// <summary>
    /// 注册的返回结果
    /// </summary>
    public class RegisterResultModel : ResultModelBase
    {
    }
}
