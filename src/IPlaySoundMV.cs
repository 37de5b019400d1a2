/*
 * Declares sound control: set up players, start a sound from text, and stop one or all.
 */
using Xamarin.Forms;

namespace HejSvenska4
{
    public interface IPlaySoundMV
    {
        void initPlayers(string u1);
        void StartSound(string text);
        void StopSound();
        void stopAll();
    }
}
