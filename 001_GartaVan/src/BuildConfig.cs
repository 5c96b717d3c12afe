namespace GartaVan
{
    /// <summary>
    /// Build settings of this app. AppName is the name of the build; App uses it as the key of the
    /// stored login and as the title, and the branded builds compare it with their own names.
    /// </summary>
    public static class BuildConfig
    {
        public const string AppName = "GartaVan";
    }
}
