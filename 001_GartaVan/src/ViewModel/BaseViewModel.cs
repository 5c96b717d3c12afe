/*
 * Base for the view models. It holds the busy flags, title texts and load-more flag that pages
 * bind to, raises PropertyChanged on each change, and picks the navigation stack that pages push
 * to and pop from.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace GartaVan.ViewModel
{
	public class BaseViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			set
			{
				if (isBusy == value) return;
				isBusy = value;
				OnPropertyChanged();
				// Keeps IsNotBusy the inverse of IsBusy, starting as false and true, so views can
				// bind to either one.
				IsNotBusy = !value;
			}
		}

		bool isNotBusy = true;
		public bool IsNotBusy
		{
			get { return isNotBusy; }
			set
			{
				if (isNotBusy == value) return;
				isNotBusy = value;
				OnPropertyChanged();
			}
		}

		bool canLoadMore = true;
		public bool CanLoadMore
		{
			get { return canLoadMore; }
			set
			{
				if (canLoadMore == value) return;
				canLoadMore = value;
				OnPropertyChanged();
			}
		}

		string title;
		public string Title
		{
			get => title;
			set
			{
				if (string.Equals(title, value, StringComparison.Ordinal)) return;
				title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		string subtitle;
		public string Subtitle
		{
			get => subtitle;
			set
			{
				if (string.Equals(subtitle, value, StringComparison.Ordinal)) return;
				subtitle = value;
				OnPropertyChanged(nameof(Subtitle));
			}
		}

		string icon;
		public string Icon
		{
			get => icon;
			set
			{
				if (string.Equals(icon, value, StringComparison.Ordinal)) return;
				icon = value;
				OnPropertyChanged(nameof(Icon));
			}
		}

		/// <summary>
		/// When the main page is a tabbed page, the selected tab's navigation is used, so pops
		/// affect only that tab. Otherwise, or when no tab is selected, the main page's own
		/// navigation is used.
		/// </summary>
		public INavigation Navigation =>
			(Application.Current.MainPage as TabbedPage)?.CurrentPage?.Navigation ??
				Application.Current.MainPage.Navigation;

		public void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			// Reading the handler into a local first means a handler removed between the check and
			// the call cannot cause a null invocation.
			var changed = PropertyChanged;
			if (changed == null)
				return;

			try
			{
				changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			catch (Exception ex)
			{
                // A handler that throws is reported to App Center as an "Exception" event with the
                // base exception's details and is not rethrown. The setter that raised the change
                // therefore still completes.
                var dictionary = new Dictionary<string, string>
                {
                    { "Source", ex.GetBaseException().Source },
                    { "Message", ex.GetBaseException().Message },
                    { "StackTrace", ex.GetBaseException().StackTrace }
                };

                Analytics.TrackEvent("Exception", dictionary);
			}
        }
	}
}
