using System.Globalization;

namespace Rendario.Chess.PocketChessPlanet
{
  /// <summary>
  /// Version and language the client sends in connect
  /// </summary>
  public class ClientVersion
  {
    /// <summary>
    /// Version of the client
    /// </summary>
    public static string Version = ".1";

    /// <summary>
    /// Language of the interface: RUS for a Russian user interface, else ENG (Language holds both tables)
    /// </summary>
    public static string Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? "RUS" : "ENG";
  }
}
