namespace WelteRio.Player.Model.Configuration
{
    public enum StoryboardAction
    {
        Start,
        Stop
    }
}
