using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace PenaltyShootout
{
    //! \brief Used to trigger sounds
    //! Useage:
    //!		Use the shared instance (or the Get function) to reach the sound manager
    //!		Call the PlaySound function to play a sound

    public class SoundManager
    {
		private AudioEngine audio;
		private WaveBank wavInGame, wavMusic;
		private SoundBank sndInGame, sndMusic;
		Cue menuMusic;
		Cue curMusic;
		// The last cue that PlaySound started for each sound, for StopSound to stop.
		Dictionary<string, Cue> playingSounds = new Dictionary<string, Cue>();
        private bool enabled;

		public static SoundManager Get()
		{
			return instance;
		}
        
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        private SoundManager()
        {
            Enabled = true;

			audio = new AudioEngine(@"Content\PenaltyShootout.xgs");
			wavInGame = new WaveBank(audio, @"Content\sfx.xwb");
			sndInGame = new SoundBank(audio, @"Content\sounds.xsb");
        }

        ~SoundManager()
        {
        }

		public static SoundManager instance = new SoundManager();
        
		public void PlaySound(string cueName)
        {
			if (SaveData.data.soundOn)
			{
				Cue cue = sndInGame.GetCue(cueName);
				cue.Play();
				playingSounds[cueName] = cue;
			}
        }

		public void StopSound(string cueName)
		{
			Cue cue;
			if (playingSounds.TryGetValue(cueName, out cue))
			{
				cue.Stop(AudioStopOptions.AsAuthored);
			}
		}
	
		public bool IsMusicPlaying()
		{
			if (menuMusic != null)
			{
				return menuMusic.IsPlaying;
			}

			return false;
		}

		public void PlayMenuMusic()
		{
			if(SaveData.data.musicOn && menuMusic == null)
			{
				menuMusic = sndInGame.GetCue("music");
			}
			if (menuMusic != null && !menuMusic.IsPlaying)
			{
				menuMusic.Play();
			}
		}
		
		public void PlayLevelMusic()
		{
			if(menuMusic != null && menuMusic.IsPlaying)
			{
				menuMusic.Stop(AudioStopOptions.AsAuthored);
				// Cleared, as StopMusic does, so that PlayMenuMusic fetches a fresh cue.
				menuMusic = null;
			}
			if (SaveData.data.musicOn)
			{
				curMusic = sndInGame.GetCue("LevelMusic");
				curMusic.Play();
			}
		}

		public void StopMusic()
		{
			if (sndInGame.IsInUse)
			{
				if (curMusic != null)
				{
					curMusic.Stop(AudioStopOptions.AsAuthored);
					curMusic = null;
				}
				if (menuMusic != null)
				{
					menuMusic.Stop(AudioStopOptions.Immediate);
					menuMusic = null;
				}
			}
		}

        public void Update()
        {
            audio.Update();
        }
    }
}
