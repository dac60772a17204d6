/*
 * Declares DebugController, an empty class with no fields or methods.
 */
namespace Celeste.Mod.BelveRel
{
    class DebugController
    {
    }
}
