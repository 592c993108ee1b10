// Stand-in for the older SmartFox client namespaces (SmartFox2X, SmartFoxClientAPI, SmartFoxClientAPI.Data): only imported by the game.
namespace SmartFox2X
{
}

namespace SmartFoxClientAPI
{
}

namespace SmartFoxClientAPI.Data
{
}
