/*
 * Builds a tabbed page with a course tab, an optional jobs tab and a notice board tab, and reacts
 * when the user switches tabs. The notice board icon is a bindable property whose change callback
 * copies each new value onto the notice board page's Icon. Selecting the jobs tab loads jobs when
 * auth data is set. ChangeToAnnouncementTab selects the notice board and fetches announcements
 * under the same check.
 */
using System.Collections.Specialized;
using ValdaRen.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TabbedView : TabbedPage
	{
		private JobsView jobsView { get; set; }
		private CourseView courseView { get; set; }
		private NoticeBoardView noticeBoardView { get; set; }

		public static readonly BindableProperty NoticeBoardIConProperty =
			BindableProperty.Create(propertyName: "NoticeBoardICon",
									returnType: typeof(string),
									declaringType: typeof(TabbedView),
									defaultValue: default(string),
									propertyChanged: (bindable, oldValue, newValue) => ((TabbedView)bindable).noticeBoardView.Icon = (string)newValue);

		public string NoticeBoardICon
		{
			get { return (string)GetValue(NoticeBoardIConProperty); }
			set { SetValue(NoticeBoardIConProperty, value); }
		}
		public TabbedView()
		{
			InitializeComponent();

			AutomationProperties.SetHelpText(this, LocResources.AccessibilityResource.BackHelpText);
			AutomationId = "TabsPage";
			if (Device.Idiom != TargetIdiom.Phone)
			{
				BarTextColor = UtilityHelper.GetColorFromKey("AppHeaderTextColor");
			}
			Title = DeploymentConstants.AppTitle;

			BackgroundColor = UtilityHelper.GetColorFromKey("AppBackgroundColor");
			BarBackgroundColor = ColorConstants.AppHeaderColor;

			courseView = new CourseView()
			{
				Icon = "learn.png"
			};
			Children.Add(courseView);

			// The jobs tab is added only when this flag is true; otherwise jobsView stays null,
			// which OnCurrentPageChanged checks.
			if (StringConstants.ViewJobs)
			{
				jobsView = new JobsView()
				{
					Icon = "jobs.png",
					AutomationId = "JobsPage"
				};
				Children.Add(jobsView);

			}

			// Created after courseView because it takes that page as an argument. Add order sets
			// tab order: course, then jobs, then notice board.
			noticeBoardView = new NoticeBoardView(courseView)
			{
				Icon = CoursesViewModelLocator.CoursesViewModel.AnnouncementStatusIcon
			};
			Children.Add(noticeBoardView);

		}

		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();

			if (jobsView != null && CurrentPage == jobsView)
			{
				if (Settings.AuthData != string.Empty)
				{
					jobsView.GetAllJobs();
				}
			}
			else if (courseView != null && CurrentPage == noticeBoardView)
			{
				// Setting this runs the property-changed callback, which replaces the notice board
				// tab's Icon.
				NoticeBoardICon = "noticeboard_icon.png";
			}

		}

		/// <summary>
		/// Left empty, so the base class's handling of page collection changes never runs.
		/// </summary>
		protected override void OnPagesChanged(NotifyCollectionChangedEventArgs e)
		{
		}

		public void ChangeToAnnouncementTab()
		{
			CurrentPage = noticeBoardView;
			if (Settings.AuthData != string.Empty)
			{
                noticeBoardView.GetNewAnnouncements();
			}
		}
	}
}
