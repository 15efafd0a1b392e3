using System;

namespace Rendario.Chess.Gamer
{
	/// <summary>
	/// Rendered Move
	/// </summary>
	public struct RMove
	{
		public byte from, to, figure, target;

		/// <summary>
		/// RMove constructor from the string
		/// </summary>
		/// <param name="str"> "Qe3e5" style strings</param>
		public RMove(string str)
		{
			// Needs at least five characters; only the low nibble of the figure code is kept.
			this.figure = (byte)((byte)Figures.Codes[str[0]] & 0x0F);
			this.target = 0;

			from = Utils.LetterDigitToByte(str[1], str[2]);
			to = Utils.LetterDigitToByte(str[3], str[4]);
		}

		public RMove(byte from, byte to, byte figure, byte target)
		{
			this.from = from;
			this.to = to;
			this.figure = figure;
			this.target = target;
		}

		public string Text
		{
			get
			{
				// Squares use 0x88 numbering, with the file in the low nibble and the rank in the
				// high nibble: 0x34 gives "e4".
				char fg = (char)Figures.Symbols[figure];
				char fromLetter = (char)('a' + from % 16),
					fromDigit = (char)('1' + from / 16),
					toLetter = (char)('a' + to % 16),
					toDigit = (char)('1' + to / 16);
				return String.Format("{0}{1}{2}{3}{4}",
					fg, fromLetter, fromDigit, toLetter, toDigit);
			}
		}
	}

	/// <summary>
	/// Check, mate and stalemate flags of Move.EPiece.
	/// </summary>
	public enum RMoveMate
	{
		Stalemate = 0x10,
		Check = 0x20,
		Mate = 0x30
	}
}
