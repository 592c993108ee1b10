// Stand-in for the SmartFox 2X client library (Sfs2X.Util): only imported by the game.
namespace Sfs2X.Util
{
}
