/*
 * Loads the sample ad markup through Ad.FromXaml and checks the built model: the message data, the
 * item list, objects registered under p:Ref.Key, an init parameter replacing a keyed URL, an
 * attached tooltip, and storyboard frame values that come back as AdSlide objects. A second test
 * alters the leading version comment and expects the load to throw.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WelteRio.Player.Model;
using WelteRio.Player.Model.Configuration;
using WelteRio.Player.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Model.Tests
{
  public class AdTests
  {
    /// <summary>
    /// The leading comment carries the format version that FromXaml checks. The default namespace
    /// is the player's, sl is Silverlight's presentation namespace, and p maps to the model
    /// assembly for Ref and MyToolTipService.
    /// </summary>
    internal const string Xaml = @"<!-- XAML Format v1.0.0.1 -->
<Ad xmlns='http://schemas.welterio.com/player'
    xmlns:sl='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
    xmlns:p='clr-namespace:WelteRio.Player.Platform;assembly=WelteRio.Player.Model'>
  <Ad.MsiData><MsiData AspectRatio='1.5' /></Ad.MsiData>
  <Ad.AdItems>
    <AdItem p:Ref.Key='item1' Title='One' X='0' Y='0' Width='0.5' Height='0.5' p:MyToolTipService.ToolTip='First' />
    <AdItem p:Ref.Key='item2' Title='Two' X='0.5' Y='0' Width='0.5' Height='0.5' />
  </Ad.AdItems>
  <ClickThroughAction p:Ref.Key='click' URL='http://example.com/' />
  <sl:Storyboard p:Ref.Key='show'>
    <sl:ObjectAnimationUsingKeyFrames>
      <sl:DiscreteObjectKeyFrame KeyTime='0:0:0' Value='item1' />
      <sl:DiscreteObjectKeyFrame KeyTime='0:0:2' Value='item2' />
    </sl:ObjectAnimationUsingKeyFrames>
  </sl:Storyboard>
</Ad>";

    [Fact]
    public void FromXamlBuildsTheAdAndAppliesInitParams()
    {
      // The init parameter named "click" matches the Ref key of the ClickThroughAction and
      // replaces its URL, as the assert on "click" shows.
      var ad = Ad.FromXaml(Xaml, new Dictionary<string, string> { { "click", "http://other.example/" } });

      Assert.Equal(1.5, ad.MsiData.AspectRatio);
      Assert.Equal(new[] { "One", "Two" }, ad.AdItems.ConvertAll(i => i.Title));
      Assert.Same(ad.AdItems[1], Ref.Resolve<AdItem>("item2"));
      Assert.Equal("http://other.example/", Ref.Resolve<ClickThroughAction>("click").URL);
      Assert.Equal("First", ((ToolTip)ad.AdItems[0].GetValue(MyToolTipService.ToolTipObjectProperty)).Content);
      var frames = ((ObjectAnimationUsingKeyFrames)Ref.Resolve<Storyboard>("show").Children[0]).KeyFrames;
      // The frame value "item2" comes back as an AdSlide that points at the second item with Index
      // 1.
      var second = (AdSlide)frames[1].Value;
      Assert.Equal(1, second.Index);
      Assert.Same(ad.AdItems[1], second.AdItem);
    }

    [Fact]
    public void FromXamlRefusesAnotherVersionHeader()
    {
      Assert.Throws<InvalidOperationException>(() => Ad.FromXaml(Xaml.Replace("v1.0.0.1", "v0.9"), null));
    }
  }
}
