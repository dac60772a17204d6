// Stand-in for the mod loader's extra entity tags.
using Monocle;

namespace Celeste
{
    public static class TagsExt
    {
        /// <summary>Entities drawn on the HUD layer, below the HUD proper.</summary>
        public static readonly BitTag SubHUD = new BitTag("subHUD");
    }
}
