/*
 * Provides the certificate storage manager as one instance, created on first read of Instance,
 * with a private constructor so no other instance can be made.
 */
using System;

namespace ValdaRen.Manager.DBManager
{
    internal class DBCertificateManager: IDBCertificateManager
    {

        private static readonly Lazy<DBCertificateManager> DBCertificate =
            new Lazy<DBCertificateManager>(() => new DBCertificateManager());
        public static DBCertificateManager Instance => DBCertificate.Value;

        private DBCertificateManager()
        {
        }

        public void GetCertificatesAchieved()
        {
        }

        public void SaveCertificate(int state, string certificateUrl)
        {
        }
    }
}
