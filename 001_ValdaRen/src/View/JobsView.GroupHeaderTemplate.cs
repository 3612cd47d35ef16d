/*
 * Builds the job-list group header cell in code rather than XAML. The header is a white, padded
 * vertical stack: a two-column grid holds the job name, company and location on the left and the
 * salary block and applied badge on the right, with the posted text beneath the grid. Every data
 * binding path starts with "job.", so each header's binding context must expose a job member.
 * Styling comes from GetStaticResource and ColorConstants, and a tap on the header goes to
 * JobsHeader_Clicked.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Resource;
using ValdaRen.View.Converters;
using ValdaRen.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JobsView : BaseContentView
	{
		/// <summary>
		/// Each call builds a new view tree, so no elements are shared between header cells.
		/// </summary>
		private ViewCell LoadGroupHeaderTemplate()
		{
			var cell = new ViewCell();

			var outerStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(20, 20, 20, 3),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var tap = new TapGestureRecognizer();
			// The "." path binds the parameter to the cell's whole binding context, so the click
			// handler can tell which group header was tapped.
			tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			tap.Tapped += JobsHeader_Clicked;
			outerStack.GestureRecognizers.Add(tap);

			var grid = new Grid { RowSpacing = 0 };
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The star widths split the grid's width 2 : 1.3. For example, 330 units of width
			// gives 200 to the text column and 130 to the salary column.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });

			var jobNameLabel = new Label
			{
				TextColor = (Color)GetStaticResource("JobTitleColor"),
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
			};
			jobNameLabel.SetBinding(Label.TextProperty, "job.JobName");
			Grid.SetRow(jobNameLabel, 0);
			Grid.SetColumn(jobNameLabel, 0);
			grid.Children.Add(jobNameLabel);

			var companyLabel = new Label
			{
				TextColor = ColorConstants.JobCompanyColor,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
			};
			companyLabel.SetBinding(Label.TextProperty, "job.CompanyName");
			Grid.SetRow(companyLabel, 1);
			Grid.SetColumn(companyLabel, 0);
			grid.Children.Add(companyLabel);

			var locationLabel = new Label
			{
				TextColor = ColorConstants.JobCityColor,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
			};
			locationLabel.SetBinding(Label.TextProperty, "job.Location");
			Grid.SetRow(locationLabel, 2);
			Grid.SetColumn(locationLabel, 0);
			grid.Children.Add(locationLabel);

			// The negative spacing pulls the salary labels 5 units closer together than their
			// natural stacking.
			var salaryStack = new StackLayout
			{
				Padding = new Thickness(0),
				Spacing = -5
			};
			// Spanning all three rows keeps the salary block beside the name, company and location
			// lines.
			Grid.SetRowSpan(salaryStack, 3);
			Grid.SetRow(salaryStack, 0);
			Grid.SetColumn(salaryStack, 1);

			var noSalaryLabel = new Label
			{
				Text = (string)new TranslateExtension { Text = "NoSalaryInformation" }.ProvideValue(null),
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.End,
				TextColor = (Color)GetStaticResource("JobSalaryNoInformationColor")
			};
			// This label and salaryLabel bind visibility to the same SalaryInRs value through the
			// inverse and plain string-to-boolean converters, so that one salary string decides
			// which of the two shows.
			noSalaryLabel.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("job.SalaryInRs", converter: (IValueConverter)GetStaticResource("inversestringtoboolean")));
			salaryStack.Children.Add(noSalaryLabel);

			var salaryLabel = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.End,
				TextColor = ColorConstants.JobSalaryColor
			};
			salaryLabel.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("job.SalaryInRs", converter: (IValueConverter)GetStaticResource("stringtoboolean")));
			salaryLabel.SetBinding(Label.TextProperty, "job.SalaryInRs");
			salaryStack.Children.Add(salaryLabel);

			var salaryMetaLabel = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Start,
				TextColor = ColorConstants.JobSalaryMonthColor,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
			};
			salaryMetaLabel.SetBinding(Label.TextProperty, "job.Salary_Meta");
			salaryStack.Children.Add(salaryMetaLabel);

			grid.Children.Add(salaryStack);

			var appliedStack = new StackLayout
			{
				Margin = new Thickness(0, 20, 0, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End
			};
			// This stack shares row 2, column 1 with the bottom of the salary block. The end
			// alignment and the top margin place it in the lower right corner.
			appliedStack.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("job.ApplyStatus", converter: (IValueConverter)GetStaticResource("jobappliedmessagevisibilityConverter")));
			Grid.SetRow(appliedStack, 2);
			Grid.SetColumn(appliedStack, 1);

			appliedStack.Children.Add(new Image { Source = "ic_check_circle.png" });

			var appliedLabel = new Label
			{
				Text = (string)new TranslateExtension { Text = "ApplyBtnText" }.ProvideValue(null),
				VerticalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Start,
				TextColor = ColorConstants.AppHeaderColor,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
			};
			appliedStack.Children.Add(appliedLabel);

			grid.Children.Add(appliedStack);

			outerStack.Children.Add(grid);

			// Added to the outer stack after the grid, so the posted text sits right-aligned below
			// the whole grid.
			var postedLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.End,
				TextColor = ColorConstants.JobSalaryDateStatusColor,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
			};
			postedLabel.SetBinding(Label.TextProperty, "job.Posted");
			outerStack.Children.Add(postedLabel);

			cell.View = outerStack;
			return cell;
		}

		/// <summary>
		/// Looks in the view's own Resources first and falls back to the application dictionary. A
		/// key missing from both makes the indexer throw KeyNotFoundException.
		/// </summary>
		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
