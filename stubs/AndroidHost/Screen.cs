// Stand-in for the phone's screen (part of the AndroidHost launcher, not of the app): shows the
// Forms page that is on top as text, each element numbered so that a touch can name it. It renders
// nothing; it reads the elements the pages already have.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Gms.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Map = Xamarin.Forms.Maps.Map;

namespace AndroidHost
{
    /// <summary>
    /// A row of a ListView or CollectionView on the screen.
    /// </summary>
    public sealed class Row
    {
        public ListView List { get; set; }

        public ItemsView Items { get; set; }

        public int Index { get; set; }

        public object Item { get; set; }

        public Cell Cell { get; set; }

        public View View { get; set; }
    }

    /// <summary>
    /// A button of an alert or action sheet (Page.DisplayAlert / DisplayActionSheet).
    /// </summary>
    public sealed class DialogButton
    {
        public Dialog Dialog { get; set; }

        public string Text { get; set; }

        public object Result { get; set; }
    }

    /// <summary>
    /// An open alert or action sheet.
    /// </summary>
    public sealed class Dialog
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public List<DialogButton> Buttons { get; } = new List<DialogButton>();

        /// <summary>
        /// Closes the dialog with the answer (the Back button answers Cancel).
        /// </summary>
        public Action<object> Close { get; set; }

