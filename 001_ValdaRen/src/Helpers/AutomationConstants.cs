/*
 * Gathers the fixed strings the app uses as element identifiers, grouped by screen, plus the two
 * effect ids the routing effects pass to their base constructor. Each value is a compile-time
 * const, so it is copied into every assembly that uses it, and a change needs those assemblies
 * rebuilt. Anything that matches an element by its identifier relies on the exact text.
 */
namespace ValdaRen.Helpers
{
    public static class AutomationConstants
    {
        #region Common
        /// <summary>
        /// Shared header and page identifiers. Their values equal their names, as with most entries
        /// below.
        /// </summary>
        public const string HeaderTitle = "HeaderTitle";
        public const string UserTitle = "UserTitle";
        public const string PageTitle = "PageTitle";
        #endregion

        #region Tab Navigation
        public const string LessonDetailsPage = "LessonDetailsPage";
        public const string JobsPage = "JobsPage";

        public const string TabsPage = "TabsPage";
        #endregion

        #region My courses
        public const string CoursesView = "CoursesView";
        public const string CoursesList = "CoursesList";
        public const string CourseName = "CourseName";
        public const string CourseTitle = "CourseTitle";
        #endregion

        #region My courses - Lessons
        public const string LessonsList = "LessonsList";
        public const string LessonTitle = "LessonTitle";

        public const string LessonCompleted = "LessonCompleted";

        /// <summary>
        /// These three carry the AutomationID suffix in both name and value, unlike the other
        /// lesson entries.
        /// </summary>
        public const string LessonMaximizeAutomationID = "LessonMaximizeAutomationID";
        public const string NextLessonPlayAutomationID = "NextLessonPlayAutomationID";
        public const string CertificateLessonAutomationID = "CertificateLessonAutomationID";
        #endregion

        #region Jobs
        public const string JobsList = "JobsList";
        public const string JobsErrorMessage = "JobsErrorMessage";
        #endregion

        #region Notifications
        /// <summary>
        /// The value's casing matches its name, Id rather than ID. Both spellings appear side by
        /// side in this class, so copy the exact text.
        /// </summary>
        public const string NotificationAutomationId ="NotificationAutomationId";
        #endregion

        #region MasterPage
        public const string Sidebar = "Sidebar";
        public const string MasterList = "MasterList";
        public const string FirstName = "FirstName";
        #endregion

        #region Downloads
        public const string DownloadsList = "DownloadsList";
        public const string DownloadedFileName = "DownloadedFileName";
        public const string Download = "Download";
        #endregion

        #region Quizzes 
        /// <summary>
        /// Name and value differ here: the const is QuizCompletion but the string is
        /// QuizCompletionText, so search by value when tracing its use.
        /// </summary>
        public const string QuizCompletion = "QuizCompletionText";
        #endregion

        #region Profile Registration workflow
        /// <summary>
        /// Registration flow ids share the RegistrationFlow prefix. The last three name field kinds
        /// (drop-down, multi-select, entry) rather than single fields.
        /// </summary>
        public const string RegistrationFlowFirstName = "RegistrationFlowFirstName";
        public const string RegistrationFlowLastName = "RegistrationFlowLastName";
        public const string RegistrationFlowEmail = "RegistrationFlowEmail";
        public const string RegistrationFlowPhone = "RegistrationFlowPhone";
        public const string RegistrationFlowSkipButton = "RegistrationFlowSkipButton";
        public const string RegistrationFlowSubmitButton = "RegistrationFlowSubmitButton";
        public const string RegistrationFlowTakePhoto = "RegistrationFlowTakePhoto";
        public const string RegistrationFlowChoosePhoto = "RegistrationFlowChoosePhoto";
        public const string RegistrationFlowNextButton = "RegistrationFlowNextButton";
        public const string RegistrationFlowDropDownType = "RegistrationFlowDropDownType";
        public const string RegistrationFlowMultiSelectType = "RegistrationFlowMultiSelectType";
        public const string RegistrationFlowEntryType = "RegistrationFlowEntryType";
        #endregion
        /// <summary>
        /// Sits outside any region, as do the entries from ViewLessonAutomationId down, so the
        /// regions group by screen only loosely.
        /// </summary>
        public const string UnRegisteredCoursesList = "UnRegisteredCoursesList";

