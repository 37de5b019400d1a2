/*
 * Declares a single player setup method that takes one string.
 */
namespace HejSvenska4
{
    public interface IPlaySimpleSound
    {
        void initPlayers(string u1);
    }
}