        public object CancelResult { get; set; }
    }

    /// <summary>
    /// What the screen shows of a page: the text, and the touchable things by number (1-based).
    /// </summary>
    public sealed class Screen
    {
        private readonly StringBuilder text = new StringBuilder();
        private readonly List<object> targets = new List<object>();
        private readonly List<WebView> webViews = new List<WebView>();
        private Page page;

        public string Text => this.text.ToString();

        /// <summary>
        /// The page this screen shows (the modal on top, else the top of the navigation stack).
        /// </summary>
        public Page Page => this.page;

        /// <summary>
        /// Web views of the page, shown or not: Android loads a hidden WebView's page too.
        /// </summary>
        public IReadOnlyList<WebView> WebViews => this.webViews;

        /// <summary>
        /// The element, toolbar item, row or dialog button numbered n, or null.
        /// </summary>
        public object Target(int n) => n >= 1 && n <= this.targets.Count ? this.targets[n - 1] : null;

        /// <summary>
        /// The page on top: the last modal page, else the main page; inside a NavigationPage its
        /// top page, inside a TabbedPage its current tab, inside a FlyoutPage its flyout when open,
        /// else its detail.
        /// </summary>
        public static Page CurrentPage(Application app)
        {
            var main = app?.MainPage;
            if (main == null)
            {
                return null;
            }

            return Shown(main.Navigation.ModalStack.LastOrDefault() ?? main);
        }

        /// <summary>
        /// Renders the page and the dialog on top of it. Call on the UI thread.
        /// </summary>
        public static Screen Render(Page page, Dialog dialog, Func<WebView, string> address)
        {
            var screen = new Screen { page = page };
            if (page == null)
            {
                screen.text.AppendLine("=== (no page) ===");
                return screen;
            }

            screen.text.AppendLine($"=== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? string.Empty : ": " + page.Title)} ===");
            if (Android.App.AndroidDevice.CurrentActivity?.State != Android.App.ActivityState.Resumed)
            {
                screen.text.AppendLine("  (the app is in the background; \"front\" brings it back)");
            }

            if (dialog != null)
            {
                screen.text.AppendLine($"  [dialog] {dialog.Title}");
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    screen.text.AppendLine("  " + dialog.Message);
                }

                foreach (var button in dialog.Buttons)
                {
                    screen.Add(button, 1, "DialogButton", Quote(button.Text));
                }

                return screen;
            }

            if (page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page))
            {
                foreach (var item in page.ToolbarItems)
                {
                    var icon = (item.IconImageSource as FileImageSource)?.File;
                    screen.Add(item, 1, "Toolbar", Quote(string.IsNullOrEmpty(item.Text) ? icon : item.Text) + (item.IsEnabled ? string.Empty : " (disabled)"));
                }
            }

            // Only a ContentPage's content is walked, and neither a TabbedPage's tab bar nor a
            // FlyoutPage's drawer toggle is ever listed. So no touch here can switch tabs or open
            // the flyout, while on the phone those bars take a tap.
            if (page is ContentPage content)
            {
                screen.Walk(content.Content, 1, true, address);
            }

            return screen;
        }

        private static Page Shown(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation when navigation.CurrentPage != null:
                    return Shown(navigation.CurrentPage);
                case FlyoutPage flyout:
                    return Shown(flyout.IsPresented ? flyout.Flyout : flyout.Detail);
                case TabbedPage tabs when tabs.CurrentPage != null:
                    return Shown(tabs.CurrentPage);
                default:
                    return page;
            }
        }

        private static string Quote(string value) => "\"" + (value ?? string.Empty).Replace("\n", "\\n") + "\"";

        private static string LabelText(Label label)
        {
            return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
        }

        /// <summary>
        /// Whether a TapGestureRecognizer on the element or one of its ancestors takes a tap on it.
        /// </summary>
        internal static TapGestureRecognizer TapOf(Element element, out View owner)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    owner = view;
                    return tap;
                }
            }

            owner = null;
            return null;
        }

        private void Add(object target, int depth, string kind, string description)
        {
            this.targets.Add(target);
            var id = (target as Element)?.AutomationId;
            this.text.AppendLine($"{new string(' ', depth * 2)}{this.targets.Count,2} {kind} {description}{(string.IsNullOrEmpty(id) ? string.Empty : " [" + id + "]")}");
        }

        private void Walk(Element element, int depth, bool visible, Func<WebView, string> address)
        {
            if (element == null)
            {
                return;
            }

            // Only IsVisible hides an element here. InputTransparent, zero opacity or size, and
            // scroll position are not checked, so elements the phone would not show, or would let
            // touches pass through, are still listed and numbered.
            visible = visible && !(element is VisualElement v && !v.IsVisible);
            if (element is WebView web)
            {
                this.webViews.Add(web);
            }

            if (visible && this.Show(element, depth, address))
            {
                return;
            }

            if (element is ListView || element is ItemsView)
            {
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                this.Walk(child, depth, visible, address);
            }
        }

        /// <summary>
        /// Prints the element; false when it is a container whose children are to be shown.
        /// </summary>
        private bool Show(Element element, int depth, Func<WebView, string> address)
        {
            var disabled = element is VisualElement ve && !ve.IsEnabled ? " (disabled)" : string.Empty;
            switch (element)
            {
                case Label label:
                    if (string.IsNullOrEmpty(LabelText(label)))
                    {
                        return true;
                    }

                    this.Add(label, depth, "Label", Quote(LabelText(label)) + (TapOf(label, out _) != null ? " (tap)" : string.Empty));
                    return true;
                case MR.Gestures.Button gestures:
                    this.Add(gestures, depth, "Button", Quote(gestures.Text) + (gestures.LongPressingCommand != null ? " (long-press)" : string.Empty) + disabled);
                    return true;
                case Button button:
                    this.Add(button, depth, "Button", Quote(button.Text) + disabled);
                    return true;
                case ImageButton imageButton:
                    this.Add(imageButton, depth, "ImageButton", Quote((imageButton.Source as FileImageSource)?.File) + disabled);
                    return true;
                case Image image:
                    if (TapOf(image, out _) != null)
                    {
                        this.Add(image, depth, "Image", Quote((image.Source as FileImageSource)?.File) + " (tap)");
                    }

                    return true;
                case Entry entry:
                    this.Add(entry, depth, "Entry", string.IsNullOrEmpty(entry.Text) ? "(placeholder " + Quote(entry.Placeholder) + ")" : Quote(entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text) + disabled);
                    return true;
                case Editor editor:
                    this.Add(editor, depth, "Editor", string.IsNullOrEmpty(editor.Text) ? "(placeholder " + Quote(editor.Placeholder) + ")" : Quote(editor.Text) + disabled);
                    return true;
                case Switch toggle:
                    this.Add(toggle, depth, "Switch", (toggle.IsToggled ? "on" : "off") + disabled);
                    return true;
                case Picker picker:
                    var choices = picker.ItemsSource?.Cast<object>().Select(picker.ItemDisplayBinding == null ? (Func<object, string>)(o => o?.ToString()) : o => DisplayOf(picker, o)).ToList() ?? picker.Items.ToList();
                    this.Add(picker, depth, "Picker", (picker.SelectedIndex >= 0 && picker.SelectedIndex < choices.Count ? Quote(choices[picker.SelectedIndex]) : "(none)") + " of " + string.Join(", ", choices.Select(Quote)) + disabled);
                    return true;
                case DatePicker date:
                    this.Add(date, depth, "DatePicker", date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + disabled);
                    return true;
                case TimePicker time:
                    this.Add(time, depth, "TimePicker", time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + disabled);
                    return true;
                case WebView webView:
                    this.Add(webView, depth, "WebView", address(webView) ?? "(nothing loaded)");
                    return true;
                case Map map:
                    this.ShowMap(map, depth);
                    return true;
                case GartaVan.Helpers.StarRatingBar rating:
                    this.Add(rating, depth, "Rating", rating.Rating.ToString(CultureInfo.InvariantCulture));
                    return true;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                    {
                        this.text.AppendLine(new string(' ', depth * 2) + "   (busy)");
                    }

                    return true;
                case ListView list:
                    this.ShowList(list, depth, address);
                    return true;
                case ItemsView items:
                    this.ShowItems(items, depth, address);
                    return true;
                default:
                    return false;
            }
        }

        private static string DisplayOf(Picker picker, object item)
        {
            var probe = new Label { BindingContext = item };
            probe.SetBinding(Label.TextProperty, picker.ItemDisplayBinding);
            return probe.Text;
        }

        private void ShowMap(Map map, int depth)
        {
            // The phone shows the map through the renderer exported for it (ExtMapRenderer for ExtMap).
            var renderer = Platform.GetRenderer(map) ?? Platform.CreateRendererWithContext(map, Android.App.AndroidDevice.CurrentActivity);
            var mapView = (renderer as ViewRenderer<Map, MapView>)?.Control;
            var centre = map.VisibleRegion?.Center;
            var markers = mapView?.Map.Markers.Select(m => FormattableString.Invariant($"{Quote(m.Title)} at {m.Position.Latitude:0.#####},{m.Position.Longitude:0.#####}")).ToList() ?? new List<string>();
            this.Add(map, depth, "Map", (centre == null ? string.Empty : FormattableString.Invariant($"centre {centre.Value.Latitude:0.#####},{centre.Value.Longitude:0.#####}; ")) + "pins: " + (markers.Count == 0 ? "none" : string.Join("; ", markers)));
        }

        private void ShowList(ListView list, int depth, Func<WebView, string> address)
        {
            this.ShowHeader(list.Header, list.HeaderTemplate, list, depth, address);
            var cells = list.TemplatedItems;
            // Every templated row is listed and numbered, not only the rows that fit in the list's
            // viewport as on the phone. A row can therefore be tapped without first scrolling to
            // it.
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                this.ShowRow(new Row { List = list, Index = i, Item = cell.BindingContext, Cell = cell, View = (cell as ViewCell)?.View }, depth, address);
            }

            this.ShowHeader(list.Footer, list.FooterTemplate, list, depth, address);
        }

        private void ShowItems(ItemsView items, int depth, Func<WebView, string> address)
        {
            var index = 0;
            // A CollectionView's Header, Footer and EmptyView are never shown here. With an empty
            // ItemsSource nothing appears at all, while the phone would show the EmptyView.
            foreach (var item in items.ItemsSource ?? new object[0])
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = items;
                this.ShowRow(new Row { Items = items, Index = index++, Item = item, View = view }, depth, address);
            }
        }

        private void ShowHeader(object header, DataTemplate template, ListView list, int depth, Func<WebView, string> address)
        {
            if (header is View view)
            {
                this.Walk(view, depth, true, address);
            }
            else if (header != null && template?.CreateContent() is View made)
            {
                made.BindingContext = header;
                made.Parent = list;
                this.Walk(made, depth, true, address);
            }
            else if (header is string caption)
            {
                this.text.AppendLine(new string(' ', depth * 2) + "   " + Quote(caption));
            }
        }

        private void ShowRow(Row row, int depth, Func<WebView, string> address)
        {
            if (row.View != null && !row.View.IsVisible)
            {
                return;
            }

            var texts = new List<string>();
            switch (row.Cell)
            {
                case TextCell textCell:
                    texts.Add(textCell.Text);
                    texts.Add(textCell.Detail);
                    break;
                case SwitchCell switchCell:
                    texts.Add(switchCell.Text + (switchCell.On ? " on" : " off"));
                    break;
                case EntryCell entryCell:
                    texts.Add(entryCell.Label + " " + entryCell.Text);
                    break;
            }

            if (row.View != null)
            {
                Texts(row.View, texts);
            }

            var actions = row.Cell?.ContextActions.Select(a => a.Text).ToList();
            this.Add(row, depth, "Row", string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(Quote)) + (row.Cell?.IsEnabled == false ? " (disabled)" : string.Empty) + (actions?.Count > 0 ? " (swipe: " + string.Join(", ", actions) + ")" : string.Empty));

            // What in the row takes a touch of its own: buttons, inputs and tappable parts.
            if (row.View != null)
            {
                this.ShowTouchable(row.View, depth + 1, address);
            }
        }

        private void ShowTouchable(Element element, int depth, Func<WebView, string> address)
        {
            if (element is VisualElement v && !v.IsVisible)
            {
                return;
            }

            var tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (element is Button || element is ImageButton || element is InputView || element is Switch || element is Picker
                || element is DatePicker || element is TimePicker || (tappable && (element is Label || element is Image)))
            {
                this.Show(element, depth, address);
                return;
            }

            if (tappable)
            {
                var texts = new List<string>();
                Texts(element, texts);
                this.Add(element, depth, "Area", string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(Quote)) + " (tap)");
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                this.ShowTouchable(child, depth, address);
            }
        }

        private static void Texts(Element element, List<string> texts)
        {
            if (element is VisualElement v && !v.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    texts.Add(LabelText(label));
                    return;
                case Button button:
                    texts.Add(button.Text);
                    return;
                case Entry entry:
                    texts.Add(entry.Text);
                    return;
                case Switch toggle:
                    texts.Add(toggle.IsToggled ? "on" : "off");
                    return;
                case GartaVan.Helpers.StarRatingBar rating:
                    texts.Add(rating.Rating.ToString(CultureInfo.InvariantCulture) + " stars");
                    return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Texts(child, texts);
            }
        }
    }
}
