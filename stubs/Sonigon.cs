// Stand-in for Sonigon, the game's sound library: only its namespace is named.
namespace Sonigon
{
    public class SoundEvent { }
}
