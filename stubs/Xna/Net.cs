/* Stand-in for the Xbox-only Microsoft.Xna.Framework.Net (XNA 4.0): the game imports the namespace and calls nothing in it. */
namespace Microsoft.Xna.Framework.Net
{
    class NetworkSession { }
}
