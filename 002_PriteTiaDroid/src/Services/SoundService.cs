using Android.Content;
using Android.Media;
using PriteTia.Interfaces;

namespace PriteTia.Droid.Services
{
    /// <summary>
    /// Plays the system key click through the audio manager, which respects the user's touch-sound setting.
    /// </summary>
    public class SoundService : ISoundService
    {
        public void KeyboardClick()
        {
            var audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            audioManager?.PlaySoundEffect(SoundEffect.KeyClick);
        }
    }
}
