 /*
  * Turns calls to the course, lesson, quiz, forum, notification and profile endpoints into typed
  * results. Each method builds route arguments or a JSON body, then calls the matching
  * IServiceRefitApi method with a path prefix and a "Bearer " header made from Settings.AuthData.
  * Most methods then check the HTTP status and parse the reply with Newtonsoft.Json. The Refit
  * client is created once by GetServicesApi over an HttpClient supplied through DependencyService,
  * and is then reused through the single Instance. Failures inside each try block go to
  * HandleServiceException, which always throws ServiceManagerError, so callers get either a parsed
  * result or that exception.
  */
 using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.Model.CKBModels;
using ValdaRen.Model.T;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Refit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;
using static ValdaRen.Helpers.ErrorHelper;
namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Shared client for the app's REST endpoints. The private constructor and the Lazy field make
    /// Instance the only way to reach it, so the cached httpClient and servicesApi are shared by
    /// every caller.
    /// </summary>
    class IRestService
    {
        private IRestService() { }

        //Static members:
        private static readonly object Locker = new object();

        /// <summary>
        /// Construction is deferred to the first read of Instance. With the default Lazy mode, the
        /// factory runs at most once even when several threads read Instance together.
        /// </summary>
        private static readonly Lazy<IRestService> RestService = new Lazy<IRestService>(() => new IRestService());

        public static IRestService Instance { get { return RestService.Value; } }

        /// <summary>
        /// Assigned only by GetServicesApi, on its first call, from the platform's
        /// IHttpClientHandler.
        /// </summary>
        private HttpClient httpClient;

        /// <summary>
        /// Cached Refit client, null until the first GetServicesApi call. After that, every method
        /// except ApplyJob calls through this same instance.
        /// </summary>
        private IServiceRefitApi servicesApi;

        /// <summary>
        /// Prefix placed at the start of every message that HandleServiceException builds.
        /// </summary>
        internal const string LOG_TAG = "IRestService: ";

        
        //To get service API
        private async Task<IServiceRefitApi> GetServicesApi()
        {
            // The client is built only once. Later calls return the cached instance without going
            // back to DependencyService.
            if (servicesApi == null)
            {
                try
                {
                    // The platform-specific IHttpClientHandler is resolved through Xamarin.Forms
                    // DependencyService and asked for an HttpClient for ApiConstants.ApiUrl.
                    // Relative paths such as "v1/Courses" are then passed to the Refit methods by
                    // each caller.
                    httpClient = await DependencyService.Get<IHttpClientHandler>().GetHttpClient(ApiConstants.ApiUrl);
                }
                catch (Exception ex)
                {
                    ServiceManagerError error = new ServiceManagerError("Error on GetServiceAPI " + ex.Message + "\n" + ex.StackTrace);
                }

                // Refit generates the IServiceRefitApi implementation over this HttpClient, so
                // every call through servicesApi shares its handler and settings.
                servicesApi = Refit.RestService.For<IServiceRefitApi>(httpClient);
            }
            return servicesApi;
        }


        /// <summary>
        /// A successful reply without the expected data (204) as an ApiException, which
        /// ApiException.Create refuses for a successful status; callers tell "no content" by its
        /// StatusCode.
        /// </summary>
        private sealed class NoContentApiException : ApiException
        {
            /// <summary>
            /// Builds the exception straight from the response's request, method, status, reason
            /// phrase and headers, using default RefitSettings and no content.
            /// GetRegisteredCategoriesData throws it for a 2xx status other than 200, so that its
            /// catch can test StatusCode.
            /// </summary>
            public NoContentApiException(HttpResponseMessage response)
                : base(response.RequestMessage, response.RequestMessage?.Method, null, response.StatusCode,
                      response.ReasonPhrase, response.Headers, new RefitSettings())
            {
            }
        }

        //Method to handle Service Exception and throws Service Manager Error
        private void HandleServiceException(string message, Exception ex, EnumRestApi serviceApiCode = EnumRestApi.None)
        {
            // The lock is released as the throw leaves the block, so concurrent callers wait on
            // each other only while the message is assembled.
            lock (Locker)
            {
                // The message starts with LOG_TAG, the caller's text, ": ", the exception message
                // and a newline. For example: "IRestService: Error GetUserCourses: <message>"
                // followed by a newline, then a stack trace line when one exists.
                message = LOG_TAG + message + ": " + ex.Message + "\n";
                if (ex.StackTrace != null)
                {
                    message += "StackTrace: " + ex.StackTrace + "\n";
                }

                // This is an exact type test, so subclasses such as NoContentApiException do not
                // get the RequestUrl line.
                if (ex.GetType() == typeof(ApiException))
                {
                    message += "RequestUrl: " + ((ApiException)ex).Uri?.ToString();
                }
                // serviceApiCode lets callers tell which endpoint failed. It defaults to
                // EnumRestApi.None when a method passes none.
                // Refit wraps a request that never reached the server (e.g. no network) in
                // ApiRequestException; the cause is passed on, which GetErrorInfo reads.
                throw new ServiceManagerError(message, ex is ApiRequestException ? ex.InnerException : ex, serviceApiCode);
            }
        }

        /// <summary>
        /// Used to get certificate URL based on course id 
        /// </summary>
        /// <param name="courseId"></param>
        /// <returns></returns>
        public async Task<string> GetCertificateFromService(int courseId)
        {
            // Returned only when the call, the read and the parse all complete. Any failure ends
            // in ServiceManagerError instead.
            string certificateUrl = string.Empty;
            try
            {
                // The reply is used without a status test. Only an exception from the call, the
                // read or the parse leads to the catch.
                var certificateRequest = await (await GetServicesApi()).GetCertificate("v1/Courses", courseId,
                    "Bearer " + Settings.AuthData);
                var responseData = await certificateRequest.Content.ReadAsStringAsync();
                // The body is parsed without a target type and cast to string. This holds when the
                // server sends a single JSON string value: the quotes are removed and the URL
                // remains. With TypeNameHandling.None, no $type metadata in the body is used to
                // choose types.
                certificateUrl = (string)JsonConvert.DeserializeObject(responseData,
                    new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
            }
            catch (Exception ex)
            {
                HandleServiceException("Error getting GetCertificateFromService", ex, EnumRestApi.GetCertificate);
            }
            // Returned unchanged only when no exception occurred, because HandleServiceException
            // never returns normally.
            return certificateUrl;
        }

        /// <summary>
        /// Used to Upload User Image On Exam Quiz
        /// </summary>
        /// <param name="quizId"></param>
        /// <param name="imageDataStreamList"></param>
        /// <returns></returns>
        internal async Task<EnumHelper.Status> UploadUserImageOnExamQuiz(int quizId, List<Stream> imageDataStreamList)
        {
            try
            {
                var imageUploadBody = new List<StreamPart>();
                // Only the first stream in imageDataStreamList is sent, named "userimage.jpg" with
                // type image/jpeg. An empty list makes ElementAt throw, and the catch turns that
                // into ServiceManagerError.
                StreamPart streampart = new StreamPart(imageDataStreamList.ElementAt(0), "userimage.jpg", "image/jpeg");
                var result = await (await GetServicesApi()).UploadUserImageOnExamQuiz("v1/quizzes", quizId,
                    "Bearer " + Settings.AuthData, streampart);
                // Any status other than 200, including other 2xx codes, becomes a Refit
                // ApiException. It then takes the same error path as a transport failure.
                if (!result.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    throw await ApiException.Create(result.RequestMessage, HttpMethod.Post, result, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error UploadUserImageOnExamQuiz", ex);
            }
            // Reached only after a 200 reply, since every other outcome throws. The method has no
            // path that returns another Status.
            return EnumHelper.Status.Success;
        }

        /// <summary>
        /// Used to Get User Courses By Passing part url and token as parameter
        /// </summary>
        /// <returns></returns>
        public async Task<List<Course>> GetUserCourses()
        {
            List<Course> courseList = new List<Course>();
            try
            {
                // Only a 200 reply is parsed. Any other status is thrown as an ApiException in the
                // else branch.
                HttpResponseMessage httpResponse = await (await GetServicesApi()).GetUserCourses("v1/Courses",
                   "Bearer " + Settings.AuthData);

                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string data = await httpResponse.Content.ReadAsStringAsync();
                    JObject collectionResult = JObject.Parse(data);
                    // The body must be an object with a "Courses" array. If the key is missing,
                    // the cast yields null and the loop throws NullReferenceException, which ends
                    // in ServiceManagerError.
                    JArray results = (JArray)collectionResult["Courses"];

                    foreach (var courseRow in results)
                    {
                        var courseJson = (JObject)courseRow;
                        // Each row maps ProductId to Id, plus the CourseName, CourseDescription
                        // and CourseImage fields. A missing or null CompletionPercentage becomes
                        // 0; any other value goes through ConversionHelper.ConvertValue<double>.
                        // The same course mapping is repeated in GetRegisteredCategoriesData and
                        // GetUnRegisteredCourses.
                        courseList.Add(new Course
                        {
                            Id = (int)courseJson["ProductId"],
                            Name = (string)courseJson["CourseName"],
                            Description = (string)courseJson["CourseDescription"],
                            Logo = (string)courseJson["CourseImage"],
                            CompletionPercentage = (string)courseJson["CompletionPercentage"] == null ? 0 : ConversionHelper.ConvertValue<double>((string)courseJson["CompletionPercentage"])
                        });
                    }

                }
                else
                {
                    throw await ApiException.Create(httpResponse.RequestMessage, HttpMethod.Get, httpResponse, new RefitSettings());
                }

            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetUserCourses", ex, EnumRestApi.GetCourse);
            }
            // On success, the list holds one Course per row in server order. An empty "Courses"
            // array gives an empty list.
            return courseList;
        }

        /// <summary>
        /// Used to API Calls To Get CKB Search Results
        /// </summary>
        /// <param name="searchString"></param>
        /// <returns></returns>
        public async Task<CKBSearchResponse> GetCKBSearchResults(string searchString)
        {
            CKBSearchResponse searchResult = new CKBSearchResponse();
            try
            {
                // searchString is passed to the Refit method as its own argument. Where it lands
                // in the request is decided by the IServiceRefitApi declaration.
                HttpResponseMessage httpResponse = await (await GetServicesApi()).GetCKBSearchResults("v1/content", searchString,
                   "Bearer " + Settings.AuthData);

                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string data = await httpResponse.Content.ReadAsStringAsync();

                    // The whole 200 body is bound to CKBSearchResponse. Unlike most methods here,
                    // no JsonSerializerSettings are passed, so the serializer defaults apply.
                    searchResult = JsonConvert.DeserializeObject<CKBSearchResponse>(data);

                }
                else
                {
                    throw await ApiException.Create(httpResponse.RequestMessage, HttpMethod.Get, httpResponse, new RefitSettings());
                }

            }
            catch (Exception ex)
            {
                HandleServiceException("Error in IRestService.GetCKBSearchResult-", ex, EnumRestApi.GetCKBSearchResults);
            }

            return searchResult;
        }

        /// <summary>
        /// This method send the current Blob URL to the server 
        /// Server will return updated Blob URL
        /// </summary>
        /// <returns>The valid blob URL.</returns>
        /// <param name="blobLessonUrl">Blob lesson URL.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        public async Task<string> GetValidBlobUrl(string blobLessonUrl, int lessonId)
        {
            string validUrl = string.Empty;
            try
            {
                // The body is one object, for example {"BlobUrl": "<current url>"}, and the lesson
                // id is passed as a separate argument. The reply is read for its own "BlobUrl"
                // field.
                JObject jsonBodyObject = new JObject
                {
                    ["BlobUrl"] = blobLessonUrl
                };
                var jsonBody = jsonBodyObject.ToString();
                var result = await (await GetServicesApi()).GetValidBlobUrl("v1/lessons", lessonId,
                    "Bearer " + Settings.AuthData, jsonBody);
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var data = await result.Content.ReadAsStringAsync();
                    JObject collectionResult = JObject.Parse(data);
                    // A 200 reply without "BlobUrl" yields null here, so the method can return
                    // null rather than string.Empty.
                    string userUrl = (string)collectionResult["BlobUrl"];
                    validUrl = userUrl;
                }
                else
                {
                    throw await ApiException.Create(result.RequestMessage, HttpMethod.Get, result, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetValidBlobUrl", ex);
            }
            return validUrl;
        }

        /// <summary>
        /// Fetches the current download URLs for every lesson of a course. It returns them as
        /// Lesson objects that hold only Id and LessonDownloadUrl; all other Lesson fields are left
        /// at their defaults.
        /// </summary>
        public async Task<List<Lesson>> GetAllLessonValidBlobUrl(int courseId)
        {
            var validLinkInfo = string.Empty;
            List<Lesson> updatedLessonUrl = new List<Lesson>();
            try
            {
                // Only a 200 reply is parsed. Any other status is thrown as an ApiException and
                // reported through HandleServiceException without an endpoint code.
                var result = await (await GetServicesApi()).GetAllLessonValidBlobUrl("v1/Courses", courseId,
                    "Bearer " + Settings.AuthData);
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var data = await result.Content.ReadAsStringAsync();

                    JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };

                    // The 200 body must be a JSON array at its root, with each element an object
                    // holding LessonId and LessonDownloadURL. An object at the root makes the
                    // JArray cast throw InvalidCastException, which ends in ServiceManagerError.
                    foreach (var linkData in (JArray)JsonConvert.DeserializeObject(data, settings))
                    {
                        JObject modelResult = (JObject)linkData;
                        Lesson lesson = new Lesson
                        {
                            Id = (int)modelResult["LessonId"],
                            LessonDownloadUrl = (string)modelResult["LessonDownloadURL"]
                        };
                        updatedLessonUrl.Add(lesson);
                    }
                }
                else
                {
                    throw await ApiException.Create(result.RequestMessage, HttpMethod.Get, result, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetAllLessonValidBlobUrl", ex);
            }
            return updatedLessonUrl;
        }

        /// <summary>
        /// Requests a token for the course's video lessons and returns the "Token" string from the
        /// 200 body. A body without that field yields null.
        /// </summary>
        public async Task<string> GetCourseVideoLessonSecureToken(int courseId)
        {
            var tokenString = string.Empty;
            try
            {
                var result = await (await GetServicesApi()).GetVideoLessonSecureToken("v1/Courses", courseId,
                    "Bearer " + Settings.AuthData);
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var data = await result.Content.ReadAsStringAsync();
                    JObject collectionResult = JObject.Parse(data);
                    // Any non-200 status skips this read and is thrown as an ApiException, so
                    // tokenString stays empty only on the exception path.
                    string token = (string)collectionResult["Token"];
                    tokenString = token;
                }
                else
                {
                    throw await ApiException.Create(result.RequestMessage, HttpMethod.Get, result, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetCourseVideoLessonSecureToken", ex);
            }
            return tokenString;
        }

        /// <summary>
        /// Used to Sast User Profile  Data API
        /// </summary>
        /// <param name="profileElementList"></param>
        /// <returns></returns>
        public async Task<EnumHelper.Status> UpdateUserProfileDataAPI(List<UserProfileItem> profileElementList)
        {
            // Returned as Success when the server answers 200. Every other reply ends in the throw
            // further down.
            var updateUserProfileStatus = EnumHelper.Status.Success;
            HttpResponseMessage updateUserProfileDataResponse;
            try
            {
                // Builds one flat JSON object with one property per item, keyed by
                // UserProfileItem.Name. A repeated Name overwrites the earlier value, because the
                // indexer sets rather than adds.
                JObject jsonObject = new JObject();
                foreach (UserProfileItem userProfileItem in profileElementList)
                {
                    // Type is compared with "Multiselect" exactly, so any other spelling or casing
                    // takes the scalar branch.
                    if (userProfileItem.Type == "Multiselect")
                    {
                        if (userProfileItem.Value != null)
                        {
                            JArray jsonArray = new JArray();
                            // Value must be a List<string>. The as cast gives null for any other
                            // type, and the foreach then throws NullReferenceException, which the
                            // catch turns into ServiceManagerError.
                            foreach (var item in userProfileItem.Value as List<string>)
                            {
                                jsonArray.Add(item);
                            }
                            jsonObject[userProfileItem.Name] = jsonArray;
                        }
                        else
                        {
                            jsonObject[userProfileItem.Name] = null;
                        }
                    }
                    else
                    {
                        // Scalar values are sent as their ToString() text: a number 5 becomes "5"
                        // and a bool true becomes "True". A null Value is stored as a JSON null.
                        JToken jsonBodyObject = userProfileItem.Value == null ? null : userProfileItem.Value.ToString();
                        jsonObject[userProfileItem.Name] = jsonBodyObject;
                    }
                }
                // For items {Name "Color", Value "Red"} and {Name "Skills", Type "Multiselect",
                // Value ["A","B"]}, the body is {"Color": "Red", "Skills": ["A", "B"]}, indented
                // by JObject.ToString.
                var jsonBody = jsonObject.ToString();

                updateUserProfileDataResponse = await (await GetServicesApi()).UpdateUserProfileDetails("v1/Profile",
                    "Bearer " + Settings.AuthData, jsonBody);
                // Only 200 counts as success; any other status builds an ApiException from the
                // reply.
                if (updateUserProfileDataResponse.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    ApiException exception = await ApiException.Create(updateUserProfileDataResponse.RequestMessage, HttpMethod.Post, updateUserProfileDataResponse, new RefitSettings());
                    //ErrorCode 412 - Precondition Failure for Client side Validddations incomplete
                    if (updateUserProfileDataResponse.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                    {
                        updateUserProfileStatus = EnumHelper.Status.InputValidation_Failure;
                    }
                    else
                    {
                        updateUserProfileStatus = EnumHelper.Status.Failure;
                    }
                    throw exception;
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error UpdateUserProfileData", ex);
            }
            return updateUserProfileStatus;
        }

        /// <summary>
        /// Used to hit the Update profile picture API with Stream data
        /// </summary>
        /// <param name="profilePicData"></param>
        /// <returns></returns>
        public async Task<string> UpdateProfilePictureAPI(ProfilePicture profilePicData)
        {
            var result = string.Empty;
            try
            {
                // The file name and the MIME subtype both come from profilePicData.extension, so
                // "png" gives "profile.png" sent as image/png. The profileImage stream is passed
                // to StreamPart unchanged.
                StreamPart streampart = new StreamPart(profilePicData.profileImage, $"profile.{profilePicData.extension}", $"image/{profilePicData.extension}");
                var updatePicResponse = await (await GetServicesApi()).UpdateUserProfilePicture("v1/Profile/Picture",
                    "Bearer " + Settings.AuthData, streampart);
                // The reply is read without a status test. The body is expected to be one JSON
                // string, parsed and cast the same way as in GetCertificateFromService.
                var responseData = await updatePicResponse.Content.ReadAsStringAsync();
                var deserializedResult = (string)JsonConvert.DeserializeObject(responseData,
                    new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });

                // A null or empty parsed value leaves result as string.Empty, so a completed call
                // never returns null.
                if (!string.IsNullOrEmpty(deserializedResult))
                {
                    result = deserializedResult;
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error UpdateProfilePicture", ex, EnumRestApi.UpdateProfilePicture);
            }
            return result;
        }

        /// <summary>
        /// This method is used to apply Job
        /// </summary>
        /// <param name="selectedJob"></param>
        /// <returns></returns>
        public async Task<JobApplyStatus> ApplyJob(Job selectedJob)
        {
            var jobApplyStatus = JobApplyStatus.NotApplied;
            try
            {
                // Uses its own Refit client built from a StringConstants base URL instead of the
                // cached servicesApi, so the shared HttpClient from GetServicesApi is not used.
                // The same Settings.AuthData bearer token is still sent.
                var jobApplyApi = Refit.RestService.For<IServiceRefitApi>(StringConstants.LinkedInApiUrl);               
                var applyJobRequestParam = new ApplyJobRequestParam(selectedJob.Id);
                // The body is the ApplyJobRequestParam built from selectedJob.Id, serialized
                // without type metadata.
                var jsonBody = JsonConvert.SerializeObject(applyJobRequestParam, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                var jobApplyResponse = await jobApplyApi.ApplyJob("v2/basicJobApplications",
                    "Bearer " + Settings.AuthData, jsonBody);                
                // Only 201 Created counts as applied. A 200, or any other status that reaches this
                // point without an exception, leaves NotApplied.
                if (jobApplyResponse.StatusCode.Equals(System.Net.HttpStatusCode.Created))
                {
                    jobApplyStatus = JobApplyStatus.Applied;
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error while applying job ", ex);
            }
            return jobApplyStatus;
        }

        /// <summary>
        /// Used to submit answers to quiz
        /// </summary>
        /// <param name="quizId"></param>
        /// <param name="submitAnswers"></param>
        /// <returns></returns>
        public async Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId, List<SubmitAnswer> submitAnswers)
        {
            // The body is built before the try, so an exception while serializing submitAnswers
            // propagates unchanged instead of becoming ServiceManagerError.
            JArray jsonArrayObject = JArray.FromObject(submitAnswers);
            // For quizId 12 the body is {"quizId": 12, "submittedAnswers": [...]}, with each
            // SubmitAnswer serialized by Json.NET's default rules. quizId is also passed
            // separately as a route argument.
            JObject jsonBodyObject = new JObject
            {
                ["quizId"] = quizId,
                ["submittedAnswers"] = jsonArrayObject
            };
            var jsonBody = jsonBodyObject.ToString();
            SubmitQuizResponse submitQuizResponse = null;
            try
            {
                // Any status other than 200 is thrown as an ApiException, and the catch turns it
                // into ServiceManagerError.
                var httpResponse = await (await GetServicesApi()).SubmitAnswersToQuiz("v1/quizzes", quizId,
                   "Bearer " + Settings.AuthData, jsonBody);

                if (!httpResponse.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    submitQuizResponse = new SubmitQuizResponse {  Status = EnumHelper.Status.Failure };
                    throw await ApiException.Create(httpResponse.RequestMessage, HttpMethod.Post, httpResponse, new RefitSettings());
                }
                // Only a 200 reply reaches this deserialization. A body of JSON null would yield a
                // null result.
                submitQuizResponse = JsonConvert.DeserializeObject<SubmitQuizResponse>(await httpResponse.Content.ReadAsStringAsync());

            }
            catch (Exception ex)
            {
                HandleServiceException("Error SubmitAnswersToQuiz", ex);
            }

            return submitQuizResponse;
        }

        /// <summary>
        /// Used to update course module
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public async Task<CourseModuleResponseList> UpdateCourseModuleStatus(ModulesList list)
        {
            CourseModuleResponseList responselist = null;
            HttpResponseMessage httpResponseMsg;
            try
            {
                // The ModulesList is serialized whole as the request body, without type metadata
                // because TypeNameHandling is None.
                httpResponseMsg = await (await GetServicesApi()).UpdateCourseModuleStatus("v1/Courses/Status",
                    "Bearer " + Settings.AuthData,
                    JsonConvert.SerializeObject(list, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None }));

                // The body is read and deserialized before the status test. For an error reply, a
                // body that is not valid JSON throws here instead; either way the catch turns it
                // into ServiceManagerError.
                var responseBody = await httpResponseMsg.Content.ReadAsStringAsync();
                responselist = JsonConvert.DeserializeObject<CourseModuleResponseList>(responseBody, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });

                if (!httpResponseMsg.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    throw await ApiException.Create(httpResponseMsg.RequestMessage, HttpMethod.Post, httpResponseMsg, new RefitSettings());
                }

            }
            catch (Exception ex)
            {
                HandleServiceException("Error UpdateCourseModuleStatus", ex);
            }

            return responselist;
        }


        /// <summary>
        /// Used to Get Course Items based on Course ID
        /// </summary>
        /// <param name="courseObj"></param>
        /// <returns></returns>
        public async Task<CourseContent> GetCourseContent(Course courseObj)
        {
            // Its items and flow type are assigned only at the end of the try, after every row has
            // parsed. A parse error therefore throws before any partly filled result reaches the
            // caller.
            CourseContent courseContent = new CourseContent(null);

            try
            {
                // This Refit method returns the body as a string, which is parsed directly without
                // a status test. Refit raises ApiException for a non-success status when the body
                // is returned as a string.
                var result = await (await GetServicesApi()).GetCourseItems("v2/Courses", courseObj.Id,
                    "Bearer " + Settings.AuthData);

                //Json processing
                var flowType = (JValue)JObject.Parse(result)["LearningFlowType"];
                // The same text is parsed twice, once for "LearningFlowType" and once for
                // "CourseItems". "LearningFlowType" must hold a bool, since it is cast with a
                // non-nullable cast at the end.
                var results = (JArray)JObject.Parse(result)["CourseItems"];

                List<CourseItem> ItemList = new List<CourseItem>();
                
                // Items are kept in server order. DisplayOrder is copied onto each item but not
                // used for sorting here.
                foreach (var modelDataResult in results)
                {
                    JObject modelResult = (JObject)modelDataResult;

                    var item = new CourseItem()
                    {
                        DisplayOrder = (int)modelResult["DisplayOrder"],
                        CompletionPercentage = (string)modelResult["CompletionPercentage"] == null ? 0 : ConversionHelper.ConvertValue<double>((string)modelResult["CompletionPercentage"])
                    };

                    // ItemType selects a branch by exact, case-sensitive comparison with the
                    // CourseItemType names "Lesson" and "Quiz", or with "Certificate". Rows of any
                    // other type are skipped. A missing ItemType gives null, and the Equals call
                    // then throws.
                    string itemtype = (string)modelResult["ItemType"];

                    if (itemtype.Equals(CourseItemType.Lesson.ToString()))
                    {
                        item.ItemType = ConversionHelper.ConvertValue<int>(CourseItemType.Lesson);
                        var data = (JObject)modelResult["Data"];
                        item.Description = (string)data["Description"];
                        item.ThumbUrl = (string)data["ThumbnailUrl"];
                        // The fallback image replaces a thumbnail that is null, empty or exactly
                        // ".jpeg". An audio lesson has its thumbnail replaced again below in any
                        // case.
                        if(item.ThumbUrl == null || item.ThumbUrl == string.Empty || item.ThumbUrl == ".jpeg")
                        {
                            item.ThumbUrl = "resource://ValdaRen.Images.lesson_fallback_Img.svg";
                        }
                        item.Title = (string)data["Title"];
                        item.LessonData = new Lesson();
                        item.Id = (int)data["Id"];
                        item.LessonData.LessonDownloadUrl = (string)data["DownloadUrl"];
                        item.LessonData.LessonContentUrl = (string)data["Url"];
                        item.LessonData.AuxPdfUrl = (string)data["AuxPdfUrl"];
                        item.LessonData.AuxPptUrl = (string)data["AuxPptUrl"];
                        item.LessonData.AuxVideoUrl = (string)data["AuxVideoUrl"];
                        item.LessonData.AuxWordUrl = (string)data["AuxWordUrl"];
                        item.LessonData.AuxZipUrl = (string)data["AuxZipUrl"];
                        item.LessonData.TotalDuration = (string)data["TotalDuration"];
                        item.LessonData.Tags = (string)data["Tags"];
                        // IsChild must be present and boolean. The non-nullable cast throws when
                        // the field is missing or null, which aborts the parse of the whole
                        // course.
                        item.LessonData.IsChild = (bool)data["IsChild"];
                        item.LessonData.FileType = (string)data["FileType"];
                        item.LessonData.VideoTextTracks = (string)data["VideoTextTracks"];
                        if (item.LessonData.FileType == "Audio")
                        {
                            item.ThumbUrl = "resource://ValdaRen.Images.audio_thumb.svg";
                        }
                        ItemList.Add(item);
                    }
                    else if (itemtype.Equals(CourseItemType.Quiz.ToString()))
                    {
                        var data = (JObject)modelResult["Data"];
                        // A quiz row carries two parts under "Data": "QuizData" with the quiz
                        // settings, and "Questions" with the question list.
                        var jsonObject = (JObject)data["QuizData"];
                        var questionArray = (JArray)data["Questions"];

                        item.ItemType = ConversionHelper.ConvertValue<int>(CourseItemType.Quiz);
                        item.Description = (string)jsonObject["Description"];
                        item.Title = (string)jsonObject["Title"];
                        item.QuizData = new Quiz();
                        item.Id = (int)jsonObject["Id"];
                        item.QuizData.TotalScore = (string)jsonObject["TotalScore"];
                        item.QuizData.QuestionIds = (string)jsonObject["QuestionIds"];
                        item.QuizData.StartTime = (string)jsonObject["StartTime"];
                        item.QuizData.EndTime = (string)jsonObject["EndTime"];
                        item.QuizData.IsCertificationKc = (bool)jsonObject["IsCertificationKc"];
                        item.QuizData.IsShuffleQuestions = (bool)jsonObject["IsShuffleQuestions"];
                        item.QuizData.MaxQuestionsOnShuffle = (int)jsonObject["MaxQuestionsOnShuffle"];
                        item.QuizData.IsAnswerCorrectnessHidden = (bool)jsonObject["IsAnswerCorrectnessHidden"];
                        item.QuizData.MessageOnQuizEnd = (string)jsonObject["MessageOnQuizEnd"];
                        item.QuizData.ReminderBeforeDays = (int)jsonObject["ReminderBeforeDays"];
                        item.QuizData.IsSurvey = (bool)jsonObject["IsSurvey"];
                        // Enum.Parse is case-sensitive here. A QuizType name that is not a
                        // QuizType member throws ArgumentException, which aborts the whole course
                        // parse through ServiceManagerError.
                        var quizType = (QuizType)Enum.Parse(typeof(QuizType), ((string)jsonObject["QuizType"]));
                        item.QuizData.QuizType = ConversionHelper.ConvertValue<int>(quizType);
                        // Exam quizzes get the exam thumbnail and have every question's Answer
                        // replaced by string.Empty, so no answer text is stored for exams. Other
                        // quiz types keep the Answer from the server.
                        string thumbURL = quizType == QuizType.Exam ? "resource://ValdaRen.Images.exam_thumbnail.svg" : "resource://ValdaRen.Images.quizThumbnail.svg";
                        item.ThumbUrl = thumbURL;
                        // PassingPercent and Score arrive as strings and are converted by
                        // ConversionHelper.ConvertValue<double>. The server's NumOfAttempts is
                        // stored as NumOfAllowedAttempts.
                        item.QuizData.PassPercentage = ConversionHelper.ConvertValue<double>((string)jsonObject["PassingPercent"]);
                        item.QuizData.Score = ConversionHelper.ConvertValue<double>((string)jsonObject["Score"]);
                        item.QuizData.NumOfAllowedAttempts = (int)jsonObject["NumOfAttempts"];
                        item.QuizData.NumOfUserAttempts = (int)jsonObject["NumOfUserAttempts"];
                        item.QuizData.QuizQuestions = new List<Question>();
                        foreach (var questionRow in questionArray)
                        {
                            var questionJson = (JObject)questionRow;
                            // IsCorrect falls back to false when it is missing, null or empty, and
                            // otherwise must convert to a bool. IsShuffleAnswers has no fallback
                            // and must be present.
                            Question ques = new Question
                            {
                                Id = (int)questionJson["Id"],
                                QuestionTypeId = (int)questionJson["QuestionTypeId"],
                                QuestionContent = (string)questionJson["QuestionContent"],
                                AnswerOptions = (string)questionJson["AnswerOptions"],
                                Answer = quizType == QuizType.Exam ? string.Empty : (string)questionJson["Answer"],
                                IsCorrect = string.IsNullOrEmpty((string)questionJson["IsCorrect"]) ? false : (bool)questionJson["IsCorrect"],
                                IsShuffleAnswers = (bool)questionJson["IsShuffleAnswers"]
                            };

                            item.QuizData.QuizQuestions.Add(ques);
                        }

                        ItemList.Add(item);
                    }
                    else if (itemtype.Equals("Certificate"))
                    {
                        // A Certificate row adds no CourseItem. It writes the URL and availability
                        // straight onto the caller's courseObj, so the caller sees them there
                        // rather than in the returned CourseContent.
                        var data = (JObject)modelResult["Data"];
                        courseObj.CertificateUrl = (string)data["URL"];
                        string certificateAvailabilityString = (string)data["Availability"];
                        // Availability must exactly name a CertificateStatus member. The member is
                        // stored as its int through ConversionHelper.ConvertValue<int>.
                        var certificateStatus = (CertificateStatus)Enum.Parse(typeof(CertificateStatus), certificateAvailabilityString);
                        courseObj.CertificateAvailable = ConversionHelper.ConvertValue<int>(certificateStatus);
                    }
                }
                courseContent.CourseItems = ItemList;
                courseContent.LearningFlowType = (bool)flowType;
                
            }
            catch (Exception ex)
            {
                HandleServiceException("Error getting courseItems by course id", ex, EnumRestApi.GetCourseContent);
            }

            return courseContent;
        }

        /// <summary>
        /// Used to Get Forum Comments For Lesson
        /// </summary>
        /// <param name="lessonId"></param>
        /// <returns></returns>
        public async Task<List<ServerForumComment>> GetForumCommentsForLesson(int lessonId)
        {
            // Remains null unless a 200 reply is parsed. A JSON body of null also leaves it null.
            List<ServerForumComment> forumCommentsList = null;

            try
            {
                var httpResponse = await (await GetServicesApi()).GetForumCommentsForLesson("v1/lessons", lessonId, "Bearer " + Settings.AuthData);
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var response = await httpResponse.Content.ReadAsStringAsync();
                    var forumComments = JsonConvert.DeserializeObject<IEnumerable<ServerForumComment>>(response, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                    // Json.NET builds a List<T> when asked for IEnumerable<T>, which is what lets
                    // this cast succeed.
                    forumCommentsList = (List<ServerForumComment>)forumComments;
                }
                else
                {
                    throw await ApiException.Create(httpResponse.RequestMessage, HttpMethod.Get, httpResponse, new RefitSettings());
                }

            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetForumCommentsForLesson", ex, EnumRestApi.ForumCommentResult);
            }

            return forumCommentsList;
        }

        /// <summary>
        /// Used to Submit Forum Comment For Lesson
        /// </summary>
        /// <param name="lessonId"></param>
        /// <param name="postMessage"></param>
        /// <param name="parentPost"></param>
        /// <returns></returns>
        public async Task<ServerForumComment> SubmitForumCommentForLesson(int lessonId, string postMessage, string parentPost)
        {
            ServerForumComment forumCommentInfo = null;

            try
            {
                // Body example: {"PostMessage": "<text>", "ParentPost": "<parent>"}. The lesson id
                // travels separately as the route argument.
                JObject jsonBodyObject = new JObject
                {
                    ["PostMessage"] = postMessage,
                    ["ParentPost"] = parentPost
                };
                var jsonBody = jsonBodyObject.ToString();

                var httpResponse = await (await GetServicesApi()).SubmitForumCommentForLesson("v1/lessons", lessonId, "Bearer " + Settings.AuthData, jsonBody);

                //make sure data has been returned from the server before parsing it
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var response = await httpResponse.Content.ReadAsStringAsync();
                    forumCommentInfo = JsonConvert.DeserializeObject<ServerForumComment>(response, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                }
                else
                {
                    throw await ApiException.Create(httpResponse.RequestMessage, HttpMethod.Post, httpResponse, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                // The endpoint code tells callers which kind of post failed: a null parentPost
                // means a top-level comment, and any other value means a reply.
                HandleServiceException("Error SubmitForumCommentForLesson", ex, parentPost == null ? EnumRestApi.ForumCommentPost : EnumRestApi.ForumReplyCommentPost);
            }

            return forumCommentInfo;
        }


        /// <summary>
        /// Used to submit Page View Event Analytics
        /// </summary>
        /// <param name="pageViewAnalyticsDataList"></param>
        /// <returns></returns>
        public async Task<EnumHelper.Status> SubmitPageViewEventAnalytics(List<PageViewAnalyticsData> pageViewAnalyticsDataList)
        {
            try
            {
                // The list is wrapped in one object under
                // ListActivityAndUserUsageDatafieldsRequest, for example
                // {"ListActivityAndUserUsageDatafieldsRequest": [ ... ]}. An empty list is still
                // sent.
                var jsonBody = JsonConvert.SerializeObject(new { ListActivityAndUserUsageDatafieldsRequest = pageViewAnalyticsDataList }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                // This path has no version prefix, unlike the other calls in this class.
                var response = await (await GetServicesApi()).SubmitPageViewEventAnalytics("ActivityAndUsage/SubmitActivityAndUsageData", "Bearer " + Settings.AuthData,
                    jsonBody);
                if (!response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    throw await ApiException.Create(response.RequestMessage, HttpMethod.Post, response, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error SubmitPageViewEventAnalytics", ex);
            }

            // Reached only after a 200 reply. Every other outcome ends in ServiceManagerError.
            return EnumHelper.Status.Success;
        }

        /// <summary>
        /// Users the registered courses from the server API
        /// </summary>
        /// <returns>The registered courses date from the server API.</returns>
        public async Task<List<Category>> GetRegisteredCategoriesData()
        {
            var responseList = new List<Category>();
            try
            {
                // The registration filter is sent as the enum member's name, taken with
                // Enum.GetName, together with the same "v1/Courses" prefix used by the other
                // course calls.
                var registerCoursesResult = await (await GetServicesApi()).GetCoursesData("v1/Courses",
                 Enum.GetName(typeof(CourseRegistrationStatus), CourseRegistrationStatus.Registered), "Bearer " + Settings.AuthData);
                if (registerCoursesResult.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string data = await registerCoursesResult.Content.ReadAsStringAsync();
                    var collectionResult = (JObject)JsonConvert.DeserializeObject(data, new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.None
                    });
                    // Uses the same category and course mapping as GetUnRegisteredCourses, except
                    // that LastLessonId is set to 0 on each course.
                    var categoryList = (JArray)collectionResult["Categories"];

                    foreach (var categoryItem in categoryList)
                    {
                        var category = (JObject)categoryItem;

                        Category objCategory = new Category
                        {
                            Id = (int)category["CategoryId"],
                            Name = (string)category["CategoryName"],
                            Description = (string)category["CategoryDescription"],
                            Logo = (string)category["CategoryImage"],
                            categoryCourses = new List<CategoryCourse>()
                        };

                        // A category without a "Courses" array gives null here, and the inner loop
                        // then throws, aborting the whole result.
                        var courseList = (JArray)category["Courses"];

                        foreach (var courseItem in courseList)
                        {
                            var courseRow = (JObject)courseItem;
                            Course courseObj = new Course
                            {
                                Id = (int)courseRow["ProductId"],
                                Name = (string)courseRow["CourseName"],
                                Description = (string)courseRow["CourseDescription"],
                                Logo = (string)courseRow["CourseImage"],
                                CourseItemCount = (int)courseRow["CourseItemCount"],
                                CompletionPercentage = (string)courseRow["CompletionPercentage"] == null ? 0 : ConversionHelper.ConvertValue<double>((string)courseRow["CompletionPercentage"]),
                                RegistrationStatus = (bool)courseRow["IsRegistered"],
                                LastLessonId = 0
                            };

                            var categoryCourse = new CategoryCourse
                            {
                                Course = courseObj,
                                Category = objCategory,
                            };
                            objCategory.categoryCourses.Add(categoryCourse);
                        }
                        // Categories with no courses are dropped, so an empty category never
                        // reaches the caller.
                        if (objCategory.categoryCourses.Count != 0)
                        {
                            responseList.Add(objCategory);
                        }

                    }
                }
                else
                {
                    // A 2xx status other than 200, such as 204, cannot go through
                    // ApiException.Create, so it is wrapped in NoContentApiException. Error
                    // statuses use ApiException.Create as usual.
                    throw registerCoursesResult.IsSuccessStatusCode ? new NoContentApiException(registerCoursesResult)
                        : await ApiException.Create(registerCoursesResult.RequestMessage, HttpMethod.Get, registerCoursesResult, new RefitSettings());
                }
            }
            catch (ApiException ex)
            {
                // Only a 204 is tagged EnumRestApi.GetCourse, so callers can tell an empty reply
                // from other failures. A 201 wrapped in NoContentApiException, or any other
                // status, is reported without an endpoint code.
                if (ex.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    HandleServiceException("Error getting all registered courses", ex, EnumRestApi.GetCourse);
                }
                else
                {
                    HandleServiceException("Error getting all registered courses", ex);
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error getting all registered courses", ex);
            }

            return responseList;
        }

        /// <summary>
        /// Used to Get Unregistered Courses
        /// </summary>
        /// <returns></returns>
        public async Task<List<Category>> GetUnRegisteredCourses()
        {
            var responseList = new List<Category>();
            try
            {
                // Fetches every category with its courses. Each course is kept whatever its
                // IsRegistered value, which is copied into RegistrationStatus.
                var cateogoryAllCoursesResult = await (await GetServicesApi()).GetAllModuleCourses("v1/Courses", "Bearer " + Settings.AuthData);
                if (cateogoryAllCoursesResult.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string data = await cateogoryAllCoursesResult.Content.ReadAsStringAsync();
                    var collectionResult = (JObject)JsonConvert.DeserializeObject(data, new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.None
                    });
                    var categoryList = (JArray)collectionResult["Categories"];

                    foreach (var categoryItem in categoryList)
                    {
                        var category = (JObject)categoryItem;

                        Category objCategory = new Category
                        {
                            Id = (int)category["CategoryId"],
                            Name = (string)category["CategoryName"],
                            Description = (string)category["CategoryDescription"],
                            Logo = (string)category["CategoryImage"],
                            categoryCourses = new List<CategoryCourse>()
                        };

                        // A category without a "Courses" array makes the loop throw, which ends
                        // the whole call in ServiceManagerError.
                        var courseList = (JArray)category["Courses"];

                        foreach (var courseItem in courseList)
                        {
                            var courseRow = (JObject)courseItem;
                            Course courseObj = new Course
                            {
                                Id = (int)courseRow["ProductId"],
                                Name = (string)courseRow["CourseName"],
                                Description = (string)courseRow["CourseDescription"],
                                Logo = (string)courseRow["CourseImage"],
                                CourseItemCount = (int)courseRow["CourseItemCount"],
                                CompletionPercentage = (string)courseRow["CompletionPercentage"] == null ? 0 : ConversionHelper.ConvertValue<double>((string)courseRow["CompletionPercentage"]),
                                RegistrationStatus = (bool)courseRow["IsRegistered"]
                            };

                            var categoryCourse = new CategoryCourse
                            {
                                Course = courseObj,
                                Category = objCategory,
                            };
                            objCategory.categoryCourses.Add(categoryCourse);
                        }
                        // Categories with no courses are dropped, as in
                        // GetRegisteredCategoriesData.
                        if (objCategory.categoryCourses.Count != 0)
                        {
                            responseList.Add(objCategory);
                        }
                    }
                }
                else
                {
                    // Unlike GetRegisteredCategoriesData, a 204 reply is not an error here and the
                    // empty list is returned. Any other non-200 status is thrown.
                    if (cateogoryAllCoursesResult.StatusCode != System.Net.HttpStatusCode.NoContent)
                    {
                        throw await ApiException.Create(cateogoryAllCoursesResult.RequestMessage, HttpMethod.Get, cateogoryAllCoursesResult, new RefitSettings());
                    }
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error getting all module courses", ex);
            }

            return responseList;
        }

        /// <summary>
        /// Used to Register Course
        /// </summary>
        /// <param name="courseData"></param>
        /// <returns></returns>
        public async Task<EnumHelper.Status> RegisterCourse(Course courseData)
        {
            try
            {
                // Only courseData.Id is sent; the other Course fields play no part in the request.
                var response = await (await GetServicesApi()).RegisterCourse("v1/Courses", courseData.Id,
                    "Bearer " + Settings.AuthData);
                if (!response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    throw await ApiException.Create(response.RequestMessage, HttpMethod.Post, response, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error Error while registering course", ex);
            }

            return EnumHelper.Status.Success;
        }

        /// <summary>
        /// Used to get all notifications for user
        /// </summary>
        /// <param name="adminOnlyNotifications"></param>
        /// <param name="retrieveAnnouncementsOnly"></param>
        /// <returns></returns>
        public async Task<List<Notification>> GetAllNotificationsForUser(bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            // Start lookin for notifications from time now
            var pageTime = DateTime.UtcNow;
            // Set by either stop condition in the loop. The loop has no page limit of its own.
            var allPagesParsed = false;
            var notifications = new List<Notification>();

            // While we have pages to parse
            while (!allPagesParsed)
            {
                // Each page is requested for notifications created before pageTime, starting from
                // the current UTC time. A failure inside GetNotificationsForUser throws
                // ServiceManagerError, which leaves this loop and drops the pages already
                // collected.
                NotificationServiceResponseEntity notificationResponse = await GetNotificationsForUser(pageTime, adminOnlyNotifications, retrieveAnnouncementsOnly);
                // When response is 204 then at that time response contains the error and null for nextpage and notification values.
                if (!string.IsNullOrWhiteSpace(notificationResponse.Error))
                {
                    // GetNotificationsForUser marks a 204 reply with Error "NoContent" and no next
                    // page. The check that follows would also end the loop, since NextPageEntity
                    // is null.
                    if (notificationResponse.Error.Equals(HttpStatusCode.NoContent.ToString()) && notificationResponse.NextPageEntity == null)
                    {
                        allPagesParsed = true;
                    }
                }


                // Paging stops when there is no next page entity or its link is blank. Otherwise,
                // the timestamp extracted from that link becomes the createdBefore of the next
                // request.
                if (notificationResponse.NextPageEntity == null || string.IsNullOrWhiteSpace(notificationResponse.NextPageEntity.NextPageLink))
                {
                    // We have parsed all data, no more pages to query
                    allPagesParsed = true;
                }
                else
                {
                    // Get next page
                    pageTime = UtilityHelper.ExtractTimeStampFromPaginatedObject(notificationResponse.NextPageEntity.NextPageLink);
                }

                // A 204 page has null Notifications and adds nothing. Each server entry is wrapped
                // in a Notification in the order received.
                if (notificationResponse.Notifications != null)
                {
                    foreach (var notification in notificationResponse.Notifications)
                    {
                        notifications.Add(new Notification(notification));
                    }
                }

            }
            return notifications;
        }

        /// <summary>
        /// Used to get notifications for user
        /// </summary>
        /// <param name="createdBefore"></param>
        /// <param name="adminOnlyNotifications"></param>
        /// <param name="retrieveAnnouncementsOnly"></param>
        /// <returns></returns>
        public async Task<NotificationServiceResponseEntity> GetNotificationsForUser(DateTime createdBefore, bool adminOnlyNotifications, bool retrieveAnnouncementsOnly)
        {
            NotificationServiceResponseEntity responseEntity = null;

            try
            {
                // createdBefore is sent as invariant-culture text, so its format does not depend
                // on the device's regional settings.
                var httpResponse = await (await GetServicesApi()).GetNotifications("v1/notifications", "Bearer " + Settings.AuthData,
                    Convert.ToString(createdBefore, CultureInfo.InvariantCulture), adminOnlyNotifications, retrieveAnnouncementsOnly);
                //make sure data has been returned from the server before parsing it
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var response = await httpResponse.Content.ReadAsStringAsync();
                    responseEntity = JsonConvert.DeserializeObject<NotificationServiceResponseEntity>(response, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                }
                else if (httpResponse.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    // A 204 becomes a normal result rather than an exception. Its Error is
                    // "NoContent" (the enum name), with no next page and no notifications, and
                    // GetAllNotificationsForUser reads it as the last page.
                    responseEntity = new NotificationServiceResponseEntity()
                    {
                        Error = HttpStatusCode.NoContent.ToString(),
                        NextPageEntity = null,
                        Notifications = null
                    };
                }
                else
                {
                    // Only 200 and 204 are handled above. Any other status is thrown and tagged
                    // EnumRestApi.GetNotifications.
                    throw await ApiException.Create(httpResponse.RequestMessage, HttpMethod.Get, httpResponse, new RefitSettings());
                }

            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetNotificationsForUser", ex, EnumRestApi.GetNotifications);
            }

            return responseEntity;
        }

        /// <summary>
        ///  Used to update notification status on server db.
        /// </summary>
        /// <param name="notificationStatusUpdates"> notifications to be marked viewed/dismissed on the server side. </param>
        /// <returns> a list of all notifications successfuuly updated on the server db.</returns>
        public async Task<List<NotificationStatusUpdateResponse>> UpdateNotificationStatus(List<NotificationStatusUpdate> notificationStatusUpdates)
        {
            // A null or empty list returns null at once, without a server call or an exception.
            if (notificationStatusUpdates == null || notificationStatusUpdates.Count == 0)
            {
                return null;
            }

            List<NotificationStatusUpdateResponse> response = null;

            try
            {
                // The body is assembled by string concatenation instead of a serializer. It opens
                // with {"NotificationList":[, adds one {"id":N,"status":"Name"} entry per update,
                // and ends with ]}.
                string jsonstr = "{\"NotificationList\":[";
                var serverToLocalIdMap = new Dictionary<int, int>();
                foreach (var notification in notificationStatusUpdates)
                {
                    jsonstr += "{\"" + "id" + "\":" + notification.NotificationId + ",";
                    // The status is written as the NotificationStatus member name, taken with
                    // Enum.GetName.
                    jsonstr += "\"" + "status" + "\":\"" + Enum.GetName(typeof(NotificationStatus), notification.Status) + "\"},";
                    // Maps each server NotificationId to the local _id so reply entries can be
                    // matched back. A repeated NotificationId makes Dictionary.Add throw
                    // ArgumentException, which ends in ServiceManagerError.
                    serverToLocalIdMap.Add(notification.NotificationId, notification._id);
                }
                jsonstr += "]}";

                var httpResponse = await (await GetServicesApi()).UpdateNotificationStatus("v1/notifications", "Bearer " + Settings.AuthData, jsonstr);

                //make sure data has been returned from the server before parsing it
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK || httpResponse.StatusCode == System.Net.HttpStatusCode.PartialContent)
                {
                    // Both 200 and 206 replies are parsed. The resulting list holds the entries
                    // the server reports back.
                    var result = httpResponse.Content.ReadAsStringAsync().Result;
                    response = JsonConvert.DeserializeObject<List<NotificationStatusUpdateResponse>>(result, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                    // Each reply entry whose Id was sent gets the matching local _id; entries with
                    // unknown Ids keep whatever _id deserialization gave them. For example,
                    // sending server id 40 for local row 3 sets _id to 3 on the reply entry with
                    // Id 40.
                    foreach (var notificationStatusUpdateResponse in response)
                    {
                        if (serverToLocalIdMap.ContainsKey(notificationStatusUpdateResponse.Id))
                        {
                            int localId;
                            serverToLocalIdMap.TryGetValue(notificationStatusUpdateResponse.Id, out localId);
                            notificationStatusUpdateResponse._id = localId;
                        }
                    }
                }
                else
                {
                    throw await ApiException.Create(httpResponse.RequestMessage, HttpMethod.Put, httpResponse, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error UpdateNotificationStatus", ex);
            }

            return response;
        }

        /// <summary>
        /// Used to Get User Profile fields
        /// </summary>
        /// <returns></returns>
        public async Task<List<UserProfileItem>> GetUserProfileDetailsAPI()
        {
            List<UserProfileItem> userProfileDetailsResponse = null;
            try
            {
                // Profile fields are read from "v2/Profile", while UpdateUserProfileDataAPI writes
                // to "v1/Profile".
                var userProfileDataResult = await (await GetServicesApi()).GetUserProfileFields("v2/Profile",
                    "Bearer " + Settings.AuthData);
                if (userProfileDataResult.StatusCode == HttpStatusCode.OK)
                {
                    var profileDataResult = userProfileDataResult.Content.ReadAsStringAsync().Result;
                    var profileResult = JsonConvert.DeserializeObject<UserProfileModel>(profileDataResult);
                    // Only the ProfileFields list of the UserProfileModel is returned. A body of
                    // JSON null gives a null model, and so a null result.
                    userProfileDetailsResponse = profileResult?.ProfileFields;
                }
                else
                {
                    throw await ApiException.Create(userProfileDataResult.RequestMessage, HttpMethod.Get, userProfileDataResult, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetUserProfileFields", ex);
            }
            return userProfileDetailsResponse;
        }

        /// <summary>
        /// Used to get course meta content
        /// </summary>
        /// <param name="courseId"></param>
        /// <returns></returns>
        public async Task<CourseMetaContent> GetCourseMetaContent(int courseId)
        {
            CourseMetaContent courseMetaContent = null;
            try
            {
                // Only a 200 reply is parsed. Other statuses are thrown and tagged
                // EnumRestApi.GetCoursesMetaContent.
                var result = await (await GetServicesApi()).GetCourseMetaData("v1/Courses", courseId,
                    "Bearer " + Settings.AuthData);
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var response = await result.Content.ReadAsStringAsync();

                    // The whole 200 body is bound to CourseMetaContent, without type metadata.
                    courseMetaContent = JsonConvert.DeserializeObject<CourseMetaContent>(response, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                }
                else
                {
                    throw await ApiException.Create(result.RequestMessage, HttpMethod.Get, result, new RefitSettings());
                }
            }
            catch (Exception ex)
            {
                HandleServiceException("Error GetCourseMetaContent", ex, EnumRestApi.GetCoursesMetaContent);
            }
            return courseMetaContent;
        }
    }
}
