// Stand-in for the host game's PlaybackData (recorded player runs): the mod names it in a `using static`
// only, so it holds nothing.
namespace Celeste
{
    public static class PlaybackData { }
}
