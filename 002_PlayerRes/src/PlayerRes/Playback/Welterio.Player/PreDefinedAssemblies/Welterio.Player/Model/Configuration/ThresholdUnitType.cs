namespace WelteRio.Player.Model.Configuration
{
    public enum ThresholdUnitType
    {
        Percents,
        Pixels
    }
}
