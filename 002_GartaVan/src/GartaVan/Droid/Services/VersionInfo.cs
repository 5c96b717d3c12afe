/*
 * Gives shared code the installed package's version name, version code, the two combined, and the
 * package name, through the dependency service. Each property asks the package manager for this
 * app's package info on every read. If the lookup throws, it returns a default instead.
 */
using Android.App;
using Android.Content.PM;

using System;

using GartaVan.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(GartaVan.Droid.Services.VersionInfo))]
namespace GartaVan.Droid.Services
{
    public class VersionInfo : IVersionInfo
    {
        public string Version
        {
            get
            {
                try
                {
                    PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData);

                    return (info.VersionName);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public int VersionCode
        {
            get
            {
                try
                {
                    PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData);

                    return (info.VersionCode);
                }
                catch (Exception)
                {
                    // A failed lookup reports version code 1, while the text properties fall back
                    // to empty text.
                    return 1;
                }
            }
        }

        public string VersionDetails
        {
            get
            {
                try
                {
                    PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData);

                    // For version name 2.1 and code 45, this gives "2.1 (45)".
                    return $"{info.VersionName} ({info.VersionCode})";
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string AppPackageName
        {
            get
            {
                try
                {
                    PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData);

                    return (info.PackageName);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
