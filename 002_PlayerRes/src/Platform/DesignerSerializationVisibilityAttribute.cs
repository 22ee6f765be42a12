/*
 * Accepts a visibility value and keeps nothing, so the attribute can annotate members such as
 * ConditionsGroup.Children.
 */
using System;

namespace WelteRio.Player.Platform
{
    internal sealed class DesignerSerializationVisibilityAttribute : Attribute
    {
        public DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility visibility)
        {
        }
    }
}
