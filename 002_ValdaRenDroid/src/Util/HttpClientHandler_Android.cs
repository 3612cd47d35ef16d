/*
 * Builds an HttpClient on AndroidClientHandler, which uses Android's native network stack, with
 * the given URL as base address so relative request paths resolve against it. An invalid URL makes
 * the Uri constructor throw.
 */
using ValdaRen.Manager;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Android.Net;
using Xamarin.Forms;


[assembly: Dependency(typeof(ValdaRen.Droid.Util.HttpClientHandler_Android))]
namespace ValdaRen.Droid.Util
{
    public class HttpClientHandler_Android : IHttpClientHandler
    {
        public async Task<HttpClient> GetHttpClient(string url)
        {
            var client = new HttpClient(new AndroidClientHandler())
            {
                BaseAddress = new System.Uri(url)
            };
            return client;
        }
    }
}
