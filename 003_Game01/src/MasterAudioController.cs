/*
 * Builds the game's named audio handles in one place. Music and long voice lines are Music
 * wrappers that keep a controllable cue, while short effects and voice clips are Sound wrappers
 * that fire a cue and forget it. Apart from the three button sounds, which are loaded as
 * SoundEffect assets into inherited fields, the constructor only records cue names, so no cue
 * exists until play is called. Numbered effect families are held in lists filled in index order,
 * and callers pick from them by position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Game_01
{
    public class MasterAudioController : TeltaNex.Core.GameAudioController
    {
        public Music Music_Menus;
        public Music Music_Gameplay_01;
        public Music Music_BonusMode;
        public Music Music_AdvertMenu;
        public Music Music_Intro;
        public Music Music_Anthem;

        public Sound Voc_Orbyx;
        public Music Voc_Intro;
        public List<Music> Voc_Story;
        public Sound Voc_Excellent;
        public Sound Voc_Wonderful;
        public Sound Voc_BadLuck;
        public Sound Voc_TryAgain;

        public Sound Sfx_LaunchBall;
        public Sound Sfx_PopBubble;
        public Sound Sfx_HitBumper;
        public Sound Sfx_HitBlackPeg;
        public Sound Sfx_HitPaddle;
        public Sound Sfx_RevivePeg;
        public Sound Sfx_ZoomCameraA;
        public Sound Sfx_ZoomCameraB;
        public Sound Sfx_GameplayMessage_Good;
        public Sound Sfx_GameplayMessage_Normal;
        public Sound Sfx_GameplayMessage_Bad;
        public Sound Sfx_ApproachFinalPeg;
        public Sound Sfx_UpdateMultiplier;
        public Sound Sfx_Magic_Explosion;
        public Sound Sfx_Teleport;
        public Sound Sfx_HitMagicBumper;
        public Sound Sfx_PresentMagicBumpers;
        public Sound Sfx_MagicSpell;
        public Sound Sfx_HitOrb;
        public List<Sound> Sfx_HitPeg;
        public List<Sound> Sfx_HitYellowPeg;
        public List<Sound> Sfx_HitMagicLetters;

        public MasterAudioController() :
            base()
        {
            // Each Music holds just its cue name here; the sound bank is first asked for the cue
            // on play.
            Music_Menus = new Music("hellbound");
            Music_Gameplay_01 = new Music("suffocation");
            Music_BonusMode = new Music("dnb_01");
            Music_AdvertMenu = new Music("dub_01");
            Music_Intro = new Music("events_unfold");
            Music_Anthem = new Music("orbyx_anthem");

            // These three fields belong to the base controller and are loaded through the content
            // manager as SoundEffect assets rather than as sound bank cues.
            Sfx_Button_LButtonPressed  = TeltaNex.Core.Globals.CurrentContentManager.Load<SoundEffect>("SoundEffects/click_pressed");
            Sfx_Button_LButtonReleased = TeltaNex.Core.Globals.CurrentContentManager.Load<SoundEffect>("SoundEffects/click_released");
            Sfx_Button_MouseHoverBegin = TeltaNex.Core.Globals.CurrentContentManager.Load<SoundEffect>("SoundEffects/hover_start");

            Voc_Orbyx = new Sound("voc_orbyx_2");
            Voc_Intro = new Music("voc_intro");
            // Indexes 0 to 3 hold storyline parts 0 to 3 in order.
            Voc_Story = new List<Music>();
            Voc_Story.Add(new Music("voc_storyline_0"));
            Voc_Story.Add(new Music("voc_storyline_1"));
            Voc_Story.Add(new Music("voc_storyline_2"));
            Voc_Story.Add(new Music("voc_storyline_3"));
            Voc_Excellent = new Sound("voc_excellent");
            Voc_Wonderful = new Sound("voc_wonderful");
            Voc_BadLuck   = new Sound("voc_bad_luck");
            Voc_TryAgain  = new Sound("voc_try_again");

            Sfx_LaunchBall = new Sound("shoot_ball");
            Sfx_PopBubble = new Sound("bubble_pop");
            Sfx_HitBumper = new Sound("Rave Stab 40");
            Sfx_HitBlackPeg = new Sound("evilaugh");
            Sfx_HitPaddle = new Sound("paddle_hit");
            Sfx_RevivePeg = new Sound("OrchPluck_C4");
            Sfx_ZoomCameraA = new Sound("buildup");
            Sfx_ZoomCameraB = new Sound("bonk");
            Sfx_GameplayMessage_Good = new Sound("Harp1");
            Sfx_GameplayMessage_Normal = new Sound("game_message_in");
            Sfx_GameplayMessage_Bad = new Sound("game_message_in");
            Sfx_ApproachFinalPeg = new Sound("heartbeat");
            Sfx_UpdateMultiplier = new Sound("medallion_hit");
            Sfx_Magic_Explosion = new Sound("magic_explosion");
            Sfx_Teleport = new Sound("teleport");
            Sfx_HitMagicBumper = new Sound("hit_jelly");
            Sfx_PresentMagicBumpers = new Sound("jelly_appear");
            Sfx_MagicSpell = new Sound("magic_spell");
            Sfx_HitOrb = new Sound("orb_clang");

            Sfx_HitPeg = new List<Sound>();
            // Index i-1 holds the cue named by i in two digits, e.g. index 6 is "07", and the list
            // ends with "35" at index 34.
            for (int i = 1; i <= 35; i++)
            {
                Sfx_HitPeg.Add(new Sound(i.ToString("00")));
            }

            Sfx_HitYellowPeg = new List<Sound>();
            for (int i = 1; i <= 35; i++)
            {
                // Same 35-entry layout with a "y" prefix, so index 0 is "y01".
                Sfx_HitYellowPeg.Add(new Sound("y" + i.ToString("00")));
            }

            Sfx_HitMagicLetters = new List<Sound>();
            for (int i = 1; i <= 4; i++)
            {
                // The single-digit format gives magic_letter_1 to magic_letter_4 at indexes 0 to
                // 3.
                Sfx_HitMagicLetters.Add(new Sound("magic_letter_" + i.ToString("0")));
            }
        }
        
        //=================================================================

        public class Music
        {
            private String iSoundName = null;
            /// <summary>
            /// Null when no cue is held; a non-null cue is owned here and is disposed by stop.
            /// </summary>
            private Cue iCue = null;

            public Music(String aName)
            {
                iSoundName = aName;
            }

            public void play()
            {
                // The cue is created lazily on the first play, and again after stop() has dropped
                // it; a cue that has finished by itself is dropped first, as a cue plays only once.
                if (iCue != null && !iCue.IsPlaying && !iCue.IsPaused)
                {
                    stop();
                }
                if (iCue == null)
                { //Create the cue:
                    iCue = TeltaNex.Core.Globals.SoundBank.GetCue(iSoundName);
                }
                else if (iCue.IsPaused == true)
                { //Resume the cue:
                    iCue.Resume();
                }

                // Reached either with a freshly fetched cue that is not yet playing, which Play
                // then starts, or with a cue that is already playing or was just resumed, so
                // calling play on running music does nothing.
                if (iCue.IsPlaying == true)
                    return;

                iCue.Play();
            }

            public void stop()
            {
                if (iCue == null)
                    return;

                if (iCue.IsPlaying == true || iCue.IsPaused == true)
                { //Stop the cue
                    // A cue that is neither playing nor paused skips Stop but is still disposed
                    // below.
                    iCue.Stop(AudioStopOptions.Immediate);
                }

                iCue.Dispose();
                // Dropping the reference makes the next play fetch a new cue, so the music
                // restarts from the beginning.
                iCue = null;
            }

            public void pause()
            {
                if (iCue == null)
                    return;

                // Pausing keeps the cue, so a later play or resume continues from the same point;
                // a missing cue, or one that is not playing, is left as it is.
                if (iCue.IsPlaying == true)
                { //Pause the cue:
                    iCue.Pause();
                }
            }

            public void resume()
            {
                // Delegates to play, so resuming music that was stopped or never started begins it
                // from the start.
                play();
            }

            public void setVolume(float aVolume)
            {
            }
        }

        //=================================================================

        public class Sound
        {
            private string iName;

            public Sound(String aName)
            {
                iName = aName;
            }

            public void play()
            {
                // No cue handle is kept, so each call starts a separate playback that this class
                // cannot stop or pause.
                TeltaNex.Core.Globals.SoundBank.PlayCue(iName);
            }
        }
    }
}
