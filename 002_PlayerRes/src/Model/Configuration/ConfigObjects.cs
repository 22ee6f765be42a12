/*
 * Holds an ad's configuration objects and finishes their setup after XAML loading. Actions
 * registered through RegisterForDeferredInit go into one static list shared by every instance.
 * Init runs each of them and keeps only those whose Init returns false, so they are retried on the
 * next call. InitSlideshows visits each Storyboard in the collection, points its timelines at
 * objects resolved by target name, and swaps key frame values that resolve to an AdItem for
 * numbered AdSlide wrappers.
 */
namespace WelteRio.Player.Model.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Animation;
    using WelteRio.Player.Platform;

    public sealed class ConfigObjects : XamlCollection<DependencyObject>
    {

        public static void RegisterForDeferredInit(Action action)
        {
            _deferredInitList.Add(action);
        }

        private static List<Action> _deferredInitList = new List<Action>();

        private static void ResolveTimelineTargets(Storyboard storyBoard)
        {
            foreach (Timeline timeline in storyBoard.Children)
            {
                var targetName = Storyboard.GetTargetName(timeline);

                if (!string.IsNullOrEmpty(targetName))
                {
                    Storyboard.SetTarget(timeline, Ref.Resolve<DependencyObject>(targetName));
                }

                if (timeline is ObjectAnimationUsingKeyFrames)
                {
                    int i = 0;
                    // The index counts only frames that resolve to an AdItem: values [A, x, B],
                    // where A and B are items, give slides 0 and 1, and x stays unchanged.
                    foreach (ObjectKeyFrame keyFrame in (timeline as ObjectAnimationUsingKeyFrames).KeyFrames)
                    {
                        var adItem = Ref.Resolve<AdItem>(keyFrame.Value);
                        if (adItem != null)
                        {
                            keyFrame.Value = new AdSlide
                                                 {
                                                     Index = i++,
                                                     AdItem = adItem
                                                 };
                        }
                    }
                }
            }
        }

        public void Init()
        {
            var deferredList = new List<Action>();
            foreach (var action in _deferredInitList)
            {
                if (!action.Init())
                {
                    deferredList.Add(action);
                }
            }
            _deferredInitList = deferredList;
        }

        public void InitSlideshows()
        {
            foreach (DependencyObject item in this)
            {
                if (item is Storyboard)
                {
                    ResolveTimelineTargets(item as Storyboard);
                }
            }
        }


    }
}
