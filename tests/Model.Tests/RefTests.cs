/*
 * Checks Ref keys. A second key set on an object replaces the first. ReferenceSerializer writes
 * the object as its key only after MakePlaceholder has been called for that key, and it returns
 * the registered object. ReferenceConverter resolves the key through ConfigObject but gives null
 * through Action.
 */
using WelteRio.Player.Model;
using WelteRio.Player.Model.Configuration;
using WelteRio.Player.Platform;
using Xunit;

namespace Model.Tests
{
  public class RefTests
  {
    [Fact]
    public void KeysRegisterPlaceholdersSerializeAsKeysAndConvertBack()
    {
      var item = new AdItem();
      Ref.SetKey(item, "a");
      Ref.SetKey(item, "b");
      Assert.Null(Ref.Resolve<AdItem>("a"));
      Assert.Same(item, Ref.Resolve<AdItem>("b"));

      var serializer = new ReferenceSerializer();
      Assert.False(serializer.CanConvertToString(item, null));
      Assert.Same(item, Ref.MakePlaceholder<AdItem>("b"));
      Assert.True(serializer.CanConvertToString(item, null));
      Assert.Equal("b", serializer.ConvertToString(item, null));

      Assert.Same(item, new ReferenceConverter<ConfigObject>().ConvertFrom("b"));
      Assert.Null(new ReferenceConverter<Action>().ConvertFrom("b"));
    }
  }
}
