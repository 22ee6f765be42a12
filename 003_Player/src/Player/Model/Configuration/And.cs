/*
 * A logical AND over the child conditions. It stops at the first false child, and an empty group
 * yields true.
 */
namespace WelteRio.Player.Model.Configuration
{
  public sealed class And : ConditionsGroup
  {
    internal override bool Evaluate(object target, ActionContext context)
    {
      foreach (var condition in Children)
      {
        if (condition.Evaluate(target, context) == false)
        {
          return false;
        }
      }
      return true;
    }
  }
}
