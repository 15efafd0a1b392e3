/*
 * Holds one server game as plain fields and sorts lists of games. Game carries the players,
 * ratings kept as strings, the time control, the position, the moves and the clocks. GameComparer
 * orders games by the column and direction that a GameSort value names. Each descending case swaps
 * x and y instead of negating the result.
 */
using System;
using System.Collections.Generic;

using Rendario.Utility;

namespace Rendario.Chess.PocketChessPlanet
{
	/// <summary>
	/// A game on the server: in the games list, or opened on the game page
	/// </summary>
	public class Game
	{
		public string ID;
		public string White;
		public string Black;
		public string WhiteRating;
		public string BlackRating;
		public bool Rated;
		public int Time;
		public int Inc;
		public string FEN;
		public string Moves;
		public int WhiteClock;
		public int BlackClock;
		public Relation Relation;
		public Status Status;
		public int CountDown;
		public int ImageIndex;

		/// <summary>
		/// The game is going on and we play in it
		/// </summary>
		public bool Playing
		{
			// Observing a running game, or any relation other than White or Black, gives false.
			get { return Status == Status.Playing && (Relation == Relation.White || Relation == Relation.Black); }
		}
	}

	/// <summary>
	/// Orders games by the column the sort names
	/// </summary>
	public class GameComparer : IComparer<Game>
	{
		private GameSort sort;

		public GameComparer(GameSort sort)
		{
			this.sort = sort;
		}

		/// <summary>
		/// Any sort value without a case returns 0, so all games compare equal under it.
		/// </summary>
		public int Compare(Game x, Game y)
		{
			switch (sort)
			{
				case GameSort.ImageAsc: return x.ImageIndex.CompareTo(y.ImageIndex);
				case GameSort.ImageDesc: return y.ImageIndex.CompareTo(x.ImageIndex);
				// Rating strings are converted on every comparison rather than stored as numbers.
				case GameSort.WRatAsc: return Rating(x.WhiteRating).CompareTo(Rating(y.WhiteRating));
				case GameSort.WRatDesc: return Rating(y.WhiteRating).CompareTo(Rating(x.WhiteRating));
				case GameSort.WhiteAsc: return string.Compare(x.White, y.White, StringComparison.OrdinalIgnoreCase);
				case GameSort.WhiteDesc: return string.Compare(y.White, x.White, StringComparison.OrdinalIgnoreCase);
				case GameSort.BRatAsc: return Rating(x.BlackRating).CompareTo(Rating(y.BlackRating));
				case GameSort.BRatDesc: return Rating(y.BlackRating).CompareTo(Rating(x.BlackRating));
				case GameSort.BlackAsc: return string.Compare(x.Black, y.Black, StringComparison.OrdinalIgnoreCase);
				case GameSort.BlackDesc: return string.Compare(y.Black, x.Black, StringComparison.OrdinalIgnoreCase);
				// Orders by Time*60+Inc: Time 5 with Inc 3 gives 303, which sorts after Time 3
				// with Inc 10, giving 190.
				case GameSort.TimeAsc: return (x.Time * 60 + x.Inc).CompareTo(y.Time * 60 + y.Inc);
				case GameSort.TimeDesc: return (y.Time * 60 + y.Inc).CompareTo(x.Time * 60 + x.Inc);
				case GameSort.StatusAsc: return x.Status.CompareTo(y.Status);
				case GameSort.StatusDesc: return y.Status.CompareTo(x.Status);
				default: return 0;
			}
		}

		private static int Rating(string rating)
		{
			// Converts with Utils.StrToIntDef, passing 0 as the default value.
			return Utils.StrToIntDef(rating, 0);
		}
	}
}
