/*
 * Lazily created singleton that sends quiz answers and exam-time user images to the shared REST
 * service. It returns the service's response or status unchanged.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ValdaRen.Manager.ServiceManager
{
    public class ServiceQuizManager : IServiceQuizManager
    {
        IRestService irest;

        /// <summary>
        /// Built once on first access to Instance, with Lazy&lt;T&gt; handling concurrent first
        /// reads.
        /// </summary>
        private static readonly Lazy<ServiceQuizManager>
            SQuizManager = new Lazy<ServiceQuizManager>(() =>
            {
                return new ServiceQuizManager();
            });

        private ServiceQuizManager()
        {
        }
        public static ServiceQuizManager Instance
        {
            get
            {
                return SQuizManager.Value;
            }
        }

        public async Task<SubmitQuizResponse> SubmitAnswersToQuiz(int quizId,
          List<SubmitAnswer> submitAnswers)
        {
            try
            {
                irest = IRestService.Instance;
                // The answers go to the REST service for the given quiz id without any check here.
                // Failures rethrow with their original stack trace.
                return await irest.SubmitAnswersToQuiz(quizId, submitAnswers);

            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<EnumHelper.Status> UploadUserImageOnExamQuiz(int quizId, List<Stream> imageDataStreamList)
        {
            try
            {
                irest = IRestService.Instance;
                // The streams are handed over as given; this method neither opens, rewinds nor
                // disposes them.
                return await irest.UploadUserImageOnExamQuiz(quizId, imageDataStreamList);
            }
            catch (Exception)
            {
                throw;
            }

        }

    }
}
