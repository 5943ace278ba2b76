namespace Lutas.GUI
{
    public enum TextVerticalAlignment
    {
        Top,
        Bottom,
        Center,
    }
}
