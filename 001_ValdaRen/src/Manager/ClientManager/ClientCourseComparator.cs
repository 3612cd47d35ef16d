/*
 * Decides for one course whether locally held progress should override what the server sent, and
 * is reached through a single lazily created instance. Compare looks only at the local course's
 * EntitiesSyncCounter. When that counter is non-zero, MergeLocalCompletionPercentage copies the
 * local completion percentage and the counter onto the server object.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Manager.ServiceManager;
using ValdaRen.Model;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ValdaRen.Manager.ClientManager
{
    public class ClientCourseComparator : IComparer, IClientSyncHandler<Course>
    {
        private static readonly Lazy<ClientCourseComparator> CCourseComparator =
                              new Lazy<ClientCourseComparator>(() => new ClientCourseComparator());

        private ClientCourseComparator()
        {
        }

        /// <summary>
        /// x is the server course and y the local one. The result is 1 when y's EntitiesSyncCounter
        /// is non-zero (for example 3) and -1 when it is 0; 0 is never returned.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            Course serverCourse = (Course)x;
            Course localCourse = (Course)y;

            if (localCourse.EntitiesSyncCounter != 0)
                return 1;

            return -1;
        }

        /// <summary>
        /// Changes server in place; when the local counter is 0, the server values are left
        /// untouched.
        /// </summary>
        public void MergeLocalCompletionPercentage(Course server, Course local)
        {
            Course serverCourse = server;
            Course localCourse = local;
            if (Compare(serverCourse, localCourse) == 1)
            {
                serverCourse.CompletionPercentage = localCourse.CompletionPercentage;
                serverCourse.EntitiesSyncCounter = localCourse.EntitiesSyncCounter;
            }
        }

        public static ClientCourseComparator Instance
        {
            get
            {
                return CCourseComparator.Value;
            }
        }

    }
}
