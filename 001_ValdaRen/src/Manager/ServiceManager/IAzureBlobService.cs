/*
 * Declares an async read of blob data as a string, given an account name and key.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace ValdaRen.Manager.ServiceManager
{
    public interface IAzureBlobService
    {
        Task<string> ReadBlobData(string accountName, string accountKey);
    }
}
