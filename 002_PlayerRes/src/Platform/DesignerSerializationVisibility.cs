/*
 * Internal enum with three values: Content, Hidden and Visible.
 */
namespace WelteRio.Player.Platform
{
    internal enum DesignerSerializationVisibility
    {
        Content,
        Hidden,
        Visible
    }
}
