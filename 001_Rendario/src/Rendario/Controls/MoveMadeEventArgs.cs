using System;
using Rendario.Chess.Gamer;

namespace Rendario.Controls
{
	/// <summary>
	/// Used as data in the MoveMade event
	/// </summary>
	public class MoveMadeEventArgs : EventArgs
	{
		/// user move
		Move move;

		public MoveMadeEventArgs(Move move)
		{
			this.move = move;
		}

		/// access to move
		public Move UserMove
		{
			get { return move; }
			set { move = value; }
		}
	}
}
