/*
 * Action that, when not simulating, sets a named public instance property on a target object
 * through reflection. A string Value or Target is first looked up through Ref.Resolve, and the raw
 * string is kept when the lookup yields null. The value is passed through Convert.ChangeType when
 * its type does not fit the property.
 */
using System;
using System.Reflection;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
  public sealed class Assign : Action
  {
    public object Value { get; set; }
    public object Target { get; set; }
    public string Property { get; set; }

    internal override bool Init()
    {
      return true;
    }

    internal override void Execute(ActionContext context)
    {
      if (Target == null || String.IsNullOrEmpty(Property))
      {
        return;
      }

      if (!context.Simulate)
      {
        object value = Value;
        if (value is string)
        {
          value = Ref.Resolve<object>(value as string) ?? Value;
        }

        object target = Target;
        if (target is string)
        {
          target = Ref.Resolve<object>(target as string) ?? Target;
        }

        BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;
        PropertyInfo propertyInfo = target.GetType().GetProperty(Property, flags);
        if (propertyInfo == null)
        {
          return;
        }

        if (value != null && !propertyInfo.PropertyType.IsAssignableFrom(value.GetType()))
        {
          value = Convert.ChangeType(value, propertyInfo.PropertyType, null);
        }

        propertyInfo.SetValue(target, value, null);
      }
      // This line runs in simulation too, so a simulated run reports the action as active. The
      // early returns for a missing target, property name or property leave Result untouched.
      context.Result = ActionEventResult.ActiveAction;
    }
  }
}
