/*
 * Plain stand-in: the plugin imports these namespaces of the game and of the render pipeline
 * without using a type from them, so each holds one empty placeholder that makes it exist.
 */
namespace Peak.Afflictions
{
    internal static class Placeholder { }
}

namespace UnityEngine.Rendering.Universal.Internal
{
    internal static class Placeholder { }
}
