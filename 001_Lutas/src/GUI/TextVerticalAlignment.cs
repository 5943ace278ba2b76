/*
 * Vertical text placement choices; the extra names alias Top or Center.
 */
namespace Lutas.GUI
{
    public enum TextVerticalAlignment
    {
        Top,
        Bottom,
        Center,
        Centre = Center,
        Middle = Center,
        TOP = Top,
    }
}
