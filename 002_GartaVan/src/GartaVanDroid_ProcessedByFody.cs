/// <summary>
/// Holds two constants naming the Fody and Realm versions as text.
/// </summary>
internal class GartaVanDroid_ProcessedByFody
{
    internal const string FodyVersion = "6.3.0.0";
    internal const string Realm = "4.3.0.0";
}
