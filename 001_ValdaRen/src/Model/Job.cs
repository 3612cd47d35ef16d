using System.Collections.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Xamarin.Forms;

namespace ValdaRen.Model
{
    /// <summary>
    /// A recommended job posting. Id is the server id of the job; the local key is _id.
    /// </summary>
    public class Job
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// An EnumHelper.JobApplyStatus value; kept only on the device.
        /// </summary>
        public int ApplyStatus { get; set; }
        public string Title { get; set; }
        public string Organization_Name { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Salary { get; set; }

        /// <summary>
        /// The period the salary is paid for, e.g. per month.
        /// </summary>
        public string Period { get; set; }
        public string Type { get; set; }
        public string JobPostDate { get; set; }
        public string JobValidUpto { get; set; }
        public string Status { get; set; }
        public string JobDescription { get; set; }

        /// <summary>
        /// The job's page.
        /// </summary>
        public string JobLink { get; set; }

        public string JobName => Title;

        public string CompanyName => Organization_Name;

        public string Location => string.IsNullOrEmpty(Country) ? City : string.IsNullOrEmpty(City) ? Country : City + ", " + Country;

        public string SalaryInRs => Salary;

        public string Salary_Meta => Period;

        public string Posted => JobPostDate;

        /// <summary>
        /// True when the server fields of both jobs are equal. ApplyStatus is not compared.
        /// </summary>
        public bool Compare(Job job)
        {
            if (job != null)
            {
                if (Id == job.Id &&
                    Title == job.Title &&
                    Organization_Name == job.Organization_Name &&
                    City == job.City &&
                    Country == job.Country &&
                    Salary == job.Salary &&
                    Period == job.Period &&
                    Type == job.Type &&
                    JobPostDate == job.JobPostDate &&
                    JobValidUpto == job.JobValidUpto &&
                    Status == job.Status &&
                    JobDescription == job.JobDescription &&
                    JobLink == job.JobLink)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Links a job to a course it is recommended for (local keys).
    /// </summary>
    public class JobCourse
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }

        [ForeignKey(typeof(Job))]
        public int JobId { get; set; }

        [ForeignKey(typeof(Course))]
        public int CourseId { get; set; }
    }

    /// <summary>
    /// A job in the jobs list: its header shows the job; when expanded it holds one JobItem, the
    /// description row.
    /// </summary>
    public class JobGroup : ObservableCollection<JobItem>
    {
        public Job job { get; set; }
    }

    /// <summary>
    /// The expanded description row of a job.
    /// </summary>
    public class JobItem
    {
        public string jobDescription { get; set; }
        public string jobLink { get; set; }
        public Color jobDescriptionTextColor { get; set; }
        public double jobDescriptionFontSize { get; set; }

        /// <summary>
        /// An EnumHelper.JobApplyStatus value.
        /// </summary>
        public int applyStatus { get; set; }
        public Job jobData { get; set; }
    }

    /// <summary>
    /// The body of a job application: the job posting applied for.
    /// </summary>
    public class ApplyJobRequestParam
    {
        public ApplyJobRequestParam(int jobId)
        {
            JobPosting = "urn:li:jobPosting:" + jobId;
        }

        [JsonProperty("jobPosting")]
        public string JobPosting { get; set; }
    }
}
