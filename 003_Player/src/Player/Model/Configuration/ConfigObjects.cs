using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
	#region ConfigObject extension

	/// <summary>
	/// Keeps a static queue of actions whose Init must succeed before they are dropped, and links
	/// storyboards in the collection to named objects. Init retries each queued action and keeps
	/// only those still returning false, so repeated calls resolve references as they become
	/// available. InitSlideshows resolves Storyboard target names and turns key frame values into
	/// AdSlide entries.
	/// </summary>
	public sealed class ConfigObjects : XamlCollection<DependencyObject>
	{
		/// <summary>
		/// Static, so the queue is shared by every instance, and any collection's Init call retries
		/// actions registered from anywhere.
		/// </summary>
		private static List<Action> _deferredInitList = new List<Action>();

		public static void RegisterForDeferredInit( Action action )
		{
			_deferredInitList.Add( action );
		}

		private static void ResolveTimelineTargets( Storyboard storyBoard )
		{
			foreach (Timeline timeline in storyBoard.Children )
			{
				var targetName = Storyboard.GetTargetName( timeline );
				if( !string.IsNullOrEmpty( targetName ) )
				{
					Storyboard.SetTarget( timeline, Ref.Resolve<DependencyObject>( targetName ) );
				}
				// resolve object animation key frame references
				if( timeline is ObjectAnimationUsingKeyFrames )
				{
					// Counts only frames that resolve to an AdItem, so frames [A, x, B] where x
					// does not resolve yield slides with indices 0 and 1.
					var index = 0;
					foreach( ObjectKeyFrame keyFrame in ( timeline as ObjectAnimationUsingKeyFrames ).KeyFrames )
					{
						var item = Ref.Resolve<AdItem>( keyFrame.Value );
						if( item != null )
						{
							keyFrame.Value = new AdSlide { Index = index++, AdItem = item };
						}
					}
				}
			}
		}

		public void Init()
		{
			// resolve deferred dependencies
			var remainingList = new List<Action>();
			foreach (var action in _deferredInitList)
			{
				// action not resolved
				if( !action.Init() )
				{
					// An action whose Init returns false stays queued for the next Init call;
					// actions returning true are dropped and never retried.
					remainingList.Add( action );
				}
			}
			// remove resolved actions from list
			_deferredInitList = remainingList;
		}

		public void InitSlideshows()
		{
			// Items that are not Storyboards are skipped.
			foreach( var obj in this )
			{
				if( obj is Storyboard )
				{
					ResolveTimelineTargets( obj as Storyboard );
				}
			}
		}
	}
	
	#endregion
}
