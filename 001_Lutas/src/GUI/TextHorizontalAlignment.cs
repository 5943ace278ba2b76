/*
 * Horizontal text placement choices; the extra names alias Left or Center.
 */
namespace Lutas.GUI
{
    public enum TextHorizontalAlignment
    {
        Left,
        Right,
        Center,
        Centre = Center,
        Central = Center,
        LEFT = Left,
    }
}
