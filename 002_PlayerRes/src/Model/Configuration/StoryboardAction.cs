/*
 * Choices read by ControlStoryboard: begin or stop its storyboard.
 */
using System.Windows;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
    public enum StoryboardAction
    {
        Start,
        Stop
    }
}
