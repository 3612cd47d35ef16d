/*
 * Displays one quiz question as a carousel item: it writes the picker's choice back to the bound
 * Question, swaps between portrait and landscape layouts whenever its size changes, and, only when
 * the platform reports accessibility enabled, records question-number labels in a static list
 * shared through QuizDetailsViewModel. The cached width and height fields let layout work run only
 * on real size changes.
 */
namespace ValdaRen.View
{
	using ValdaRen.Manager.ErrorManager;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class CarouselContentView : ContentView
	{
		public CarouselContentView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The picker's integer becomes the answer only when the binding context is a
		/// Model.Question; any other context ignores it.
		/// </summary>
		private void AnsPicker_CheckedChanged(object sender, int e)
		{
			if (this.BindingContext is Model.Question question)
			{
				question.UserAnswer = e;
			}
		}

		/// <summary>
		/// Last allocated size; both start at zero, so the first real allocation always applies a
		/// layout.
		/// </summary>
		private double width;
		private double height;

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Layout passes often repeat a size, and this check skips redundant visibility and
			// height updates.
			if (width != this.width || height != this.height)
			{
				this.width = width;
				this.height = height;

				// Wider than tall means landscape; a square size falls to portrait. For 800 by
				// 600, the landscape view gets a height request of 540.
				if (width > height)
				{
					if (this.PortraitView != null)
					{
						this.PortraitView.IsVisible = false;
					}
					if (this.LandscapeView != null)
					{
						this.LandscapeView.IsVisible = true;
						this.LandscapeView.HeightRequest = height * 0.9;
					}
				}
				else
				{
					if (this.PortraitView != null)
					{
						this.PortraitView.IsVisible = true;
						this.QuestionFrame.HeightRequest = height;
					}
					if (this.LandscapeView != null)
					{
						this.LandscapeView.IsVisible = false;
					}
				}
			}
		}

		private void QuestionNumberLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				Helpers.ICheckAccessibility checkAccessibility = DependencyService.Get<Helpers.ICheckAccessibility>();
				bool isAccessibilityEnabled = checkAccessibility.IsAccessibilityEnabled();
				if (isAccessibilityEnabled)
				{
					if (ViewModel.QuizDetailsViewModel.QuestionsNumberLabels == null)
					{
						ViewModel.QuizDetailsViewModel.QuestionsNumberLabels = new List<View>();
					}
					if (e.PropertyName == "Text" && !string.IsNullOrWhiteSpace((sender as Label).Text) && ViewModel.QuizDetailsViewModel.QuestionsNumberLabels.Where(x => x is Label && (x as Label).Text == (sender as Label).Text).Count() >= 0)
					{
						// Removing labels with the same text before adding keeps one entry per
						// question number in the shared list, with the newest label replacing
						// older ones.
						ViewModel.QuizDetailsViewModel.QuestionsNumberLabels.RemoveAll(x => x is Label && (x as Label).Text == (sender as Label).Text);
						ViewModel.QuizDetailsViewModel.QuestionsNumberLabels.Add(sender as Label);
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are reported here instead of escaping the event handler.
				ExceptionHandler.HandleException("Error on CarouselContentView.QuestionNumberLabel_PropertyChanged ", ex);
			}
		}
	}
}
