// Stand-in for the phone's touch screen and buttons (part of the AndroidHost launcher, not of the
// app): each touch line does what the phone's Forms platform does for that touch, on the UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Map = Xamarin.Forms.Maps.Map;

namespace AndroidHost
{
    /// <summary>
    /// The touch lines.
    /// </summary>
    public static class Touches
    {
        public const string Usage = @"Touches (N is the number shown before an element):
  tap N                 tap a button, label, image, row, toolbar item or dialog button
                        (a label or image fires the tap gesture on it or around it)
  long N                long-press an MR.Gestures button (its LongPressingCommand)
  type N TEXT           type TEXT into an entry or editor (replaces its text; then Done)
  switch N on|off       set a switch
  pick N VALUE          pick a Picker item (its text or 0-based index), a DatePicker date
                        (yyyy-MM-dd) or a TimePicker time (HH:mm)
  delete N              swipe a row and take its context action ""Delete""
  map LAT LON           tap the map at a position (map-long LAT LON: long-press)
  web N URL             follow the web view to an address
  back                  the phone's Back button
  home / front          the Home button / return to the app
  toast                 tap the newest toast still showing
  push K=V;K=V...       deliver a push message with these extras (title, text, type, target, param)
  push-json JSON        deliver a push message whose ""payload"" extra is the JSON
  notifications         list the notifications in the shade
  open-notification ID  tap a notification
  gps LAT LON           give the phone a GPS fix
  wait SECONDS          let the app's timers run
  screen                show the screen again
  help                  this text
  quit                  close the host";

        /// <summary>
        /// Does the touch; returns a reply to print instead of the screen (or null for the screen).
        /// Runs on the UI thread.
        /// </summary>
        internal static string Run(HostSession session, string line)
        {
            var parts = (line ?? string.Empty).Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return string.Empty;
            }

            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            try
            {
                switch (verb)
                {
                    case "help":
                    case "?":
                        return Usage;
                    case "screen":
                        return null;
                    case "quit":
                    case "exit":
                        session.Quit = true;
                        return null;
                    case "back":
                        if (session.Dialog != null)
                        {
                            session.Dialog.Close(session.Dialog.CancelResult);
                        }
                        else
                        {
                            AndroidDevice.Back();
                        }

                        return null;
                    case "home":
                        AndroidDevice.Home();
                        return null;
                    case "front":
                        AndroidDevice.BringToFront();
                        return null;
                    case "toast":
                        var toast = Plugin.Toasts.ToastNotificatorImplementation.Shown.LastOrDefault(t => t.IsShowing);
                        if (toast == null)
                        {
                            return "No toast is showing.";
                        }

                        toast.Tap();
                        return null;
                    case "push":
                        var extras = rest.Split(';').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                            .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
                        Android.Gms.Gcm.PushService.DeliverAsync(extras);
                        return null;
                    case "push-json":
                        Android.Gms.Gcm.PushService.DeliverPayloadAsync(rest);
                        return null;
                    case "notifications":
                        var shade = AndroidDevice.Notifications;
                        return shade.Count == 0 ? "No notifications." : string.Join(Environment.NewLine, shade.Select(n => $"  [{n.Id}] {n}{TapExtras(n)}"));
                    case "open-notification":
                        return AndroidDevice.TapNotification(int.Parse(rest, CultureInfo.InvariantCulture)) ? null : "No notification " + rest + ".";
                    case "gps":
                        var fix = Numbers(rest);
                        Plugin.Geolocator.GeolocatorImplementation.LastKnownPosition = new Plugin.Geolocator.Abstractions.Position(fix[0], fix[1]);
                        return null;
                    case "map":
                    case "map-long":
                        return TapMap(session, Numbers(rest), verb == "map-long");
                }

                var args = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length == 0 || !int.TryParse(args[0], out var number))
                {
                    return "Unknown touch: " + line + ". Type help for the list.";
                }

                var target = session.Shown?.Target(number);
                if (target == null)
                {
                    return "Nothing numbered " + number + " on the screen.";
                }

