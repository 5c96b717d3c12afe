/*
 * A XAML page that uses the caller's OrderViewModel as its binding context and binds its own title
 * to that view model's Title.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CostEstimationInfo : ContentPage
	{
		private readonly OrderViewModel viewModel;

		public CostEstimationInfo(OrderViewModel viewModel)
		{
			NavigationPage.SetBackButtonTitle(this, "");
			InitializeComponent();

			this.viewModel = viewModel;
			BindingContext = viewModel;
			// The binding path is resolved against the BindingContext set on the line above.
			this.SetBinding(TitleProperty, nameof(viewModel.Title));
		}
	}
}
