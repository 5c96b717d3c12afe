/*
 * Shows a feedback view model on a page, mirrors its busy state, icon and title, and clears the
 * placeholder from the editor when the user focuses it.
 */
using GartaVan.Services;
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class LeaveFeedback : ContentPage
    {
        private readonly FeedbackViewModel viewModel;

        public LeaveFeedback(FeedbackViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;
            // These paths resolve against the view model just set as BindingContext.
            this.SetBinding(IsBusyProperty, "IsBusy");
            this.SetBinding(IconProperty, "Icon");
            this.SetBinding(TitleProperty, "Title");

            FeedbackEditor.Focused += (sender, args) =>
            {
                // Only the exact localized placeholder is cleared, so text the user typed is kept.
                if (this.viewModel.Feedback == L10n.Localize("FeedbackPlaceholder"))
                {
                    this.viewModel.Feedback = "";
                }
            };
        }
    }
}
