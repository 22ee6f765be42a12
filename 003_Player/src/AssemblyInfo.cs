using System.Runtime.CompilerServices;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.welterio.com/player", "WelteRio.Player.Model")]
[assembly: XmlnsDefinition("http://schemas.welterio.com/player", "WelteRio.Player.Model.Configuration")]
[assembly: XmlnsDefinition("http://schemas.welterio.com/player", "WelteRio.Player.Platform")]
[assembly: XmlnsPrefix("http://schemas.welterio.com/player", "p")]
[assembly: InternalsVisibleTo("Model.Tests")]
