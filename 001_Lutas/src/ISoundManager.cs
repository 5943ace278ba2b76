/*
 * Contract for a sound service: register songs and effects by file, play effects, play and stop
 * music, and toggle music and effects separately.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Lutas
{
    public interface ISoundManager
    {
        void AddSong(string file);
        void AddSoundEffect(string file);
        SoundEffectInstance PlaySound(string wave);
        bool IsMusicPlaying();
        void PlayMusic(string music);
        void StopMusic();
        bool MusicEnabled { get; set; }
        bool SFXEnabled { get; set; }
    }
}
