namespace Lutas.GUI
{
    public enum TextHorizontalAlignment
    {
        Left,
        Right,
        Center,
    }
}
