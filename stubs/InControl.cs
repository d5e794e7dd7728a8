// Stand-in for InControl (input): the host's part sets what each action reads this frame.
namespace InControl
{
    public class PlayerAction
    {
        public float Value;
        public bool WasPressed;
    }

    public class InputDevice { }
}
