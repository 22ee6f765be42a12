/*
 * Sets a named public property on a target object when run, resolving a string target or value
 * through Ref first and falling back to the string itself.
 */
using System;
using System.Reflection;

using WelteRio.Player.Platform;


namespace WelteRio.Player.Model.Configuration
{
    public sealed class Assign : Action
    {

        #region Properties
        public object Value { get; set; }

        public object Target { get; set; }

        public string Property { get; set; }
        #endregion

        internal override bool Init()
        {
            return true;
        }

        internal override void Execute(ActionContext context)
        {
            // Without a target or a property name nothing happens, and Result is left unchanged.
            if (Target == null || string.IsNullOrEmpty(Property))
                return;

            if (!context.Simulate)
            {
                // Resolve target & value
                var value = Value is string ? Ref.Resolve<object>((string)Value) ?? Value : Value;

                var target = Target is string ? Ref.Resolve<object>((string)Target) ?? Target : Target;

                // Set value
                BindingFlags bFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;
                PropertyInfo p = target.GetType().GetProperty(Property, bFlags);
                if (p == null)
                    return;

                // Converts only when the types differ: a string "5" for an int property becomes 5
                // through Convert.ChangeType, while a null value is assigned as it is.
                if (value != null && !p.PropertyType.IsAssignableFrom(value.GetType()))
                    value = Convert.ChangeType(value, p.PropertyType, null);

                p.SetValue(target, value, null);
            }
            // Set even when simulating, so a dry run reports the action as active without changing
            // anything.
            context.Result = ActionEventResult.ActiveAction;
        }
    }
}
