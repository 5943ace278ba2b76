/*
 * Plays music and sound effects on Windows Phone 7 while leaving the user's own music alone.
 * Content is loaded by name into two dictionaries, songs keyed in lower case and effects by the
 * exact name given. PlayMusic records the wanted song and starts it only when MediaPlayer reports
 * that the game has control, otherwise raising PromptGameHasControl. Update re-polls control and
 * player state once per second, and the Activated handler does so on return to the game, starting
 * or resuming the song or stopping stray playback.
 */
namespace Lutas {
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework.Content;

    public class SoundManagerWP7 : GameComponent , ISoundManager
    {
        const float PollDelay = 1f;

        Dictionary<string, Song> dictSongs;
        Dictionary<string, SoundEffect> dictSFX;
        List<SoundEffectInstance> instances = new List<SoundEffectInstance>();

        float gameHasControlTimer;
        bool gameHasControl;

        public bool MusicEnabled { get; set; }
        public bool SFXEnabled { get; set; }
        public bool IsGameMusicPlaying { get; private set; }

        public void AddSong(string file)
        {
            file = file.ToLower();
            dictSongs[file] = Game.Content.Load<Song>(file);
        }

        public void AddSoundEffect(string file)
        {
            // Effect names are stored as given, so PlaySound must use the same casing; an unknown
            // name there throws KeyNotFoundException from the dictionary indexer.
            dictSFX[file] = Game.Content.Load<SoundEffect>(file);
        }

        public SoundEffectInstance PlaySound(string wave)
        {
            // Callers receive null when effects are disabled and must check before using the
            // instance.
            if (!SFXEnabled)
                return null;

            // Eviction happens before the add, so at most 11 instances are kept; the twelfth call
            // stops and disposes the oldest, cutting it off even if it is still sounding.
            if (instances.Count > 10)
            {//remove oldest instance if there are too many
                instances[0].Stop();
                instances[0].Dispose();
                instances.RemoveAt(0);
            }

            SoundEffectInstance instance = dictSFX[wave].CreateInstance();
            instance.Play();

            instances.Add(instance);

            return instance;
        }

        public bool IsMusicPlaying()
        {
            return IsGameMusicPlaying;
        }

        public void PlayMusic(string music)
        {
            if (!MusicEnabled || string.IsNullOrEmpty(music))
                return;

            music = music.ToLower();
            // Unknown names and songs that loaded as null are ignored without error.
            if(dictSongs.ContainsKey(music) && dictSongs[music] != null)
                Play(dictSongs[music]);
        }

        public void StopMusic()
        {
            Stop();
        }


        public SoundManagerWP7(Game game)
            : base(game)
        {
            gameHasControl = MediaPlayer.GameHasControl;
            game.Activated += new EventHandler<EventArgs>(game_Activated);
            dictSongs = new Dictionary<string, Song>();
            dictSFX = new Dictionary<string, SoundEffect>();
        }

        void game_Activated(object sender, EventArgs e)
        {
            gameHasControl = MediaPlayer.GameHasControl;
            if (gameHasControl && currentSong != null && MediaPlayer.State != MediaState.Playing)
                PlaySongSafe();
        }

        Song currentSong;
        void Play(Song song)
        {
            // The song is remembered even without control, so the polling in Update can start it
            // once control comes back.
            currentSong = song;

            if (gameHasControl)
                PlaySongSafe();
            else
            {
                if (PromptGameHasControl != null)
                    PromptGameHasControl(this, EventArgs.Empty);
            }
        }

        public void Stop()
        {
            currentSong = null;

            // MediaPlayer is left untouched when the game lacks control, so the user's own music
            // keeps playing.
            if (gameHasControl)
                MediaPlayer.Stop();
        }

        public override void Update(GameTime gameTime)
        {
            gameHasControlTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Time beyond the second is discarded when the timer resets, so polls happen at most
            // once per Update and roughly every second.
            if (gameHasControlTimer >= PollDelay)
            {
                gameHasControlTimer = 0;

                gameHasControl = MediaPlayer.GameHasControl;

                MediaState state = MediaPlayer.State;

                Song song = MediaPlayer.Queue.ActiveSong;

                if (gameHasControl)
                {
                    if (currentSong != null)
                    {
                        if (state != MediaState.Playing)
                        {
                            // A paused song resumes from its position; any other non-playing state
                            // restarts the current song from the beginning.
                            if (state == MediaState.Paused)
                                ResumeSongSafe();
                            else
                                PlaySongSafe();
                        }
                    }
                    else if (state != MediaState.Stopped)
                        MediaPlayer.Stop();
                }

                // Uses the state sampled before this poll started or resumed anything, so a song
                // started here is reported on the next poll.
                IsGameMusicPlaying = state == MediaState.Playing && gameHasControl;
            }
        }

        void PlaySongSafe()
        {
            if (currentSong == null)
                return;

            try
            {
                MediaPlayer.Play(currentSong);
            }
            catch (InvalidOperationException)
            {//the song not in the state that it can be played
                // Clearing currentSong stops Update and the Activated handler from retrying on
                // every poll after a failure.
                currentSong = null;
                if (PlaybackFailed != null)
                    PlaybackFailed(this, EventArgs.Empty);
            }
        }

        void ResumeSongSafe()
        {
            try
            {
                MediaPlayer.Resume();
            }
            catch (InvalidOperationException)
            {
                currentSong = null;
                if (PlaybackFailed != null)
                    PlaybackFailed(this, EventArgs.Empty);
            }
        }


        public event EventHandler<EventArgs> PromptGameHasControl, PlaybackFailed;
    }
}
