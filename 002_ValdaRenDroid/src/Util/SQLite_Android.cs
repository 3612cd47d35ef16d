/*
 * Opens the app's SQLite database file valdarendb.db3 in the Personal special folder, and can copy
 * that file to a ValdaRen folder under the app's external files directory. GetConnection returns a
 * new connection on each call. The Create flag makes the file on first use, and FullMutex
 * serializes use of one connection across threads.
 */
using ValdaRen.Manager.DBManager;
using SQLite;
using System;
using System.IO;
using Android.OS;
using ValdaRen.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.SQLite_Android))]
namespace ValdaRen.Droid.Util
{
    internal class SQLite_Android : ISQLite
    {
        public SQLite_Android() { }

        public SQLiteConnection GetConnection()
        {
            return OpenConnection();
        }
        internal SQLiteConnection OpenConnection()
        {
            var sqliteFilename = "valdarendb.db3";
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), sqliteFilename);
            // Create the connection
            var conn = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
            // Return the database connection
            return conn;
        }

        public void SaveDBFile()
        {
            var sqliteFilename = "valdarendb.db3";
            var sourcePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), sqliteFilename);
            if (File.Exists(sourcePath))
            {
                // GetExternalFilesDir(null) is the app's own external folder.
                string extStorageDirectory = Android.App.Application.Context.GetExternalFilesDir(null).Path;
                var directoryPath = Path.Combine(extStorageDirectory, "ValdaRen");
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                var destFilePath = Path.Combine(directoryPath, sqliteFilename);

                // The copy overwrites any earlier one; if the database has never been created,
                // nothing is copied.
                File.Copy(sourcePath, destFilePath, true);
            }
        }
    }
}
