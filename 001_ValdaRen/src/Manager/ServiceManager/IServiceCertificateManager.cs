/*
 * Declares fetching a course's certificate as a string, and fetching achieved certificates.
 */
using System.Threading.Tasks;

namespace ValdaRen.Manager.ServiceManager
{
    interface IServiceCertificateManager
    {
        Task<string> GetCertificateFromService(int courseId);

        void GetCertificatesAchieved();
    }
}
