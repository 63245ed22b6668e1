// Stand-in for the InControl input layer, which cannot be had here: actions whose state the host
// sets each frame, as a keyboard would.
namespace InControl
{
    public class PlayerAction
    {
        public bool IsPressed;
        public bool WasPressed;

        /// <summary>
        /// Sets whether the key is down this frame; WasPressed is true only on the frame it went down.
        /// </summary>
        public void Set(bool down)
        {
            WasPressed = down && !IsPressed;
            IsPressed = down;
        }
    }

    public class PlayerTwoAxisAction
    {
        public float X;
        public float Y;
    }
}
