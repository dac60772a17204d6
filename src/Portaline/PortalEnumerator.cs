namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Target of the "using static ...PortalEnumerator" lines of the portal files. The enums those
    /// files use are declared with the mod's other enums (Enums.cs, ColorsCelestris.cs), so it holds
    /// nothing itself.
    /// </summary>
    static class PortalEnumerator
    {
    }
}
