namespace WelteRio.Player.Model.Configuration
{
    public enum ConstraintType
    {
        GreaterThan,
        LessThan,
        Equal
    }
}
