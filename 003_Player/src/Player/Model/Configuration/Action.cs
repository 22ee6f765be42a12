/*
 * Base types for configured actions. Each action queues itself for deferred initialization when it
 * is constructed. Groups run all their children in order, and decorators forward to at most one
 * child.
 */
using System.ComponentModel;
using System.Windows.Markup;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
  public abstract class Action : ConfigObject
  {
    protected Action()
    {
      // Registration happens in the base constructor, so every subclass instance is queued before
      // any of its properties are set. This includes instances created by the XAML reader.
      ConfigObjects.RegisterForDeferredInit(this);
    }

    internal abstract bool Init();
    internal abstract void Execute(ActionContext context);
  }

  [ContentProperty("Children")]
  public class ActionsGroup : Action
  {
    public ActionsGroup()
    {
      Children = new XamlCollection<Action>();
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public XamlCollection<Action> Children { get; private set; }

    internal override bool Init()
    {
      return true;
    }

    internal override void Execute(ActionContext context)
    {
      foreach (var action in Children)
      {
        action.Execute(context);
      }
    }
  }


  [ContentProperty("Child")]
  public abstract class ActionDecorator : Action
  {
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Action Child { get; set; }

    internal override bool Init()
    {
      // A missing child counts as a successful initialization.
      return Child == null || Child.Init();
    }

    internal override void Execute(ActionContext context)
    {
      if (Child != null)
      {
        Child.Execute(context);
      }
    }
  }
}
