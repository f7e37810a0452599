using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace TeltaNex.Core
{
    /// <summary>
    /// A derived mouse class which can be constructed with values
    /// </summary>
    public class SimpleMouseState
    {

        #region Attributes
        /// <summary>
        /// X position (camera relative position)
        /// </summary>
        public float X;

        /// <summary>
        /// Y position (camera relative position)
        /// </summary>
        public float Y;

        /// <summary>
        /// Left button state
        /// </summary>
        public ButtonState LeftButton;

        /// <summary>
        /// Right button state
        /// </summary>
        public ButtonState RightButton;

        /// <summary>
        /// MIddle button state
        /// </summary>
        public ButtonState MiddleButton;

        /// <summary>
        /// Down button state
        /// </summary>
        public ButtonState DPadDown;

        /// <summary>
        /// Up button state
        /// </summary>
        public ButtonState DPadUp;

        /// <summary>
        /// Right button state
        /// </summary>
        public ButtonState DPadRight;

        /// <summary>
        /// Left button state
        /// </summary>
        public ButtonState DPadLeft;

        /// <summary>
        /// Back button state
        /// </summary>
        public ButtonState BackButton;

        /// <summary>
        /// Start button state
        /// </summary>
        public ButtonState StartButton;

        /// <summary>
        /// Scratch values reused by fromMouseState to avoid allocating on each call.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 iVPPos = new Vector2();
        
        private GameWindowPosition iGWPos = new GameWindowPosition();
        #endregion


        #region Constructor

        /// <summary>
        /// Create an empty mouse state object
        /// </summary>
        public SimpleMouseState()
        {
            // Position -1,-1 and all buttons released mean no input has been seen yet.
            resetDefault();
        }

        #endregion


        #region Methods

        /// <summary>
        /// Copy from a SimpleMouseState on the right-hand-side
        /// </summary>
        /// <param name="aRHS">Right-hand-side SimpleMouseState</param>
        public void copy(SimpleMouseState aRHS)
        {
            // Copies inputs only; the scratch values are not shared between instances.
            X = aRHS.X;
            Y = aRHS.Y;
            LeftButton = aRHS.LeftButton;
            RightButton = aRHS.RightButton;
            MiddleButton = aRHS.MiddleButton;
            DPadDown = aRHS.DPadDown;
            DPadUp = aRHS.DPadUp;
            DPadRight = aRHS.DPadRight;
            DPadLeft = aRHS.DPadLeft;
            BackButton = aRHS.BackButton;
            StartButton = aRHS.StartButton;
        }

        public void resetDefault()
        {
            X = -1;
            Y = -1;
            LeftButton = ButtonState.Released;
            RightButton = ButtonState.Released;
            MiddleButton = ButtonState.Released;
            DPadDown = ButtonState.Released;
            DPadUp = ButtonState.Released;
            DPadRight = ButtonState.Released;
            DPadLeft = ButtonState.Released;
            BackButton = ButtonState.Released;
            StartButton = ButtonState.Released;
        }
        /// <summary>
        /// Initiallise from a MouseState object
        /// </summary>
        /// <param name="aMouseState">Reference mouse state</param>
        public void fromMouseState(MouseState aMouseState)
        {
           

            iVPPos.X = aMouseState.X;
            iVPPos.Y = aMouseState.Y;
            // The raw viewport position is converted to game window coordinates before it is
            // stored in X and Y.
            iGWPos.fromViewportPosition(iVPPos);
            X = iGWPos.X;
            Y = iGWPos.Y;
            
            LeftButton = aMouseState.LeftButton;
            RightButton = aMouseState.RightButton;
            // Only mouse buttons are taken; the D-pad, Back and Start values keep their previous
            // values.
            MiddleButton = aMouseState.MiddleButton;
            
        }
        #endregion


    }
}
