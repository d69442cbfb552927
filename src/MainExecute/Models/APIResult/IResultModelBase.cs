namespace Q.MainExecute.Models.APIResult
{
    /// <summary>
    /// Every web service result carries a numeric code and a message.
    /// </summary>
    public interface IResultModelBase
    {
        long Code { get; set; }
        string Msg { get; set; }
    }
}
