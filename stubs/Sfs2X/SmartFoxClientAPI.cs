// Stand-in for the older SmartFox client namespaces (SmartFox2X, SmartFoxClientAPI.Data): only imported by the game.
namespace SmartFox2X
{
}

namespace SmartFoxClientAPI.Data
{
}
