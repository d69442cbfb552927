// Stand-in for the code's string hiding, which can't be had here: it decodes nothing, and the hidden text is used as it stands.
namespace Q.MainExecute.Util
{
    internal static class Encrypt
    {
        public static string Decrypt(string text)
        {
            return text;
        }
    }
}
