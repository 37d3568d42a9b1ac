/*
 * Loads the game's music and sound effects through the content manager and plays them when other
 * game code asks. Music goes through the single static MediaPlayer. A main tune is kept in music,
 * and an optional override tune pauses it and restarts it when stopped; PauseTune, ResumeTune and
 * MusicEnabled act on whichever is current. A sound request names a Sound value, which
 * GetSoundEffect turns into one of a few loaded samples plus a pitch offset. Each PlaySound
 * overload then plays a new instance, optionally placed in 3D around one fixed listener.
 * LoadContent's warm-up plays pass audioListener to Apply3D, so they rely on Initialize having
 * created it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Aqualibrium
{
    public class AudioManager
    {
        /// <summary>
        /// Every member must have a case in GetSoundEffect, because LoadContent walks all values
        /// with Enum.GetValues and the default case throws.
        /// </summary>
        public enum Sound
        {
            CollectStopper,
            PinkTileExplode,
            
            Plunger,
            
            PickupBlock,
            DropBlock,
            CollectBlock,

            DoorOpen,
            DoorClose,

            WateryGun,
            ParabolicGun,
            PopcornGun,
            FastHGun,
            BlueGun,
            GravityGun,
            WhineyGun,
            PopcornMultiGun,
            PlayerDeath,
            HomingGun,
            FastHomingGun,

            PlayerPickupGun,
            PlayerGunOneShot,
            PlayerGunFastOneShot,
            PlayerGunShortSpray,
            PlayerGunSlowSpray,
            PlayerGunFastSpray,
            PlayerGunMegaSpray,
            PlayerGunUberSpray,
            
            SleepyAlien,
            ExplodingAlien,
            SpeedyAlien,
            OneShotAlien,
            OneShotFasterAlien,
            SprayAlien,
            HomingAlien,
            AlienBullet,
            AlienDeath,

            DropBlockFail,
            HomingPopcornGun,
            
            Damage
        }

        public enum Tune
        {
            IntroMusic,
            TitleMusic,
            EndMusic
        }


        // Sounds
        private SoundEffect sound000;
        private SoundEffect sound001;
        private SoundEffect sound002;
        private SoundEffect sound003;
        private SoundEffect sound004;
        private SoundEffect sound005;
        private SoundEffect sound006;
        private SoundEffect sound007;
        private SoundEffect sound009;
        private SoundEffect sound010;
        private SoundEffect sound012;
        private SoundEffect sound013;
        private SoundEffect sound014;
        private SoundEffect sound017;
        private SoundEffect soundScifiExplosion;

        // Music
        private Song introMusic;
        private Song titleMusic;
        private Song endMusic;
        
        private GameMain game;
        private AudioListener audioListener;
        private Song music;
        private Song overrideMusic;
        /// <summary>
        /// Gates only the Play call in each PlaySound overload; instances are still created and
        /// configured when this is false.
        /// </summary>
        private bool soundEnabled;
        private bool musicEnabled;

        /// <summary>
        /// Entries follow the same order as the members of the Sound enum.
        /// </summary>
        private string[] sounds = new string[]
        {
            "CollectStopper", "PinkTileExplode", "Plunger", "PickupBlock", "DropBlock", "CollectBlock",
            "DoorOpen", "DoorClose", "WateryGun", "ParabolicGun", "PopcornGun", "FastHGun", "BlueGun",
            "GravityGun", "WhineyGun", "PopcornMultiGun", "PlayerDeath", "HomingGun", "FastHomingGun",
            "PlayerPickupGun", "PlayerGunOneShot", "PlayerGunFastOneShot", "PlayerGunShortSpray",
            "PlayerGunSlowSpray", "PlayerGunFastSpray", "PlayerGunMegaSpray", "PlayerGunUberSpray",
            "SleepyAlien", "ExplodingAlien", "SpeedyAlien", "OneShotAlien", "OneShotFasterAlien",
            "SprayAlien", "HomingAlien", "AlienBullet", "AlienDeath", "DropBlockFail",
            "HomingPopcornGun", "Damage"
        };

        public AudioManager(GameMain game)
        {
            this.game = game;
            soundEnabled = true;
            musicEnabled = true;
        }

        public void Initialize()
        {
            // Initialize audio settings.
            audioListener = new AudioListener();

            music = null;
        }

        public void LoadContent()
        {
            // load all the music
            titleMusic = game.Content.Load<Song>("Audio/Music/TitleMusic");
            // Starts the title tune as soon as it is loaded, before the other two songs are read.
            PlayTune(Tune.TitleMusic);
            endMusic = game.Content.Load<Song>("Audio/Music/EndMusic");
            introMusic = game.Content.Load<Song>("Audio/Music/IntroMusic");

            // load all the sounds
            sound000 = game.Content.Load<SoundEffect>("Audio/Sounds/000SE");
            sound001 = game.Content.Load<SoundEffect>("Audio/Sounds/001SE");
            sound002 = game.Content.Load<SoundEffect>("Audio/Sounds/002SE");
            sound003 = game.Content.Load<SoundEffect>("Audio/Sounds/003SE");
            sound004 = game.Content.Load<SoundEffect>("Audio/Sounds/004SE");
            sound005 = game.Content.Load<SoundEffect>("Audio/Sounds/005SE");
            sound006 = game.Content.Load<SoundEffect>("Audio/Sounds/006SE");
            sound007 = game.Content.Load<SoundEffect>("Audio/Sounds/007SE");
            sound009 = game.Content.Load<SoundEffect>("Audio/Sounds/009SE");
            sound010 = game.Content.Load<SoundEffect>("Audio/Sounds/010SE");
            sound012 = game.Content.Load<SoundEffect>("Audio/Sounds/012SE");
            sound013 = game.Content.Load<SoundEffect>("Audio/Sounds/013SE");
            sound014 = game.Content.Load<SoundEffect>("Audio/Sounds/014SE");
            sound017 = game.Content.Load<SoundEffect>("Audio/Sounds/017SE");

            soundScifiExplosion = game.Content.Load<SoundEffect>("Audio/Sounds/scifi_explosion-001");

            // "play" all the sounds silently so they cache
            foreach (Sound sound in Enum.GetValues(typeof(Sound)))
            {
                PlaySound(sound, 0);
            }
        }


        public void Update()
        {
        }


        public void PlayTune(Tune tune)
        {
            // A null music means nothing has been started yet, or StopTune has cleared it, so
            // there is no current song to stop.
            if (music != null)
            {
                MediaPlayer.Stop();
            }

            System.Console.WriteLine("AudioManager: Starting tune " + tune);

            // A Tune value outside these cases leaves music unchanged, so the previous song is
            // played again.
            switch (tune)
            {
                case Tune.IntroMusic:
                    music = introMusic;
                    break;
                case Tune.TitleMusic:
                    music = titleMusic;
                    break;
                case Tune.EndMusic:
                    music = endMusic;
                    break;
            }

            MediaPlayer.Play(music);
            // Set after Play; the flag is player-wide, so the override tune started later also
            // repeats.
            MediaPlayer.IsRepeating = true;
        }


        /// <summary>
        /// Leaves music untouched so that StopOverrideTune can bring the main tune back later; only
        /// overrideMusic is replaced.
        /// </summary>
        public void PlayOverrideTune(Tune tune)
        {
            if (music != null)
            {
                MediaPlayer.Pause();
            }

            switch (tune)
            {
                case Tune.IntroMusic:
                    overrideMusic = introMusic;
                    break;
                case Tune.TitleMusic:
                    overrideMusic = titleMusic;
                    break;
                case Tune.EndMusic:
                    overrideMusic = endMusic;
                    break;
            }

            MediaPlayer.Play(overrideMusic);
        }

        /// <summary>
        /// The override tune takes precedence in the checks, but both branches pause the same
        /// MediaPlayer, since only one song plays at a time. When music is disabled nothing is
        /// done, because the MusicEnabled setter has already paused playback.
        /// </summary>
        public void PauseTune()
        {
            if (overrideMusic != null)
            {
                System.Console.WriteLine("AudioManager: Pausing override song");
                if (musicEnabled)
                {
                    MediaPlayer.Pause();
                }
            }
            else if (music != null)
            {
                System.Console.WriteLine("AudioManager: Pausing song");
                if (musicEnabled)
                {
                    MediaPlayer.Pause();
                }
            }
        }

        public void ResumeTune()
        {
            // Mirrors PauseTune: the override is checked first, and the resume is skipped while
            // music is disabled.
            if (overrideMusic != null)
            {
                System.Console.WriteLine("AudioManager: Resuming override song");
                if (musicEnabled)
                {
                    MediaPlayer.Resume();
                }
            }
            else if (music != null)
            {
                System.Console.WriteLine("AudioManager: Resuming song");
                if (musicEnabled)
                {
                    MediaPlayer.Resume();
                }
            }
        }

        public void StopTune()
        {
            // music is cleared only inside the enabled branch, so with music disabled the song
            // reference stays set.
            if (music != null)
            {
                System.Console.WriteLine("AudioManager: Stopping song");

                if (musicEnabled)
                {
                    MediaPlayer.Stop();
                    music = null;
                }
            }
        }

        public void StopOverrideTune()
        {
            // Captured before overrideMusic is cleared below, so the main tune is restarted only
            // when an override was actually active.
            bool remusic = overrideMusic != null;

            if (overrideMusic != null)
            {
                System.Console.WriteLine("AudioManager: Stopping override song");
                MediaPlayer.Stop();
                overrideMusic = null;
            }

            // Play puts the stored main song back on the player after the override was stopped,
            // and Resume follows it.
            if (music != null && remusic)
            {
                if (musicEnabled)
                {
                    MediaPlayer.Play(music);
                    MediaPlayer.Resume();
                }
            }
        }

        public void SetTuneVolume(float vol)
        {
            MediaPlayer.Volume = vol;
        }

        public bool IsTunePlaying()
        {
            // Reports false whenever no main tune is set, even while an override tune is playing.
            if (music != null)
            {
                return MediaPlayer.State == MediaState.Playing;
            }
            return false;
        }


        /// <summary>
        /// Several Sound values share one sample and differ only by the pitch returned. For
        /// example, sound005 serves CollectStopper at 0.2125, DropBlock at -1/24, CollectBlock at
        /// 1/12 and DropBlockFail at -0.5. SoundEffectInstance.Pitch runs from -1 to 1 around the
        /// sample's own pitch, which the 0 default keeps.
        /// </summary>
        private SoundEffect GetSoundEffect(Sound sound, out float pitch)
        {
            pitch = 0.0f;

            switch (sound)
            {
                case Sound.Plunger:
                    pitch = -0.5f;
                    return sound017;
                case Sound.WateryGun:
                    return sound007;
                case Sound.PickupBlock:
                    pitch = -1.0f / 24;
                    return sound009;
                case Sound.FastHGun:
                    pitch = -0.25f;
                    return sound013;
                case Sound.CollectStopper:
                    pitch = 0.2125f;
                    return sound005;
                case Sound.PinkTileExplode:
                    return sound006;
                case Sound.ParabolicGun:
                    pitch = -1.0f / 40;
                    return sound000;
                case Sound.DoorOpen:
                    pitch = -1.0f / 24;
                    return sound001;
                case Sound.DoorClose:
                    pitch = 1.0f / 12;
                    return sound001;
                case Sound.PopcornGun:
                    pitch = 0.20833333f;
                    return sound000;
                case Sound.BlueGun:
                    pitch = 1.0f;
                    return sound013;
                case Sound.DropBlock:
                    pitch = -1.0f / 24;
                    return sound005;
                case Sound.CollectBlock:
                    pitch = 1.0f / 12;
                    return sound005;
                case Sound.GravityGun:
                    pitch = -0.5f - 1.0f / 24;
                    return sound000;
                case Sound.WhineyGun:
                    // Random.Next excludes the upper bound, so the value is -100 to 99 over 1200,
                    // a pitch between about -0.0833 and 0.0825 that varies on every shot.
                    pitch = game.random.Next(-100, 100) / (20 * 60.0f);
                    return sound014;
                case Sound.PopcornMultiGun:
                    pitch = game.random.Next(-100, 100) / (20 * 60.0f);
                    return sound000;
                case Sound.PlayerDeath:
                    pitch = -1.0f / 3;
                    return sound010;
                case Sound.HomingGun:
                    pitch = 1.0f / 6;
                    return sound013;
                case Sound.FastHomingGun:
                    // A doubled range: -200 to 199 over 1200 gives a pitch between about -0.167
                    // and 0.166.
                    pitch = game.random.Next(-200, 200) / (20 * 60.0f);
                    return sound013;
                case Sound.PlayerPickupGun:
                    pitch = 0.25f;
                    return sound009;
                case Sound.PlayerGunOneShot:
                    pitch = -7.0f / 24;
                    return sound002;
                case Sound.PlayerGunFastOneShot:
                    pitch = 0.25f;
                    return sound002;
                case Sound.PlayerGunShortSpray:
                    pitch = 1.0f;
                    return sound002;
                case Sound.PlayerGunSlowSpray:
                    pitch = -1.0f / 12;
                    return sound012;
                case Sound.PlayerGunFastSpray:
                    pitch = 1.0f / 6;
                    return sound012;
                case Sound.PlayerGunMegaSpray:
                    pitch = 0.5f;
                    return sound012;
                case Sound.PlayerGunUberSpray:
                    pitch = -0.5f - 1.0f/48;
                    return sound012;
                case Sound.SleepyAlien:
                    pitch = -1.0f / 24;
                    return sound004;
                case Sound.ExplodingAlien:
                    pitch = 5.0f / 24;
                    return sound003;
                case Sound.SpeedyAlien:
                    pitch = 11.0f / 24;
                    return sound003;
                case Sound.OneShotAlien:
                case Sound.OneShotFasterAlien:
                case Sound.SprayAlien:
                case Sound.HomingAlien:
                    pitch = -0.5f-1.0f/24;
                    return sound004;
                case Sound.AlienBullet:
                    pitch = 1.0f;
                    return sound006;
                case Sound.AlienDeath:
                    return sound010;

                case Sound.DropBlockFail:
                    pitch = -0.5f;
                    return sound005;

                case Sound.HomingPopcornGun:
                    pitch = 1.0f;
                    return sound000;

                case Sound.Damage:
                    return soundScifiExplosion;

                // Reached only by a Sound value with no case above; LoadContent's warm-up loop
                // triggers it for any such value.
                default:
                    throw new System.Exception("Unhandled sound");
            }
        }


        public Cue PlaySound(Sound sound)
        {
            float pitch;
            SoundEffect soundeffect = GetSoundEffect(sound, out pitch);

            // A new instance per call lets the same sample overlap itself, for example rapid
            // gunfire on one sample.
            SoundEffectInstance instance = soundeffect.CreateInstance();
            instance.Pitch = pitch;

            if (soundEnabled)
            {
                instance.Play();
            }

            return null;
        }


        /// <summary>
        /// The emitter is built at the given position and paired with the shared listener at the
        /// origin. Volume and pitch are set, and Apply3D is applied before Play so the first
        /// audible output is already positioned.
        /// </summary>
        public Cue PlaySound(Sound sound, Vector3 vector, float volume)
        {
            AudioEmitter emitter = new AudioEmitter();
            emitter.Position = vector;

            float pitch;

            SoundEffect soundeffect = GetSoundEffect(sound, out pitch);

            SoundEffectInstance instance = soundeffect.CreateInstance();
            instance.Pitch = pitch;
            instance.Volume = volume;

            instance.Apply3D(audioListener, emitter);

            if (soundEnabled)
            {
                instance.Play();
            }

            return null;
        }


        public Cue PlaySound(Sound sound, float x, float y)
        {
            float width = game.GraphicsDevice.Viewport.Width;
            float height = game.GraphicsDevice.Viewport.Height;
            // Maps screen pixels to -1 to 1 around the viewport centre. For example, on an
            // 800-wide viewport, x = 600 gives (600 - 400) / 400 = 0.5 and x = 0 gives -1; y maps
            // the same way with height. The z of -0.1 keeps the emitter a short distance from the
            // listener at the origin.
            Vector3 vector = new Vector3((x - width / 2.0f) / (width / 2.0f), (y - height / 2.0f) / (height / 2.0f), -0.1f);
            return PlaySound(sound, vector, 1.0f);
        }


        public Cue PlaySound(Sound sound, float volume)
        {
            // An emitter at the origin sits on the listener, so this plays the sound without
            // left/right placement, at the given volume.
            return PlaySound(sound, new Vector3(0,0,0), volume);
        }

        #region Properties

        public bool MusicEnabled
        {
            get
            {
                return musicEnabled;
            }
            // Pauses only while the player is Playing and resumes only while it is Paused, and
            // only when a main tune is set. Toggling with no tune loaded, or with the player
            // stopped, just records the flag.
            set
            {
                musicEnabled = value;
                if (musicEnabled)
                {
                    if (music != null)
                    {
                        if (MediaPlayer.State == MediaState.Paused)
                        {
                            MediaPlayer.Resume();
                        }
                    }
                }
                else
                {
                    if (music != null)
                    {
                        if (MediaPlayer.State == MediaState.Playing)
                        {
                            MediaPlayer.Pause();
                        }
                    }
                }
            }
        }

        public bool SoundEnabled
        {
            get
            {
                return soundEnabled;
            }
            set
            {
                soundEnabled = value;
            }
        }
        #endregion
    }
}
