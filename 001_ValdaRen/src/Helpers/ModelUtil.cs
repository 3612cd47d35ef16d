/*
 * Merges a freshly fetched list of course items into an existing observable list in place.
 * PrepareCourseItemList runs three steps in order. First an add-or-update pass over the fetched
 * items, split by lesson or quiz type. Then a removal pass over a snapshot of the stored items,
 * and finally a re-sort by DisplayOrder. The private helpers share one static flag that records
 * whether any step changed the list, and that flag is what the public method returns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using System.Collections.ObjectModel;

namespace ValdaRen.Helpers
{
    class ModelUtil
    {
        /// <summary>
        /// Cleared at the start of each PrepareCourseItemList call and set to true by any helper
        /// that adds, replaces or removes an item.
        /// </summary>
        private static bool dataUpdated;

        /// <summary>
        /// Returns true only when the merge changed the existing list. Null for either argument
        /// returns false and changes nothing. An empty existing list takes every fetched item
        /// as-is, skipping the lesson URL filter, and still reports false.
        /// </summary>
        public static bool PrepareCourseItemList(ObservableCollectionExtended<CourseItem> courseItemData, ObservableCollection<CourseItem> result)
        {
            dataUpdated = false;

            if (courseItemData == null || result == null)
            {
                return dataUpdated;
            }

            if (courseItemData.Count == 0)
                courseItemData.AddRange(result);
            else
            {
                // Items whose ItemType is neither lesson nor quiz are left out of both passes.
                foreach (var val in result)
                {
                    //lesson type
                    if (val.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                    {
                        AddLessonItemList(courseItemData, val);
                    }

                    //Quiz type
                    else if (val.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
                    {
                        AddQuizItemList(courseItemData, val);
                    }
                }

                //remove items
                foreach (var courseItem in courseItemData.ToList())
                {
                    //lesson case
                    if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                    {
                        // The loop walks a ToList copy, so removing from courseItemData inside the
                        // helpers doesn't break the enumeration. A stored item stays only while
                        // the fetched list holds an item with its Id and the matching payload.
                        RemoveLessonItemList(courseItemData, result, courseItem);
                    }
                    //quiz case
                    else if (courseItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz))
                    {
                        RemoveQuizItemList(courseItemData, result, courseItem);
                    }
                }
            }

            //fix order
            var temp = new ObservableCollectionExtended<CourseItem>(courseItemData.OrderBy(c => c.DisplayOrder));

            // OrderBy is stable, so items with equal DisplayOrder keep their current relative
            // order; for example, orders 3, 1, 2 become 1, 2, 3.
            courseItemData.Reset(temp);

            return dataUpdated;
        }

        /// <summary>
        /// Removes the stored quiz entry when no fetched item with the same Id has QuizData; a
        /// stored entry whose own QuizData is null never matches and is removed.
        /// </summary>
        private static bool RemoveQuizItemList(ObservableCollection<CourseItem> courseItemData, ObservableCollection<CourseItem> result, CourseItem courseItem)
        {
            var quiz = courseItem.QuizData;
            if (!result.Any(p => p.QuizData != null && quiz != null && p.Id == courseItem.Id))
            {
                courseItemData.Remove(courseItem);
                dataUpdated = true;
            }

            return dataUpdated;
        }

        private static bool RemoveLessonItemList(ObservableCollection<CourseItem> courseItemData, ObservableCollection<CourseItem> result, CourseItem courseItem)
        {
            var lesson = courseItem.LessonData;
            if (!result.Any(p => p.LessonData != null && lesson != null && p.Id == courseItem.Id))
            {
                courseItemData.Remove(courseItem);
                dataUpdated = true;
            }

            return dataUpdated;
        }

        private static bool AddLessonItemList(ObservableCollection<CourseItem> courseItemData, CourseItem courseItem)
        {
            var lesson = courseItem.LessonData;

            //if the lesson content url is empty or an iframe, skip
            if (string.IsNullOrEmpty(lesson.LessonContentUrl) || lesson.LessonContentUrl.Contains("iframe"))
            {
                // A skipped lesson is neither added nor updated, but if it is already stored it
                // survives the removal pass, because the fetched list still contains it.
                return dataUpdated;
            }

            // No stored lesson with this Id, so append it; the final sort fixes its position.
            if (!courseItemData.Any(p => p.LessonData != null && p.Id == courseItem.Id && p.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson)))
            {
                courseItemData.Add(courseItem);
                dataUpdated = true;
            }
            else //lesson already exists
            {
                var lessonCourseItem = courseItemData.FirstOrDefault(p => p.LessonData != null && p.Id == courseItem.Id);
                var index = courseItemData.IndexOf(courseItemData.First(p => p.Id == courseItem.Id));

                // This item-level replacement only happens while stored progress is below 100,
                // carrying over the stored identifiers.
                if (!lessonCourseItem.Compare(courseItem) && lessonCourseItem.CompletionPercentage < 100)
                {
                    courseItem._courseItemid = lessonCourseItem._courseItemid;
                    courseItem.CourseId = lessonCourseItem.CourseId;

                    courseItemData[index] = courseItem;
                    dataUpdated = true;
                }

                // lessonCourseItem still refers to the entry stored before any replacement above.
                // So the payload is compared against the original and can replace the entry even
                // when progress is 100.
                var storedLesson = lessonCourseItem.LessonData;

                if (!storedLesson.Compare(lesson))
                {
                    lesson._id = storedLesson._id;
                    lesson.CourseId = storedLesson.CourseId;
                    courseItem._courseItemid = lessonCourseItem._courseItemid;
                    courseItem.CourseId = lessonCourseItem.CourseId;

                    //check download link
                    if (lesson.LessonDownloadUrl == storedLesson.LessonDownloadUrl)
                    {
                        //keep the local path and other info
                        lesson.isLocal = storedLesson.isLocal;
                        lesson.LocalPath = storedLesson.LocalPath;
                        lesson.TextTracksLocal = storedLesson.TextTracksLocal;
                    }

                    // When the download URL changed, the new lesson arrives without the stored
                    // local file fields.
                    courseItemData[index] = courseItem;
                    dataUpdated = true;
                }
            }

            return dataUpdated;
        }

        /// <summary>
        /// Same flow as AddLessonItemList for quizzes, without the URL filter and with no local
        /// file state to carry over.
        /// </summary>
        private static bool AddQuizItemList(ObservableCollection<CourseItem> courseItemData, CourseItem courseItem)
        {
            var quiz = courseItem.QuizData;
            if (!courseItemData.Any(p => p.QuizData != null && p.Id == courseItem.Id && p.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Quiz)))
            {
                courseItemData.Add(courseItem);
                dataUpdated = true;
            }
            else
            {
                var quizCourseItem = courseItemData.FirstOrDefault(p => p.QuizData != null && p.Id == courseItem.Id);
                var index = courseItemData.IndexOf(courseItemData.First(p => p.QuizData != null && p.Id == courseItem.Id));

                if (!quizCourseItem.Compare(courseItem) && quizCourseItem.CompletionPercentage < 100)
                {
                    courseItem._courseItemid = quizCourseItem._courseItemid;
                    courseItem.CourseId = quizCourseItem.CourseId;
                    courseItemData[index] = courseItem;
                    dataUpdated = true;
                }

                var storedQuiz = quizCourseItem.QuizData;
                if (!storedQuiz.Compare(quiz))
                {
                    quiz._id = storedQuiz._id;
                    quiz.CourseId = storedQuiz.CourseId;
                    courseItem._courseItemid = quizCourseItem._courseItemid;
                    courseItem.CourseId = quizCourseItem.CourseId;
                    courseItemData[index] = courseItem;
                    dataUpdated = true;
                }
            }
            return dataUpdated;
        }
    }
}
