/*
 * Windowing modes the game offers, and how a cached reference is looked up.
 */
namespace Galnefen
{
    public enum DisplayMode
    {
        Windowed,
        Borderless,
        Fullscreen,
        Unsupported
    }
}

namespace Galnefen.Attributes
{
    public enum CacheMode
    {
        IncludeChildren
    }
}
