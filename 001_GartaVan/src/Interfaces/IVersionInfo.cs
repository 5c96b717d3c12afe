/*
 * Read-only app version data: version strings, package name and an integer version code.
 */
using System;

namespace GartaVan.Interfaces
{
    public interface IVersionInfo
    {
        string Version { get;  }
        string VersionDetails { get; }
        string AppPackageName { get; }
        int VersionCode { get;  }
    }
}
