/*
 * Page code-behind that uses the given view model as binding context, binds the page's busy state,
 * icon and title to it, and clears placeholder text from the message editor on focus.
 */
using Xamarin.Forms;
using GartaVan.Services;
using GartaVan.ViewModel;

namespace GartaVan.View
{
	public partial class SendMessage
	{
		private readonly SendMessageViewModel viewModel;
		public SendMessage(SendMessageViewModel viewModel)
		{
			NavigationPage.SetBackButtonTitle(this, "");

			InitializeComponent();

			this.viewModel = viewModel;
			BindingContext = viewModel;

			this.SetBinding(IsBusyProperty, "IsBusy");
			this.SetBinding(IconProperty, "Icon");
			this.SetBinding(TitleProperty, "Title");

			MessageEditor.Focused += (sender, args) =>
			{
				// The placeholder is held as the message text itself, so it is emptied only while
				// it still matches exactly, and typed text is kept.
				if (this.viewModel.Message == L10n.Localize("SendMessagePlaceholder"))
				{
					this.viewModel.Message = "";
				}
			};
		}
	}
}
