namespace ValdaRen.Helpers
{
    /// <summary>
    /// Enum helper.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Status enum.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Explicit numbers are what any int cast or stored value yields. Reordering or
            /// renumbering changes their meaning.
            /// </summary>
            Success = 0,
            Failure = 1,
            RefreshTokenFailure = 2,
            InternetConnection_Failure = 3,
            InputValidation_Failure = 4,
        }

        /// <summary>
        /// LoginFlow Type enum.
        /// </summary>
        public enum LoginFlowType
        {
            B2C = 0,
            LinkedIn = 1,
            AzureAD = 2
        }
        /// <summary>
        /// LessonStatus
        /// </summary>
        public enum LessonStatus
        {
            /// <summary>
            /// Numbering starts at 1, so default(LessonStatus), which is 0, is not a named member.
            /// An uninitialised field reads as none of these states.
            /// </summary>
            Online = 1,
            Downloading = 2,
            Local = 3,
        }

        /// <summary>
        /// CourseRegistration status enum
        /// </summary>
        public enum CourseRegistrationStatus
        {
           UnRegistered = 0,
           Registered = 1
        }

        /// <summary>
        /// Operation type enum
        /// </summary>
        public enum OperationType
        {
            /// <summary>
            /// Also starts at 1. A zero value means no operation was set.
            /// </summary>
            Insert = 1,
            Update = 2,
            Delete = 3
        }

        /// <summary>
        /// Action enum
        /// </summary>
        public enum Action
        {
            /// <summary>
            /// Sequential ids from 0 to 18. New actions go at the end so that existing numbers keep
            /// their meaning.
            /// </summary>
            CourseEnrollment = 0,
            CourseAssignment = 1,
            CourseCompleted = 2,
            ForumReply = 3,
            ForumPost = 4,
            CourseAdded = 5,
            CourseUpdated = 6,
            QuizUnlocked = 7,
            CourseDeadlineApproaching = 8,
            LessonDeadlineApproaching = 9,
            QuizDeadlineApproaching = 10,
            CourseRecommendation = 11,
            CourseAdminAdded = 12,
            GroupAdminAdded = 13,
            CourseAnnouncement = 14,
            GroupAnnouncement = 15,
            GroupCourseAdded = 16,
            NewLessonGraded = 17,
            NewQuizGraded = 18,
        }
        /// <summary>
        /// Entity enum
        /// </summary>
        public enum Entity
        {
            Group = 0,
            Course = 1,
            Lesson = 2,
            Quiz = 3,
            Analytics = 4,
            Forum = 5,
            Jobs = 6
        }
        /// <summary>
        /// NotificationType
        /// </summary>
        public enum NotificationType
        {
            Announcement = 0,
            Notification = 1
        }
        /// <summary>
        /// NotificationStatus enum
        /// </summary>
        public enum NotificationStatus
        {
            Unread = 0,
            Read = 1,
            ActionPerformed = 2,
        }

        /// <summary>
        /// Certificate status enum
        /// </summary>
        public enum CertificateStatus
        {
            /// <summary>
            /// Value 3 names the combination of 1 and 2. These are plain values, not [Flags], so
            /// test them with equality, not bitwise checks.
            /// </summary>
            NotApplicable = 0,
            CompletionStatus = 1,
            CertificationQuiz = 2,
            CompletionStatusAndCertificationQuiz = 3
        }

        public enum ComparatorType
        {
            Course = 0,
            CourseItem = 1
        }

        public enum CourseModuleStatus
        {
            notCompleted = 0,
            completed = 1
        }

        /// <summary>
        /// Sync State enum
        /// </summary>
        public enum SyncState
        {
            /// <summary>
            /// Synced is 0, so a default SyncState reads as already synced.
            /// </summary>
            Synced = 0, SyncInProgress = 1,
            NotSynced = 2
        }
        public enum CourseModuleType
        {
            Lesson = 0,
            Quiz = 1
        }
        public enum QuizType
        {
            Practice = 0,
            Exam =1
        }
        public enum CourseItemType
        {
            Lesson = 0,
            Quiz = 1
        }
        public enum PickPhotoMode
        {
            /// <summary>
            /// Implicit values: Camera is 0 and Gallery is 1.
            /// </summary>
            Camera,
            Gallery
        }
        public enum FileType
        {
            /// <summary>
            /// Lower-case names let ToString() give the bare extension text. For example,
            /// FileType.pdf becomes "pdf". Renaming changes that text.
            /// </summary>
            doc,
            docx,
            ppt,
            pptx,
            xls,
            xlsx,
            pdf,
            epub,
            html,
            zip,
            /// <summary>
            /// Kinds of file rather than extensions, for the platform viewers.
            /// </summary>
            None,
            Text,
            Image
        }
        /// <summary>
        /// Profile fields enum
        /// Corresponding to the field Ids in profile fields.
        /// </summary>
        public enum ProfileFields
        {
            /// <summary>
            /// Negative ids keep these built-in fields apart from positive profile-field ids.
            /// FirstName is -1 and PrivacyTerms is -5.
            /// </summary>
            FirstName = -1,
            LastName = -2,
            UniqueId = -3,
            ProfilePicUrl = -4,
            PrivacyTerms = -5

        }
        public enum RTLLocalizationLanguages
        {
            /// <summary>
            /// Mixes lower-case language codes, such as "ar", with full language names. ToString()
            /// gives exactly the member name, so matching against culture names depends on this
            /// spelling.
            /// </summary>
            ar,
            fa,
            he,
            ur,
            ps,
            Aramaic,
            Azeri,
            Dhivehi,
            Maldivian,
            Farsi
        }
        public enum IdentityProvider
        {
            /// <summary>
            /// Starts at 1. ALL (7) is a separate value, not a combination of the others.
            /// </summary>
            AADHAAR = 1,
            EMAIL = 2,
            PHONE = 3,
            LINKEDIN = 4,
            AZUREAD = 5,
            KAIZALA = 6,
            ALL = 7,
        }
        public enum ActivityRequestCode
        {
            /// <summary>
            /// An Android-style activity request code. The result handler must compare against the
            /// same number, 1001.
            /// </summary>
            DownloadFileRequest = 1001
        }

        /// <summary>
        /// Job Apply status enum
        /// </summary>
        public enum JobApplyStatus
        {
            /// <summary>
            /// NotApplied is 0, so a default status reads as not applied.
            /// </summary>
            NotApplied = 0,
            Applied = 1,
            Applying = 2
        }
        public enum CourseToolBarItemEnum
        {
            HideToolbarItem,
            DownloadCourseToolbarItem,
            DownloadCompleteToolbarItem
        }
        public enum DoubleActionDialogEnum
        {
            StartCourseDownload,
            CancelCourseDownload
        }
        public enum LessonMode {
            ViewLesson,
            DownloadLesson,
            DownloadWithNotification
        }
        /// <summary>
        /// Parent client class types, set as ViewEventArgs.ParentId.
        /// </summary>
        public enum ParentClientClassTypes
        {
            /// <summary>
            /// Starts at 1, so it differs from the 0 that the other managers set.
            /// </summary>
            ClientCourseManager = 1
        }
    }
}
