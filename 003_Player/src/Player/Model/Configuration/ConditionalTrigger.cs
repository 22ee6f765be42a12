/*
 * Gates a decorated action behind a Condition evaluated against Arg and the context; a failed
 * check marks the context result InactiveAction.
 */
namespace WelteRio.Player.Model.Configuration
{
	#region ConditionalTrigger

	public sealed class ConditionalTrigger : ActionDecorator
	{
		public Condition Condition { get; set; }
		
		public ConfigObject Arg { get; set; }
		
		internal override void Execute( ActionContext context )
		{
			// With no Condition the method returns without running the action or touching
			// context.Result.
			if( Condition == null )	return;
			// evaluate condition and execute action
			if( Condition.Evaluate( Arg, context ) )
			{
				base.Execute( context );
			}
			else
			{
				context.Result = ActionEventResult.InactiveAction;
			}
		}
	}
	
	#endregion
}
