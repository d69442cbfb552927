/*
 * Three values with explicit codes 3, 9 and 2, not in sequence.
 */
namespace Q.MainExecute.Services.WebAPI
{
    public enum ThirdType
    {
        QQ = 3,
        WX = 9,
        WB = 2
    }
}
