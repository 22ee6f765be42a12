/*
 * Starts or stops a storyboard, given by reference in XAML, according to the Action value.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Animation;

using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{

    public sealed class ControlStoryboard : Action
    {

        public StoryboardAction Action { get; set; }

        [TypeConverter(typeof(ReferenceConverter<Storyboard>))]
        public Storyboard Storyboard { get; set; }

        internal override bool Init()
        {
            return true;
        }

        internal override void Execute(ActionContext context)
        {
            if(Storyboard == null)
                return;

            // Result is set before the simulate check so that a dry run still reports an active
            // action; with no storyboard nothing is reported.
            context.Result = ActionEventResult.ActiveAction;
            if (context.Simulate)
                return;

            switch (Action)
            {
                case StoryboardAction.Start:
                    Storyboard.Begin();
                    break;
                case StoryboardAction.Stop:
                    Storyboard.Stop();
                    break;
                default:
                    // Any value outside Start and Stop, such as an integer cast to the enum,
                    // throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
