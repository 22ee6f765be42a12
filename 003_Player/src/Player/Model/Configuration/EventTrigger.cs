/*
 * Binds a decorated action to a named event on a source object. Init resolves a string Source
 * through Ref, returning false while it cannot be resolved so ConfigObjects retries it later. It
 * then attaches OnEvent by reflection, and each firing runs Execute with a fresh ActionContext.
 */
using System.Windows;
using System.Windows.Markup;
using System.Reflection;
using System.Windows.Threading;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
	#region EventTrigger

	public sealed class EventTrigger : ActionDecorator
	{
		public string EventName { get; set; }

		[ValueSerializer( typeof( ReferenceSerializer ) )]
		public object Source { get; set; }

		internal override bool Init()
		{
			var source = Source is string ? Ref.Resolve<object>(Source as string) : Source;
			if( source == null )
			{
				return false;
			}
			// no explicit event is specified
			if( string.IsNullOrEmpty( EventName ) )
			{
				// Source is left as the original string here, since the replacement below is
				// skipped.
				return true;
			}
			// resolve string reference
			Source = source;
			// locate event
			var sourceType = source.GetType();
			// Looks up a public event by name; an unknown name attaches nothing but still reports
			// success.
			var eventInfo = sourceType.GetEvent( EventName );
			// attach event handler
			if( eventInfo != null )
			{
				// AddEventHandler throws if the event's delegate type is not compatible with
				// RoutedEventHandler.
				eventInfo.AddEventHandler( source, new RoutedEventHandler( OnEvent ) );
			}
			return true;
		}
		
		private void OnEvent( object sender, RoutedEventArgs args )
		{
			// Events raised with null arguments, as TimerService does, get a new ActionEventArgs.
			var actionEventArgs = args is ActionEventArgs ? args as ActionEventArgs : new ActionEventArgs();
			Execute( new ActionContext( actionEventArgs ) );
		}
	}

	#endregion
}
