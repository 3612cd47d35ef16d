/*
 * Decides for one course item whether local progress should win over the server copy, and is
 * reached through a single lazily built instance. Compare reports whether the local item is still
 * NotSynced. If it is, MergeLocalCompletionPercentage keeps the local completion percentage and
 * sync state on the server item. ClientCourseContentManager calls the merge for each item it
 * updates, so progress that has not yet been pushed is not overwritten by server data.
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
    public class ClientCourseItemComparator : IComparer, IClientSyncHandler<CourseItem>
    {
        private static readonly Lazy<ClientCourseItemComparator> CCourseItemComparator =
                              new Lazy<ClientCourseItemComparator>(() => new ClientCourseItemComparator());

        private ClientCourseItemComparator()
        {
        }

        /// <summary>
        /// Returns 1 when the local item's sync state is NotSynced, else -1; x is the
        /// server item and y the local one.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            CourseItem serverCourseItem = (CourseItem)x;
            CourseItem localCourseItem = (CourseItem)y;

            if (localCourseItem.SyncStateEnum == ConversionHelper.ConvertValue<int>(EnumHelper.SyncState.NotSynced))
                return 1;

            return -1;
        }

        /// <summary>
        /// Mutates server in place; when the local item is not NotSynced, the server's own values
        /// stay.
        /// </summary>
        public void MergeLocalCompletionPercentage(CourseItem server, CourseItem local)
        {
            CourseItem serverCourseItem = server;
            CourseItem localCourseItem = local;
            if (Compare(serverCourseItem, localCourseItem) == 1)
            {
                serverCourseItem.CompletionPercentage = localCourseItem.CompletionPercentage;
                serverCourseItem.SyncStateEnum = localCourseItem.SyncStateEnum;
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance once, thread-safely, on first
        /// access.
        /// </summary>
        public static ClientCourseItemComparator Instance
        {
            get
            {
                return CCourseItemComparator.Value;
            }
        }

      
    }
}
