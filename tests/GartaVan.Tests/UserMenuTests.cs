// Issue 14: the user menu and the pages it opens (profile, about and account deletion, feedback,
// share, profile picture), driven by touch against the server stand-in.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GartaVan.Services;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace GartaVan.Tests
{
    public class UserMenuTests
    {
        /// <summary>
        /// Registers a user with the given display name, taps the toolbar's hamburger icon and
        /// returns the menu screen text. The default name is the one the first test expects in a
        /// label.
        /// </summary>
        private static string OpenMenu(Phone phone, string name = "Test User")
        {
            phone.StartRegistered(name: name);
            return phone.Touch("tap", "Toolbar \"hamburger.png\"");
        }

        [Fact]
        public async Task MenuShowsTheUserAndEveryItemOpensItsPage()
        {
            await using var phone = await Phone.StartAsync();
            var menu = OpenMenu(phone);
            Assert.Contains("Label \"Test User\"", menu);
            Assert.Contains("Label \"+358401112223\"", menu);
            Assert.Contains("Label \"test.user@example.com\"", menu);

            // Each row is tapped from the menu and its page header checked, then back must return
            // to the menu. New order is last because its back lands on the map, where no menu row
            // could be tapped next.
            foreach (var (row, page) in new[]
            {
                ("Payment methods", "PaymentSettings"), ("Address book", "AddressBook"), ("Order history", "OrderHistory"),
                ("Feedback", "LeaveFeedback"), ("Share", "Share"), ("Notifications", "Notifications"),
                ("Settings", "UserConfiguration"), ("About", "About"), ("New order", "ConfirmNewOrder"),
            })
            {
                Assert.Contains("=== " + page, phone.Touch("tap", $"Row \"{row}\""));
                Assert.Contains(page == "ConfirmNewOrder" ? "=== MapView" : "=== UserMenu", phone.Session.Send("back"));
            }

            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task ProfileIsSavedOnTheServerAndThePhone()
        {
            await using var phone = await Phone.StartAsync();
            OpenMenu(phone);
            phone.Touch("tap", "Row \"Settings\"");
            // A two-letter name disables Save. The entry is then found by its new text "Al", since
            // the selector matches the entry's current value.
            Assert.Contains("Button \"Save\" (disabled)", phone.Touch("type", "Entry \"Test User\"", "Al"));
            phone.Touch("type", "Entry \"Al\"", "Alice Example");
            // The switch, matched by its off state, is turned on. ReceiptToEmail on the server
            // must then be true.
            phone.Touch("switch", "Switch off", "on");
            var toasts = Plugin.Toasts.ToastNotificatorImplementation.Shown.Count;

            Assert.Contains("=== UserMenu", phone.Touch("tap", "Button \"Save\""));
            Assert.Contains(L10n.Localize("UserSaved"), StartupTests.Toasts(toasts));
            // Single requires exactly one user on the server, the one registered in OpenMenu.
            var user = phone.Server.State.Users.Values.Single().User;
            Assert.Equal("Alice Example", user.Name);
            Assert.True(user.ReceiptToEmail);
            // After the restart the menu is opened without registering again, so the new name
            // there must come from what the phone kept.
            phone.Restart();
            Assert.Contains("Label \"Alice Example\"", phone.Touch("tap", "Toolbar \"hamburger.png\""));
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task AboutShowsTheVersionAndDeletesTheAccount()
        {
            await using var phone = await Phone.StartAsync();
            OpenMenu(phone);
            var about = phone.Touch("tap", "Row \"About\"");
            // The version label is dotted numbers followed by a number in brackets, for example
            // "1.4.2 (37)".
            Assert.Matches(@"Label ""\d+(\.\d+)* \(\d+\)""", about);
            Assert.Contains(L10n.Localize("AppDescription"), about);

            // Removing the account empties the server's users and sends the app to the welcome
            // page, which it also shows after a restart.
            Assert.Contains("=== Welcome", phone.Touch("tap", "Button \"Remove user account\""));
            Assert.Empty(phone.Server.State.Users);
            Assert.Contains("=== Welcome", phone.Restart());
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task FeedbackIsSentWithTheLastPositionButNotEmpty()
        {
            await using var phone = await Phone.StartAsync();
            OpenMenu(phone);
            // The position is sent before the feedback page opens, and the server's log line must
            // carry it as "60.2,24.9".
            phone.Session.Send("gps 60.2 24.9");
            Assert.Contains("Button \"Send feedback\" (disabled)", phone.Touch("tap", "Row \"Feedback\""));
            // Text of spaces only counts as empty, so Send stays disabled.
            Assert.Contains("Button \"Send feedback\" (disabled)", phone.Touch("type", "Editor", "   "));

            phone.Touch("type", "Editor", "Great app");
            Assert.Contains("=== UserMenu", phone.Touch("tap", "Button \"Send feedback\""));
            Assert.Contains(phone.Server.State.LogLines, l => l.EndsWith(" at 60.2,24.9: Great app"));
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task ShareOpensTheShareSheet()
        {
            await using var phone = await Phone.StartAsync();
            OpenMenu(phone);
            phone.Touch("tap", "Row \"Share\"");
            // The share action prints to the console, so Console.Out is swapped for a
            // StringWriter. The finally block restores the original writer even if the tap throws,
            // since Console is process-wide.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                phone.Touch("tap", "Button \"Share\"");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains($"[share] {L10n.Localize("ShareTitle")}: {L10n.Localize("ShareText")}", printed.ToString());
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task PickedPictureShowsInTheHeaderAndHidesTheCameraLabel()
        {
            await using var phone = await Phone.StartAsync();
            OpenMenu(phone);
            // Before a picture is picked, the camera label is white and the CircleImage has no
            // source.
            Assert.Equal((Color.White, null), Header(phone));

            // Tapping the camera label picks a picture. The label turns transparent and the image
            // is shown from a stream.
            phone.Touch("tap", "Label \"📷\"");
            Assert.Equal(Color.Transparent, Header(phone).Camera);
            Assert.IsType<StreamImageSource>(Header(phone).Picture);

            // After a restart the picture comes from a file that must exist, which shows the
            // picked picture was saved on the phone.
            phone.Restart();
            phone.Touch("tap", "Toolbar \"hamburger.png\"");
            var (camera, picture) = Header(phone);
            Assert.Equal(Color.Transparent, camera);
            Assert.True(File.Exists(Assert.IsType<FileImageSource>(picture).File));
            Assert.Empty(phone.Session.Crashes);
        }

        /// <summary>
        /// The colour of the menu's camera label and the source of its CircleImage.
        /// </summary>
        private static (Color Camera, ImageSource Picture) Header(Phone phone)
        {
            // The Xamarin.Forms elements are read inside the session loop's InvokeAsync, and the
            // caller blocks on the result. The top of the navigation stack is the open menu page.
            // Single throws unless its tree holds exactly one camera label and one CircleImage.
            return phone.Session.Loop.InvokeAsync(() =>
            {
                var page = Application.Current.MainPage.Navigation.NavigationStack.Last();
                var elements = All(page).ToList();
                return (elements.OfType<Label>().Single(l => l.Text == "📷").TextColor, elements.OfType<CircleImage>().Single().Source);
            }).GetAwaiter().GetResult();
        }

        private static System.Collections.Generic.IEnumerable<Element> All(Element element)
        {
            // A depth-first walk in pre-order: the element itself, then each logical child's
            // subtree in turn. A leaf yields only itself.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));
        }
    }
}
