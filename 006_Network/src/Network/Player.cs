/*
 * Describes online players and how the players list picks and orders them. Player holds a login, a
 * display name, three ratings and an image index. PlayersFilter carries a filter type and a rating
 * range. PlayerComparer orders players by the column and direction a PlayerSort value names, and
 * each descending case swaps its arguments.
 */
using System;
using System.Collections.Generic;

namespace Rendario.Chess.PocketChessPlanet
{
	/// <summary>
	/// An online player, as the players list shows him
	/// </summary>
	public class Player
	{
		public string Login;
		public string DisplayName;
		public int BulletRating;
		public int BlitzRating;
		public int StandardRating;
		public int ImageIndex;
	}

	/// <summary>
	/// Which players the list shows
	/// </summary>
	public class PlayersFilter
	{
		public FilterType Type;
		public int MinRating;
		public int MaxRating;

		/// <summary>
		/// All players, ratings 0 to 9999
		/// </summary>
		public static PlayersFilter Default
		{
			// Builds a new filter on every get, so a caller can change the one it receives without
			// affecting later callers.
			get
			{
				PlayersFilter filter = new PlayersFilter();
				filter.Type = FilterType.All;
				filter.MinRating = 0;
				filter.MaxRating = 9999;
				return filter;
			}
		}
	}

	/// <summary>
	/// Orders players by the column the sort names
	/// </summary>
	public class PlayerComparer : IComparer<Player>
	{
		private PlayerSort sort;

		public PlayerComparer(PlayerSort sort)
		{
			this.sort = sort;
		}

		public int Compare(Player x, Player y)
		{
			switch (sort)
			{
				// The status column sorts by ImageIndex, so status order follows the numeric order
				// of the image indexes.
				case PlayerSort.StatusAsc: return x.ImageIndex.CompareTo(y.ImageIndex);
				case PlayerSort.StatusDesc: return y.ImageIndex.CompareTo(x.ImageIndex);
				// Names sort by Login, not DisplayName, ordinally and ignoring case.
				case PlayerSort.NameAsc: return string.Compare(x.Login, y.Login, StringComparison.OrdinalIgnoreCase);
				case PlayerSort.NameDesc: return string.Compare(y.Login, x.Login, StringComparison.OrdinalIgnoreCase);
				case PlayerSort.BulletAsc: return x.BulletRating.CompareTo(y.BulletRating);
				case PlayerSort.BulletDesc: return y.BulletRating.CompareTo(x.BulletRating);
				case PlayerSort.BlitzAsc: return x.BlitzRating.CompareTo(y.BlitzRating);
				case PlayerSort.BlitzDesc: return y.BlitzRating.CompareTo(x.BlitzRating);
				case PlayerSort.StdAsc: return x.StandardRating.CompareTo(y.StandardRating);
				case PlayerSort.StdDesc: return y.StandardRating.CompareTo(x.StandardRating);
				// An unlisted sort value makes all players compare equal.
				default: return 0;
			}
		}
	}
}
