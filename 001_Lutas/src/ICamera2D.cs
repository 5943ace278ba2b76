/*
 * Contract for a 2D camera that exposes integer X and Y values.
 */
namespace Lutas
{
    public interface ICamera2D
    {
        int GetX();
        int GetY();
    }
}
