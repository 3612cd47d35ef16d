/*
 * Drives a certificate screen for one course. The constructor picks unlocked or locked heading and
 * message text from the completion flag, and each property setter raises a change notification so
 * bound views refresh. GetAndDownloadCertificate uses the course's stored certificate URL when
 * there is one. Otherwise it asks the default client for the certificate, then on the main thread
 * either downloads it or shows the returned text as a toast. Every download goes through the
 * platform file manager, using a filename taken from the URL.
 */
using System;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    class CertificateViewModel : ActivityIndicatorBase
    {
        private string certificateHeading;
        private string certificateMessage;
        private bool certificateIsAvailable;
        private string certificateLockIconSource = string.Empty;
        readonly Course courseObj;

        public CertificateViewModel(bool courseCompleted, Course courseObj)
        {
            // The lock icon is set whether or not the course is completed, so
            // CertificateIsAvailable is what tells the two states apart.
            CertificateLockIconSource = "resource://ValdaRen.Images.lock.svg";
            this.courseObj = courseObj;

            if (courseCompleted)
            {
                CertificateIsAvailable = true;
                CertificateHeading = AppResource.CertificateDoneTitle;
                CertificateMessage = AppResource.CertificateDoneMessage;
            }
            else
            {
                CertificateIsAvailable = false;
                CertificateHeading = AppResource.CertificateLockTitle;
                CertificateMessage = AppResource.CertificateLockMessage;
            }
        }

        public string CertificateHeading
        {
            get => certificateHeading;
            set
            {
                certificateHeading = value;
                RaisePropertyChanged(nameof(CertificateHeading));
            }
        }

        public string CertificateMessage
        {
            get => certificateMessage;
            set
            {
                certificateMessage = value;
                RaisePropertyChanged(nameof(CertificateMessage));
            }
        }

        public bool CertificateIsAvailable
        {
            get => certificateIsAvailable;
            set
            {
                certificateIsAvailable = value;
                RaisePropertyChanged(nameof(CertificateIsAvailable));
            }
        }

        public string CertificateLockIconSource
        {
            get => certificateLockIconSource;
            set 
            {
                certificateLockIconSource = value;
                RaisePropertyChanged(nameof(CertificateLockIconSource));
            }
        }

        public async Task GetAndDownloadCertificate()
        {
            // A null or empty URL both lead to a service request; any other value skips the
            // network call and downloads at once.
            if (string.IsNullOrEmpty(courseObj.CertificateUrl))
            {
                var certificate = await ClientAbstractionLayer.Instance().GetDefaultClient().GetCertificateFromService(courseObj);

                // The result is handled inside BeginInvokeOnMainThread, so the download or toast
                // runs on the main thread. On failure Item2 holds the message to show instead of a
                // URL.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (certificate.Item1 == EnumHelper.Status.Success)
                    {
                        DownloadCertificate(certificate.Item2);
                    }
                    else
                    {
                        DependencyService.Get<IToastImpl>().ShowToast(certificate.Item2, false);
                    }
                });
            }
            else
            {
                // This branch runs on the calling thread, without being posted to the main thread.
                DownloadCertificate(courseObj.CertificateUrl);
            }
        }

        public void DownloadCertificate(string url)
        {
            var filename = ValdaRen.Helpers.UtilityHelper.GetFilename( url );
            // The course Id is passed along with the URL and the derived filename.
            DependencyService.Get<IFileManager>().DownloadCertificate(url, filename, courseObj.Id);
        }
    }
}
