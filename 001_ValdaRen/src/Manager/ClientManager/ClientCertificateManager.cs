/*
 * Fetches a course certificate from the default service, puts its URL on the course and in the
 * default database, and reports the result as a status paired with either the URL or a message for
 * the user. GetCertificateFromService drives the flow and calls UpdateCourseCertificate only after
 * a non-empty answer. GetCertificatesAchieved turns a ServiceManagerError into a plain Exception
 * that keeps the original as its inner exception.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using System;
using System.Threading.Tasks;
using static ValdaRen.Helpers.ErrorHelper;

namespace ValdaRen.Manager.ClientManager
{
    internal class ClientCertificateManager : IClientCertificateManager
    {
        private ClientCertificateManager()
        {
        }

        private static readonly Lazy<ClientCertificateManager> CCertificateManager = new Lazy<ClientCertificateManager>(() =>
        {
            return new ClientCertificateManager();
        });

        public static ClientCertificateManager Instance
        {
            get
            {
                return CCertificateManager.Value;
            }

        }

        public async Task<Tuple<EnumHelper.Status, string>> GetCertificateFromService(Course courseObj)
        {
            string certificateString = string.Empty;
            EnumHelper.Status certificateStatus = EnumHelper.Status.Success;
            // Task.Run given an async lambda returns a task that ends only when the inner await
            // finishes, so the two captured locals are final when the tuple is built below.
            await Task.Run(async () =>
            {
                try
                {
                    certificateString = await ServiceAbstractionLayer.Instance().GetDefaultService().GetCertificateFromService(courseObj.Id);
                    // A null or empty answer counts as failure: the resource message is returned
                    // with Failure, and the course is neither changed nor stored.
                    if (string.IsNullOrEmpty(certificateString))
                    {
                        certificateString = LocResources.AppResource.ServiceFailureError;
                        certificateStatus = EnumHelper.Status.Failure;
                        return;
                    }
                    courseObj.CertificateUrl = certificateString;
                    UpdateCourseCertificate(courseObj);
                }
                catch (ServiceManagerError sException)
                {
                    Tuple<EnumRestApi, StatusCodes> error = sException.GetErrorInfo();
                    // GetErrorMessage turns the API and status code pair carried by the error into
                    // the text returned with Failure; exceptions of other types are not caught
                    // here and leave through the await.
                    certificateString = GetErrorMessage(error.Item1, error.Item2);
                    certificateStatus = EnumHelper.Status.Failure;
                }
            });
            return Tuple.Create(certificateStatus, certificateString);
        }

        public void GetCertificatesAchieved()
        {
            try
            {
                ServiceAbstractionLayer.Instance().GetDefaultService().GetCertificatesAchieved();
            }
            catch (ServiceManagerError sm)
            {
                throw new System.Exception("Exception Inside GetCertificatesAchieved: " + sm.Message + "\n" + sm.StackTrace, sm);
            }
        }

        private void UpdateCourseCertificate(Course courseObj)
        {
            // A DBManagerError from the store is caught and dropped here, so
            // GetCertificateFromService still returns Success with the URL even when the row was
            // not updated.
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().UpdateCourseCertificate(courseObj);
            }
            catch (DBManagerError)
            {
            }
        }
    }
}
