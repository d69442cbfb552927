// Stand-in for the obfuscator's string decoder used by SettingService, which can't be had here: it decodes nothing and gives the number's digits.
namespace btFy13pd5uf4WC4h18
{
    internal static class kgbOBx7BanbFa22Hp9
    {
        public static string ol99ukmDA(int n)
        {
            return n.ToString();
        }
    }
}
