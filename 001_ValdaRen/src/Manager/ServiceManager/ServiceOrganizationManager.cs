/*
 * Lazily created singleton that the configuration manager forwards organization requests to. None
 * of its three methods calls the REST service or returns data.
 */
using System;
using System.Net.Http;
using ValdaRen.Model;
using ValdaRen.Helpers;

using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.Manager.ServiceManager
{
    class ServiceOrganizationManager : IServiceOrgManager
    {
        /// <summary>
        /// Created on the first read of Instance. Lazy's default thread-safe mode makes two racing
        /// first reads share one instance.
        /// </summary>
        private static readonly Lazy<ServiceOrganizationManager> 
            ServiceOrganization = new Lazy<ServiceOrganizationManager>(() =>
        {
            return new ServiceOrganizationManager();
        });

        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        private ServiceOrganizationManager()
        {
        }

        public static ServiceOrganizationManager Instance
        {
            get
            {
                return ServiceOrganization.Value;
            }
        }
       
        public void GetAllOrganizations()
        {
            throw new System.NotImplementedException();
        }

        public void GetOrganizationDetails(int Id)
        {
            throw new System.NotImplementedException();
        }

        public void SetOrganizationDetails(Category organization)
        {
            throw new System.NotImplementedException();
        }
    }
}
