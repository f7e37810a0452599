/*
 * Holds the four sound effects for push-button left-press, left-release, hover start and hover
 * end.
 */
using Microsoft.Xna.Framework.Audio;

namespace TeltaNex.Core
{
    public class GameAudioController
    {
        public SoundEffect Sfx_Button_LButtonPressed;
        public SoundEffect Sfx_Button_LButtonReleased;
        public SoundEffect Sfx_Button_MouseHoverBegin;
        public SoundEffect Sfx_Button_MouseHoverEnd;
    }
}
