// Stand-in for the phone around the app (part of the AndroidHost launcher, not of the app): starts
// the app as Android does (MainActivity with its launch Intent on the UI thread), shows its screen
// as text and takes touches, one line each. Program.Main (the console) and the tests both use it.
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    /// <summary>
    /// One run of the app on the stand-in phone.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private static readonly HttpClient Browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(10) };
        private readonly ConditionalWeakTable<WebView, string[]> loaded = new ConditionalWeakTable<WebView, string[]>();
        private readonly List<Exception> crashes = new List<Exception>();
        private readonly TextWriter output;
        private readonly HttpWatch http = new HttpWatch();
        private readonly object printing = new object();
        private Page shownPage;
        private volatile bool changed;
        private volatile bool sending;
        private int webLoads;

        /// <param name="output">Where the screens are printed (null: nowhere).</param>
        public HostSession(TextWriter output = null)
        {
            this.output = output ?? TextWriter.Null;
            this.Loop = new UiLoop { AfterEach = this.CheckShownPage, Crashed = this.OnCrash };
            AndroidDevice.Crashed += this.OnServiceCrash;
        }

        /// <summary>
        /// The phone's UI thread.
        /// </summary>
        public UiLoop Loop { get; }

        /// <summary>
        /// The text last printed for the current page.
        /// </summary>
        public string Screen { get; private set; } = string.Empty;

        /// <summary>
        /// Exceptions that escaped to the UI thread (each would crash the app on a phone).
        /// </summary>
        public IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (this.crashes)
                {
                    return this.crashes.ToList();
                }
            }
        }

        /// <summary>
        /// The alert or action sheet on screen, or null.
        /// </summary>
        internal Dialog Dialog { get; set; }

        internal Screen Shown { get; private set; }

        /// <summary>
        /// Set by the touch "quit".
        /// </summary>
        public bool Quit { get; internal set; }

        /// <summary>
        /// Starts the app as the home screen does: MainActivity (the launcher activity) with its
        /// launch Intent, carrying the "notificationId" extra when given; then prints the screen.
        /// </summary>
        public string Start(string notificationId = null)
        {
            this.Loop.InvokeAsync(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => this.ShowAlert(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => this.ShowActionSheet(args));
                var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
                if (notificationId != null)
                {
                    intent.PutExtra("notificationId", notificationId);
                }

                try
                {
                    AndroidDevice.Launch(typeof(GartaVan.Droid.MainActivity).Assembly, intent);
                }
                catch (Exception ex)
                {
                    this.OnCrash(ex);
                }
            }).GetAwaiter().GetResult();
            this.Settle();
            return this.Print();
        }

        /// <summary>
        /// Does the touch (see <see cref="Touches.Usage"/>) on the UI thread, waits until the app is
        /// idle and prints the screen; returns what was printed. Not to be called on the UI thread.
        /// </summary>
        public string Send(string touchLine)
        {
            this.sending = true;
            try
            {
                var words = (touchLine ?? string.Empty).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "wait" && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                {
                    // The app runs on (timers, polling) while the phone's user waits.
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    this.Settle();
                    return this.Print();
                }

                string reply;
                try
                {
                    reply = this.Loop.InvokeAsync(() => Touches.Run(this, touchLine)).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    // The app's handler of the touch threw: on a phone the app crashes here.
                    this.OnCrash(ex);
                    reply = null;
                }

                if (reply != null)
                {
                    // A command that only answers (help, notifications, an unknown touch).
                    this.Write(reply);
                    return reply;
                }

                this.Settle();
                return this.Quit ? string.Empty : this.Print();
            }
            finally
            {
                this.sending = false;
            }
        }

        /// <summary>
        /// Prints the screen whenever the shown page changed while no touch was going on (e.g. after
        /// a push message or the order status polling), once the app is idle. Runs until the token ends.
        /// </summary>
        public async Task WatchAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(200).ConfigureAwait(false);
                if (this.changed && !this.sending && this.IsQuiet(TimeSpan.FromMilliseconds(600)))
                {
                    lock (this.printing)
                    {
                        if (!this.sending)
                        {
                            this.Print();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the app is idle: nothing queued on the UI thread, no web request under way,
        /// no service or broadcast running, and all of it quiet for a moment (so throttles and short
        /// delays run out); then loads what web views on the page ask for, and waits again.
        /// </summary>
        public void Settle(double quietSeconds = 0.6)
        {
            var giveUp = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < giveUp)
            {
                AndroidDevice.WhenIdle().GetAwaiter().GetResult();
                if (this.IsQuiet(TimeSpan.FromSeconds(quietSeconds)))
                {
                    var loads = Volatile.Read(ref this.webLoads);
                    this.Loop.InvokeAsync(() => this.Render()).GetAwaiter().GetResult();
                    if (loads == Volatile.Read(ref this.webLoads))
                    {
                        return;
                    }
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Follows the web view to the address as a browser does: Navigating for the address and
        /// for each redirect (a handler may cancel), then Navigated with the page's final address.
        /// </summary>
        internal async void Navigate(WebView webView, string url)
        {
            Interlocked.Increment(ref this.webLoads);
            var controller = (IWebViewController)webView;
            for (var hop = 0; hop < 10; hop++)
            {
                var source = new UrlWebViewSource { Url = url };
                var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                controller.SendNavigating(navigating);
                if (navigating.Cancel)
                {
                    return;
                }

                this.loaded.AddOrUpdate(webView, new[] { (webView.Source as UrlWebViewSource)?.Url, url });
                var result = WebNavigationResult.Failure;
                try
                {
                    using (var response = await Browser.GetAsync(url))
                    {
                        if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                        {
                            url = new Uri(new Uri(url), response.Headers.Location).AbsoluteUri;
                            continue;
                        }

                        result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UriFormatException || ex is InvalidOperationException)
                {
                    this.Write($"[webview] could not load {url}: {ex.Message}");
                }

                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                return;
            }
        }

        /// <summary>
        /// The app is closed: its activities finish (the application sleeps). The UI thread stays
        /// for work the app still posts to it.
        /// </summary>
        public void Dispose()
        {
            this.Loop.InvokeAsync(() =>
            {
                foreach (var activity in AndroidDevice.Activities.Reverse())
                {
                    activity.Finish();
                }
            }).GetAwaiter().GetResult();
            AndroidDevice.Crashed -= this.OnServiceCrash;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            this.http.Dispose();
        }

        internal void Write(string text)
        {
            lock (this.printing)
            {
                this.output.WriteLine(text);
                this.output.Flush();
            }
        }

        private bool IsQuiet(TimeSpan quiet)
        {
            var now = DateTime.UtcNow;
            return this.Loop.Pending == 0 && this.http.InFlight == 0 && now - this.Loop.LastBusy >= quiet && now - this.http.LastDone >= quiet;
        }

        private string Print()
        {
            string text;
            try
            {
                text = this.Loop.InvokeAsync(() => this.Render().Text).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // The app's code that fills the page (bindings, templates) threw while it was shown.
                this.OnCrash(ex);
                text = string.Empty;
            }

            lock (this.printing)
            {
                this.changed = false;
                this.Screen = text;
                this.output.Write(text);
                this.output.Flush();
            }

            return text;
        }

        /// <summary>
        /// Renders the current page (on the UI thread) and starts loading web views whose source
        /// is new, as the phone's WebView does once it is on a shown page.
        /// </summary>
        private Screen Render()
        {
            this.CheckShownPage();
            var screen = AndroidHost.Screen.Render(this.shownPage, this.Dialog, w => this.loaded.TryGetValue(w, out var l) ? l[1] : null);
            this.Shown = screen;
            foreach (var webView in screen.WebViews)
            {
                var source = (webView.Source as UrlWebViewSource)?.Url;
                if (source != null && (!this.loaded.TryGetValue(webView, out var l) || l[0] != source))
                {
                    this.loaded.AddOrUpdate(webView, new[] { source, null });
                    this.Navigate(webView, source);
                }
            }

            return screen;
        }

        /// <summary>
        /// After each piece of UI work: when another page is on top, the one that left gets
        /// Disappearing and the new one Appearing, as the phone's Forms platform sends them.
        /// </summary>
        private void CheckShownPage()
        {
            var page = AndroidHost.Screen.CurrentPage(Xamarin.Forms.Application.Current);
            if (page == this.shownPage)
            {
                return;
            }

            var old = this.shownPage;
            this.shownPage = page;
            this.changed = true;

            // The shown page and the pages around it now have renderers: Forms runs what waited
            // for the platform (e.g. a DisplayAlert).
            for (var e = (Element)page; e is Page shown; e = e.Parent)
            {
                shown.IsPlatformEnabled = true;
            }

            ((IPageController)old)?.SendDisappearing();
            ((IPageController)page)?.SendAppearing();
        }

        private void OnCrash(Exception ex)
        {
            lock (this.crashes)
            {
                this.crashes.Add(ex);
            }

            Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + ex);
            this.Write("[crash] " + ex.GetType().Name + ": " + ex.Message + " (stack trace in the log on standard error)");
        }

        private void OnServiceCrash(object sender, Exception ex)
        {
            lock (this.crashes)
            {
                this.crashes.Add(ex);
            }

            this.Write("[crash] " + ex.GetType().Name + ": " + ex.Message + " (in a service; stack trace in the log on standard error)");
        }

        private void ShowAlert(AlertArguments args)
        {
            var dialog = new Dialog { Title = args.Title, Message = args.Message, CancelResult = false };
            dialog.Close = result => { this.Dialog = null; this.changed = true; args.SetResult((bool)result); };
            if (args.Accept != null)
            {
                dialog.Buttons.Add(new DialogButton { Dialog = dialog, Text = args.Accept, Result = true });
            }

            dialog.Buttons.Add(new DialogButton { Dialog = dialog, Text = args.Cancel, Result = false });
            this.Dialog = dialog;
            this.changed = true;
        }

        private void ShowActionSheet(ActionSheetArguments args)
        {
            var dialog = new Dialog { Title = args.Title, CancelResult = args.Cancel };
            dialog.Close = result => { this.Dialog = null; this.changed = true; args.SetResult((string)result); };
            foreach (var text in new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }).Where(t => t != null))
            {
                dialog.Buttons.Add(new DialogButton { Dialog = dialog, Text = text, Result = text });
            }

            this.Dialog = dialog;
            this.changed = true;
        }

        /// <summary>
        /// Counts the app's web requests under way (System.Net.Http's RequestStart/RequestStop events).
        /// </summary>
        private sealed class HttpWatch : EventListener
        {
            private int inFlight;
            private long lastDoneTicks;

            public int InFlight => Volatile.Read(ref this.inFlight);

            public DateTime LastDone => new DateTime(Interlocked.Read(ref this.lastDoneTicks), DateTimeKind.Utc);

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "System.Net.Http")
                {
                    this.EnableEvents(eventSource, EventLevel.Informational);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                if (eventData.EventName == "RequestStart")
                {
                    Interlocked.Increment(ref this.inFlight);
                }
                else if (eventData.EventName == "RequestStop")
                {
                    Interlocked.Decrement(ref this.inFlight);
                    Interlocked.Exchange(ref this.lastDoneTicks, DateTime.UtcNow.Ticks);
                }
            }
        }
    }
}
