using ValdaRen.Model;

namespace ValdaRen.Manager.DBManager
{
    /// <summary>
    /// Local storage for course certificates. SaveCertificate takes a state and a URL, not a
    /// course, whatever its doc comment says.
    /// </summary>
    public interface IDBCertificateManager
    {
        /// <summary>
        /// Gets course certificate url
        /// </summary>
        /// <param name="courseObj">Course for getting achievement certificate</param>
        /// <returns>Tuple{Success/Failure, Url if success ,Failure Message if failure}</returns>
        void SaveCertificate(int state, string certificateUrl);

        /// <summary>
        /// Gets all course certificates for achieved courses
        /// </summary>
        void GetCertificatesAchieved();
    }
}
