/*
 * Declares one awaitable download operation taking a URL, name and course id, and returning a
 * download result.
 */
using ValdaRen.Helpers;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValdaRen.Manager
{
    public interface ICertificate
    {
        Task<StringConstants.DownloadResultData> DownloadCertificate(string url, string name, int courseId);
    }
}
