/*
 * Three states, Unstart, Downloading and Downloaded, holding default values 0 to 2.
 */
namespace Q.MainExecute.Services
{
    enum DownloadNewVersionServiceStatus
    {
        Unstart,
        Downloading,
        Downloaded
    }
}
