/*
 * Stores and reads jobs through a lazily created singleton bound to DBAccessLayer.Instance. Reads
 * copy the layer's results into new lists, and the single-job write funnels into the list write.
 * Delete and update go through the layer's generic methods, keyed by the Job table name.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.Manager.DBManager
{
    internal class DBJobManager : IDBJobManager
    {
        internal const string LOG_TAG = "DBJobManager ";
        public DBAccessLayer dbAccessLayer { get; set; }

        private DBJobManager()
        {
            this.dbAccessLayer = DBAccessLayer.Instance;
        }

        private static readonly Lazy<DBJobManager> DBJob = new Lazy<DBJobManager>(() =>
        {
            return new DBJobManager();
        });

        public static DBJobManager Instance
        {
            get
            {
                return DBJob.Value;
            }
        }

        public List<Job> GetAllJobs()
        {
            // Starting from an empty list gives the caller its own copy; a null from the layer
            // would make AddRange throw ArgumentNullException.
            List<Job> jobList = new List<Job>();
            try
            {
                jobList.AddRange(dbAccessLayer.GetAllJobs());
            }
            catch (DBManagerError)
            {
                throw;
            }
            return jobList;
        }

        public List<Job> GetJobDetails(int Id)
        {
            List<Job> jobList = new List<Job>();
            try
            {
                // Id is passed as the course id to GetJobsByCourse, so this returns every job of
                // one course rather than one job.
                jobList.AddRange(dbAccessLayer.GetJobsByCourse(Id));
            }
            catch (DBManagerError)
            {
                throw;
            }
            return jobList;
        }

        /// <summary>
        /// The jobs stored on the device.
        /// </summary>
        public List<Job> GetAllDownloadedJobs()
        {
            return GetAllJobs();
        }

        /// <summary>
        /// Stores one job; the course link comes with the job's own children.
        /// </summary>
        public void SetJobDetails(Job Job, int CourseValue)
        {
            // Wrapping the job in a one-item list makes both overloads write through
            // insertCourseJobs.
            SetJobDetails(new List<Job> { Job });
        }

        public void SetJobDetails(List<Job> JobList)
        {
            try
            {
                dbAccessLayer.insertCourseJobs(JobList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void DeleteJobs(List<Job> JobsList)
        {
            try
            {
                // The table name selects where the layer deletes; UpdateJobs uses the same name
                // for its update.
                dbAccessLayer.delete("Job", JobsList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void UpdateJobs(List<Job> JobsList)
        {
            try
            {
                dbAccessLayer.update("Job", JobsList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }
    }
}
