/*
 * Kinds of user input told apart: mouse button versus mouse wheel.
 */
namespace WelteRio.Player.View
{
    public enum UserAction
    {
        MouseButton,
        MouseWheel
    }
}
