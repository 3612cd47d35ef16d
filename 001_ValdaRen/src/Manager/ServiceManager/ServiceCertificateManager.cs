/*
 * Lazily created singleton that forwards a course's certificate request to the shared REST service
 * and returns the service's string result.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft;
using ValdaRen.Model;
using ValdaRen.Helpers;
using ValdaRen.Manager;

using Refit;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;
using ValdaRen;
using Newtonsoft.Json.Linq;
using ValdaRen.Manager.ErrorManager;
using Xamarin.Forms.Internals;

namespace ValdaRen.Manager.ServiceManager
{
    class ServiceCertificateManager : IServiceCertificateManager
    {
        IRestService irest;
        /// <summary>
        /// With its default thread-safe mode, Lazy&lt;T&gt; builds the instance once, even when
        /// first reads of Instance race.
        /// </summary>
        private static readonly Lazy<ServiceCertificateManager>
            ServiceCertificate = new Lazy<ServiceCertificateManager>(() =>
            {
                return new ServiceCertificateManager();
            });

        private ServiceCertificateManager()
        {
        }

        public static ServiceCertificateManager Instance
        {
            get
            {
                return ServiceCertificate.Value;
            }
        }

        public async Task<string> GetCertificateFromService(int courseId)
        {
            try
            {
                // The REST service instance is fetched on every call into the irest field, which
                // all calls on this singleton overwrite.
                irest = IRestService.Instance;
                return await irest.GetCertificateFromService(courseId);
            }
            catch (ServiceManagerError) { throw; }
        }

        public void GetCertificatesAchieved()
        {
        }
    }
}
