/*
 * Defines the named choices for a chess client: challenge colour, relation to a game, game status,
 * login action, clock state, player filter, and player and game list sort orders, most with fixed
 * integer values.
 */
namespace Rendario.Chess.PocketChessPlanet
{
  public enum ChallengeColor
  {
    Auto = 0,
    White = 1,
    Black = 2
  };

  public enum Relation
  {
    White = 0,
    Black = 1,
    Observe = 2,
    Examine = 3
  };

  public enum Status
  {
    Playing = 0,
    Waiting = 1,
    Finished = 2
  };

  public enum LoginAction
  {
    Login = 0,
    Guest = 1,
    Register = 2
  }

  /// <summary>
  /// Members have no explicit values, so they take 0 to 3 in declaration order.
  /// </summary>
  public enum ClockMode
  {
    Stopped,
    WhiteRunning,
    BlackRunning,
    CountingDown
  }

  public enum FilterType
  {
    Registered = 0,
    Guests = 1,
    All = 2
  };

  /// <summary>
  /// Each column takes an odd ascending value and the next even descending one, for example NameAsc
  /// 3 and NameDesc 4.
  /// </summary>
  public enum PlayerSort
  {
    NoSort = 0,
    StatusAsc = 1,
    StatusDesc = 2,
    NameAsc = 3,
    NameDesc = 4,
    BulletAsc = 5,
    BulletDesc = 6,
    BlitzAsc = 7,
    BlitzDesc = 8,
    StdAsc = 9,
    StdDesc = 10
  };

  /// <summary>
  /// Same odd ascending and even descending pairing, from ImageAsc 1 and ImageDesc 2 up to
  /// StatusAsc 13 and StatusDesc 14.
  /// </summary>
  public enum GameSort
  {
    NoSort = 0,
    ImageAsc = 1,
    ImageDesc = 2,
    WRatAsc = 3,
    WRatDesc = 4,
    WhiteAsc = 5,
    WhiteDesc = 6,
    BRatAsc = 7,
    BRatDesc = 8,
    BlackAsc = 9,
    BlackDesc = 10,
    TimeAsc = 11,
    TimeDesc = 12,
    StatusAsc = 13,
    StatusDesc = 14
  }

}
