/*
 * Builds configurable actions as a tree: decorators hold one Child and pass Init and Execute on to
 * it. EventTrigger hooks a named event on its source during Init and runs its child each time the
 * event fires. ConditionalTrigger runs its child only when its Condition holds for Arg.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace WelteRio.Player.Model.Configuration
{
    public abstract class Action : ConfigObject
    {
        protected Action()
        {
            // Each action is registered for deferred initialization from its constructor, before
            // any object-initializer properties are assigned.
            ConfigObjects.RegisterForDeferredInit(this);
        }

        internal abstract bool Init();

        internal abstract void Execute(ActionContext context);
    }

    [ContentProperty("Child")]
    public abstract class ActionDecorator : Action
    {
        [Platform.DesignerSerializationVisibility(Platform.DesignerSerializationVisibility.Content)]
        public Action Child { get; set; }

        internal override bool Init()
        {
            return (Child == null) || Child.Init();
        }

        internal override void Execute(ActionContext context)
        {
            if (Child != null)
                Child.Execute(context);
        }
    }
    
    public sealed class EventTrigger : ActionDecorator
    {
        public string EventName { get; set; }

        public object Source { get; set; }

        internal override bool Init()
        {
            // A string Source is treated as a name and resolved through Platform.Ref; if that
            // gives null, Init returns false and nothing is attached.
            var source = (Source is string) ? (Platform.Ref.Resolve<object>(Source as string)) : Source;
            if (source == null) return false;

            if (string.IsNullOrEmpty(EventName)) return true;

            Source = source;
            var ev = source.GetType().GetEvent(EventName);

            // If no public event has this name, nothing is attached and Init still reports
            // success.
            if (ev != null) ev.AddEventHandler(source, new RoutedEventHandler(OnEvent));
            return true;
        }

        private void OnEvent(object sender, RoutedEventArgs args)
        {
            // Arguments that are already ActionEventArgs are passed through unchanged; any other
            // routed args are replaced by a default instance.
            var actionArgs = (args is ActionEventArgs) ? args as ActionEventArgs : new ActionEventArgs();
            Execute(new ActionContext(actionArgs));
        }
    }

    public sealed class ConditionalTrigger : ActionDecorator
    {
        public Condition Condition { get; set; }

        public ConfigObject Arg { get; set; }

        internal override void Execute(ActionContext context)
        {
            // With no Condition, nothing runs and Result is left as it was; a false condition
            // skips the child and sets Result to InactiveAction.
            if (Condition != null)
            {
                if (Condition.Evaluate(Arg, context))
                    base.Execute(context);
                else
                    context.Result = ActionEventResult.InactiveAction;
            }
        }
    }
}