                var value = args.Length > 1 ? args[1] : string.Empty;
                switch (verb)
                {
                    case "tap":
                        return Tap(target);
                    case "long":
                        if (target is MR.Gestures.Button gestures)
                        {
                            gestures.LongPress();
                            return null;
                        }

                        return "Only an MR.Gestures button takes a long press here.";
                    case "type":
                        return Type(target, value);
                    case "switch":
                        if (!(target is Switch toggle))
                        {
                            return number + " is not a switch.";
                        }

                        // The switch is set even when it is disabled, while the phone ignores a
                        // touch on a disabled switch. Any value other than "on" counts as off.
                        toggle.SetValueFromRenderer(Switch.IsToggledProperty, value.Trim().ToLowerInvariant() == "on");
                        return null;
                    case "pick":
                        return Pick(target, value.Trim());
                    case "delete":
                        var action = (target as Row)?.Cell?.ContextActions;
                        // On Android the phone shows a ListView's context actions on a long press
                        // of the row, not on a swipe. Here the action is activated at once: the
                        // destructive one first, else one named Delete, else a lone action.
                        var delete = action?.FirstOrDefault(a => a.IsDestructive) ?? action?.FirstOrDefault(a => a.Text == "Delete") ?? (action?.Count == 1 ? action[0] : null);
                        if (delete == null)
                        {
                            return number + " has no Delete action.";
                        }

                        ((IMenuItemController)delete).Activate();
                        return null;
                    case "web":
                        if (!(target is WebView webView))
                        {
                            return number + " is not a web view.";
                        }

                        session.Navigate(webView, value.Trim());
                        return null;
                    default:
                        return "Unknown touch: " + line + ". Type help for the list.";
                }
            }
            catch (FormatException)
            {
                return "Could not read the numbers in: " + line;
            }
            catch (IndexOutOfRangeException)
            {
                return "Missing a value in: " + line;
            }
        }

        /// <summary>
        /// The extras of the intent that a tap on the notification starts (e.g. its notificationId,
        /// for a cold start with --notificationId).
        /// </summary>
        private static string TapExtras(PostedNotification posted)
        {
            var extras = posted.Notification.ContentIntent?.Intents.LastOrDefault()?.Extras;
            return extras == null ? string.Empty : " (tap: " + string.Join(", ", extras.KeySet().Select(k => k + "=" + extras.GetString(k))) + ")";
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
        }

        private static string Tap(object target)
        {
            switch (target)
            {
                case DialogButton button:
                    button.Dialog.Close(button.Result);
                    return null;
                case ToolbarItem item:
                    if (!item.IsEnabled)
                    {
                        return "That toolbar item is disabled.";
                    }

                    ((IMenuItemController)item).Activate();
                    return null;
                case Row row:
                    return TapRow(row);
                case VisualElement element when !element.IsEnabled:
                    return "That element is disabled; the tap does nothing.";
                case MR.Gestures.Button gestures:
                    gestures.Tap();
                    return null;
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return null;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    return null;
                case InputView input:
                    input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    return null;
                case Switch toggle:
                    toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return null;
                case Map map:
                    return "Tap the map with: map LAT LON";
                case Element element:
                    var tap = Screen.TapOf(element, out var owner);
                    if (tap == null)
                    {
                        return "Nothing there takes a tap.";
                    }

                    // NumberOfTapsRequired is not checked, so a recognizer that needs a double tap
                    // on the phone fires on a single tap here. TapOf takes the first
                    // TapGestureRecognizer it meets on the element or its ancestors.
                    tap.SendTapped(owner);
                    return null;
                default:
                    return "Nothing there takes a tap.";
            }
        }

        /// <summary>
        /// A tap on a row: the list selects it (ItemSelected) and reports the tap (ItemTapped), as
        /// the phone's list adapter does.
        /// </summary>
        private static string TapRow(Row row)
        {
            if (row.List != null)
            {
                if (row.Cell != null && !row.Cell.IsEnabled)
                {
                    return "That row is disabled.";
                }

                ((IListViewController)row.List).NotifyRowTapped(row.Index, row.Cell);
                return null;
            }

            if (row.Items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
            {
                // In SelectionMode.Multiple the phone adds the tapped item to SelectedItems, or
                // removes it if it is already there. Here SelectedItem is set in either mode.
                selectable.SelectedItem = row.Item;
                return null;
            }

            return "That list does not take a tap.";
        }

        /// <summary>
        /// Typing: the field gets focus, each character changes the text, then Done ends the edit
        /// (focus leaves, Completed).
        /// </summary>
        private static string Type(object target, string text)
        {
            if (!(target is InputView input))
            {
                return "Only an entry or editor takes text.";
            }

            if (!input.IsEnabled || input.IsReadOnly)
            {
                return "That field does not take text.";
            }

            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            if (!string.IsNullOrEmpty(input.Text))
            {
                input.SetValueFromRenderer(InputView.TextProperty, string.Empty);
            }

            // Each character goes in through SetValueFromRenderer. An Entry's MaxLength, which the
            // phone's Android renderer enforces with a length filter, therefore does not cut the
            // typed text here.
            foreach (var c in text)
            {
                input.SetValueFromRenderer(InputView.TextProperty, (input.Text ?? string.Empty) + c);
            }

            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            if (input is Entry entry)
            {
                entry.SendCompleted();
            }
            else if (input is Editor editor)
            {
                editor.SendCompleted();
            }

            return null;
        }

        private static string Pick(object target, string value)
        {
            // No IsEnabled check is made, so a disabled Picker, DatePicker or TimePicker still
            // takes a value, though on the phone it opens no dialog.
            switch (target)
            {
                case Picker picker:
                    var items = picker.ItemsSource?.Cast<object>().ToList() ?? picker.Items.Cast<object>().ToList();
                    var index = items.FindIndex(i => string.Equals(Display(picker, i), value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 && int.TryParse(value, out var i2) && i2 >= 0 && i2 < items.Count)
                    {
                        index = i2;
                    }

                    if (index < 0)
                    {
                        return "No item " + value + " in that picker.";
                    }

                    picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                    return null;
                case DatePicker date:
                    date.SetValueFromRenderer(DatePicker.DateProperty, DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    return null;
                case TimePicker time:
                    time.SetValueFromRenderer(TimePicker.TimeProperty, TimeSpan.ParseExact(value, @"h\:mm", CultureInfo.InvariantCulture));
                    return null;
                default:
                    return "That is not a picker.";
            }
        }

        private static string Display(Picker picker, object item)
        {
            if (picker.ItemDisplayBinding == null)
            {
                return item?.ToString();
            }

            var probe = new Label { BindingContext = item };
            probe.SetBinding(Label.TextProperty, picker.ItemDisplayBinding);
            return probe.Text;
        }

        /// <summary>
        /// A tap on the map goes to the Google map of the renderer that shows it (ExtMapRenderer for
        /// ExtMap), which hands it to the app.
        /// </summary>
        private static string TapMap(HostSession session, double[] position, bool longPress)
        {
            var map = session.Shown?.Page is ContentPage page ? Find<Map>(page.Content) : null;
            if (map == null)
            {
                return "No map on the screen.";
            }

            var renderer = Platform.GetRenderer(map) ?? Platform.CreateRendererWithContext(map, AndroidDevice.CurrentActivity);
            var googleMap = (renderer as ViewRenderer<Map, MapView>)?.Control?.Map;
            if (googleMap == null)
            {
                return "The map has no renderer.";
            }

            var point = new LatLng(position[0], position[1]);
            if (longPress)
            {
                googleMap.LongClick(point);
            }
            else
            {
                googleMap.Click(point);
            }

            return null;
        }

        private static T Find<T>(Element element)
            where T : Element
        {
            if (element is T found)
            {
                return found;
            }

            return ((IElementController)element)?.LogicalChildren.Select(Find<T>).FirstOrDefault(e => e != null);
        }
    }
}