        #region My Profile page
        public const string MyProfileLoggedInUserId = "MyProfileLoggedInUserId";
        public const string MyProfileLoggedInUserLastName = "MyProfileLoggedInUserLastName";
        public const string MyProfileLoggedInUserPhoneNumber = "MyProfileLoggedInUserPhoneNumber";
        public const string MyProfileLoggedInUserName = "MyProfileLoggedInUserName";

        #endregion
        public const string ViewLessonAutomationId = "ViewLessonAutomationId";
        public const string FindMoreCourses = "FindMoreCourses";
        /// <summary>
        /// The only identifier value containing a space, so it does not equal its name.
        /// </summary>
        public const string ProfilePic = "Profile Image";

        public const string RegisterCourse = "RegisterCourse";

        public const string SelectAnswerAutomationId = "SelectAnswerAutomationId";
        public const string QuizResultsPercentage = "QuizResultsPercentage";
        public const string ExamQuizErrorMessageAutomationId = "ExamQuizErrorMessageAutomationId";

        public const string CloseCertificateViewAutomationId = "CloseCertificateViewAutomationId";

        //Discuss
        public const string Discuss = "Discuss";
        public const string EnterCommentsTextAutomationID = "EnterCommentsTextAutomationID";
        public const string SearchTextEntryAutomationId = "SearchTextEntryAutomationId";
        public const string PostCommentAutomationID = "PostCommentAutomationID";

        public const string PostedCommentAutomationID = "PostedCommentAutomationID";
        public const string ForumReplyCommentAutomationID = "ForumReplyCommentAutomationID";
        public const string PostedCommentReplyAutomationID = "PostedCommentReplyAutomationID";

        //profile update
        public const string MyProfileUpdateEditField = "MyProfileUpdateEditField";
        /// <summary>
        /// Profile update ids, one per kind of editable field plus one each for the done actions on
        /// the form and on the picker.
        /// </summary>
        public const string MyProfileUpdateNameField = "MyProfileUpdateNameField";
        public const string MyProfileUpdateDropDownField = "MyProfileUpdateDropDownField";
        public const string MyProfileUpdateDone = "MyProfileUpdateDone";
        public const string MyProfileUpdatePickerDone = "MyProfileUpdatePickerDone";

        //course-list-grid layout
        public const string CourseGridTiles = "CourseGridTiles";

        public const string MandatoryProfileFieldsPopup = "MandatoryProfileFieldsPopup";

        public const string CourseViewCell = "CourseViewCell";
        public const string CourseMetaDetailsPopupview = "CourseMetaDetailsPopupview";

        public const string CoursePercentageLabel = "CoursePercentageLabel";

        public const string LessonUnFinshedImage = "LessonUnFinshedImage";


        public const string LessonsViewCell = "LessonsViewCell";
        public const string LessonsGridView = "LessonsGridView";
        public const string DeleteLessonImage = "DeleteLessonImage";
        public const string HamburgerAutomationID = "HamburgerAutomationID";

        /// <summary>
        /// A full Xamarin.Forms effect id in the form ResolutionGroupName.EffectName:
        /// "Effects.FocusEffect" resolves to the effect exported as FocusEffect under the
        /// resolution group "Effects". The platform projects must register that exact pair, or the
        /// RoutingEffect resolves to no platform effect and nothing is applied.
        /// </summary>
        public const string FocusEffectGroupName = "Effects.FocusEffect";
        /// <summary>
        /// Same form as above: group "Effects" with exported effect name
        /// "ListViewAccessibilityEffect", used by ListViewAccessibilityEffect.
        /// </summary>
        public const string ListViewEffectGroupName = "Effects.ListViewAccessibilityEffect";
    }
}
