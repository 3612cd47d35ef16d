/*
 * Fetches pages of recommended jobs over HTTP for the signed-in member. One lazily built instance
 * holds a single HttpClient that each call reuses. GetAllJobs fills the URL template with the
 * offset and page size, sends the stored token as a bearer header, and maps the "elements" array
 * of the JSON reply to Job objects; any error along the way surfaces as ServiceManagerError.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Refit;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Shared single instance that gets the jobs LinkedIn recommends to the signed-in member.
    /// </summary>
    class ILinkedInService
    {
        internal const string LOG_TAG = "ILinkedInService: ";

        private static readonly Lazy<ILinkedInService>
            LinkedInService = new Lazy<ILinkedInService>(() =>
            {
                return new ILinkedInService();
            });

        private readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Private so that Instance is the only way to get the object.
        /// </summary>
        private ILinkedInService()
        {
        }

        public static ILinkedInService Instance
        {
            get
            {
                return LinkedInService.Value;
            }
        }

        /// <summary>
        /// Gets one page of recommended jobs, from the start offset and of at most count jobs.
        /// Any failure is thrown as ServiceManagerError.
        /// </summary>
        public async Task<List<Job>> GetAllJobs(int start, int count)
        {
            List<Job> jobs = null;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, string.Format(StringConstants.RecommendedJobUrl, start, count));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AuthData);
                var response = await httpClient.SendAsync(request);
                if (!response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    // A non-OK reply becomes a Refit ApiException, which the catch below wraps
                    // like any other failure.
                    throw await ApiException.Create(request, HttpMethod.Get, response, new RefitSettings());
                }
                var responseData = await response.Content.ReadAsStringAsync();
                // A reply without an "elements" key yields an empty list rather than null.
                jobs = JObject.Parse(responseData)["elements"]?.ToObject<List<Job>>() ?? new List<Job>();
            }
            catch (Exception ex)
            {
                throw new ServiceManagerError(LOG_TAG + "Error GetAllJobs: " + ex.Message, ex);
            }
            return jobs;
        }
    }
}
