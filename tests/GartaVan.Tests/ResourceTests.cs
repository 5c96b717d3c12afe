// The app's resources: every page that the container builds opens, and every text key that a page's
// XAML shows has a text.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac;
using GartaVan.Services;
using Xamarin.Forms;
using Xunit;

namespace GartaVan.Tests
{
    public class ResourceTests
    {
        [Fact]
        public async Task EveryPageOpensAndShowsItsTexts()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            var pageTypes = App.Context.ComponentRegistry.Registrations
                .Select(r => r.Activator.LimitType)
                .Where(t => typeof(Page).IsAssignableFrom(t))
                .ToList();
            Assert.True(pageTypes.Count > 30);
            await phone.Session.Loop.InvokeAsync(() => pageTypes.ForEach(t => Assert.NotNull(App.Context.Resolve(t))));

            // The pages' XAML as written (compiled pages don't keep it in the assembly).
            var source = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(source.FullName, "GartaVan.sln")))
            {
                source = source.Parent;
            }
            var keys = Directory.GetFiles(Path.Combine(source.FullName, "001_GartaVan", "src"), "*.xaml", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"Translate (?:Text=)?(\w+)").Select(m => m.Groups[1].Value))
                .Distinct()
                .ToList();
            Assert.True(keys.Count > 80);
            Assert.DoesNotContain(keys, key => string.IsNullOrEmpty(L10n.Localize(key)));
            Assert.Empty(phone.Session.Crashes);
        }
    }
}
