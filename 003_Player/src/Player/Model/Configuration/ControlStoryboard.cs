/*
 * Starts or stops a referenced Storyboard when executed; Init returns true, so it never stays in
 * the deferred queue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace WelteRio.Player.Model.Configuration
{
	#region ControlStoryboard

	public sealed class ControlStoryboard : Action
	{
		/// <summary>
		/// The converter lets configuration name the storyboard instead of embedding it.
		/// </summary>
		[TypeConverter(typeof(Platform.ReferenceConverter<Storyboard>))]
		public Storyboard Storyboard { get; set; }

		public StoryboardAction Action { get; set; }
	
		internal override bool Init()
		{
			return true;
		}

		internal override void Execute(ActionContext context)
		{
			// A missing storyboard makes execution a no-op rather than an error.
			if (Storyboard == null)	return;

			switch( Action )
			{
			case StoryboardAction.Start:
				{
					Storyboard.Begin();
				}
				break;
			case StoryboardAction.Stop:
				{
					Storyboard.Stop();
				}
				break;
			default:
				// Reached only by enum values outside Start and Stop, such as an integer cast.
				throw new ArgumentOutOfRangeException();
			}
		}
	}

	#endregion
}
