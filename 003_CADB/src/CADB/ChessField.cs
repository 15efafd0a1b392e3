/*
 * Decodes a packed game body into a stream of move, variation, text and position elements handed
 * to an IGameReader. FieldProcessor walks the bytes once: codes below 0xCF are ordinary moves
 * looked up in per-side tables, and higher codes carry castling, promotion, en passant, null
 * moves, explicit slot moves, set-up positions, variation brackets, text and end of game. A PList
 * tracks each side's pieces as 36 entries of piece code and square and flips side after every
 * move. It is pushed and popped around variations, so a variation's moves don't alter the state
 * the main line continues from. In packed mode the bytes are only copied and no reader is called.
 */
using System;
using System.Text;

namespace Rendario.Chess.CADB
{
	// ======================= Chess data types descriptors =============
	public enum ElementType { Move = 1, OpVar, ClVar, Text, Position };

	/// <summary>
	/// Filled per element type: Move uses Piece, From and To; Text uses text; Position uses
	/// position, MoveNum, CastlingFlags and EnPassantField.
	/// </summary>
	public class Element	// One move or content of the game
	{
		// all
		public ElementType type;

		public byte Piece;
		public byte From;
		public byte To;

		// text
		public string text;					// EtText
		
		// position
		public sbyte[] position;
		public int MoveNum;
		public byte CastlingFlags;
		public byte EnPassantField;
	};

	// ------------------------- PList descriptor class ------------------
	public class PListElement: ICloneable
	{
		/// <summary>
		/// Holds 36 entries: 0-17 belong to the side that moves when Black is false, and 18-35 to
		/// the other side. Each entry holds a piece code in its high byte and a square in its low
		/// byte; a zero high byte is skipped when building a board.
		/// </summary>
		public ushort[] List;
		public bool Black;

		/// <summary>
		/// Copies the array, so the snapshot stays independent of later changes to List; List must
		/// have at least 36 entries.
		/// </summary>
		public object Clone()
		{
            PListElement elem = new PListElement();

            elem.List = new ushort[36];
            Array.Copy(List, 0, elem.List, 0, 36);
            elem.Black = Black;

            return elem;
		}
	}

	public class PList: PListElement
	{
		// Stack of coded_elements (for internal use only)

		private System.Collections.Stack stack;
		/// <summary>
		/// Starts from the table's initial 36 entries with Black false; the stack holds snapshots
		/// taken for variations.
		/// </summary>
		public PList()
		{
			List = new ushort[36];
			Array.Copy( CFTables.CA2PListInitial, 0, List, 0, 36);
			Black = false;

			stack = new System.Collections.Stack();
		}

		/// <summary>
		/// Saves a copy of the current list and side for Pop to restore. Calls must nest, with one
		/// Pop per Push.
		/// </summary>
		public void Push()
		{
            stack.Push(Clone());
		}

		/// <summary>
		/// Restores in place rather than replacing List, so references to List stay valid; an
		/// unmatched Pop throws.
		/// </summary>
		public void Pop()
		{
			if( stack.Count == 0)
				throw ( new Exception( "Stack is empty!"));

            PListElement tmp = (PListElement)stack.Pop();
			// restore last pushed element
            Array.Copy(tmp.List, 0, List, 0, 36);
            Black = tmp.Black;
		}
	}	// class PList

	// ----------------- Packed game body field ------------------
	public class ChessField: Field
	{
		/// <summary>
		/// Byte values below this are ordinary moves. The table entry for such a byte holds a slot
		/// index in its high byte and a square offset in its low byte.
		/// </summary>
		const int CA2_FIRST_SPECIAL_CODE          = 0xCF;
		
		const int CA2_LONG_CASTLING               = 0xCF;
		const int CA2_SHORT_CASTLING              = 0xD0;
		const int CA2_PAWN_PROMOTION              = 0xD1;
		const int CA2_EN_PASSANT                  = 0xD2;
		const int CA2_NULL_MOVE                   = 0xD3;

		/// <summary>
		/// Codes 0xD4 to 0xE5 directly select slot 0 to 17 of the side to move, followed by one
		/// offset byte.
		/// </summary>
		const int CA2_PIECE0_MOVE                 = 0xD4;

							// 0xD5, 0xD6, 0xD7, 0xD8, 0xD9, 0xDA, 0xDB, 0xDC, 0xDD, 0xDE, 0xDF, 
							// 0xE0, 0xE1, 0xE2, 0xE3, 0xE4, 0xE5 - pieces 1-17 for this game include moves

		const int CA2_NEW_POSITION                = 0xE6;

		const int CA2_OPEN_VARIATION				= 0xE7;
		const int CA2_CLOSE_VARIATION				= 0xE8;

		const int CA2_ONE_SYMBOL_TEXT				= 0xE9;
		const int CA2_TWO_SYMBOL_TEXT				= 0xEA;
		const int CA2_ONE_BYTE_LEN_TEXT			= 0xEB;
		const int CA2_FOUR_BYTE_LEN_TEXT			= 0xEC;

		const int CA2_END_OF_GAME					= 0xED;

		// -------------------- Fields -------------------
		byte[] packedBody;		// packed game body
        private IGameReader game;
        public IGameReader GameReader
        {
            get
            {
                return game;
            }

            set
            {
                game = value;
            }
        }

		// ----------------- Methods --------------------
		public ChessField(FieldInfo fi): base(fi)
		{
        }

        public override Field SetUndefined()
        {
            return this;
        }

        public override bool IsUndefined()
        {
            return true;
        }

		/// <summary>
		/// Builds a 128-entry board indexed by square. Slots 0-17 write their piece code as a
		/// positive value and slots 18-35 as a negative one; squares with no piece stay 0. E.g.
		/// entry 0x0104 in slot 0 puts 1 at index 4, and the same entry in slot 20 puts -1 there.
		/// </summary>
		private sbyte [] PListToTypBoard( ushort [] list)
		{
			int i;
			sbyte[] res = new sbyte[128];

			for( i=0; i<18; i++)
				if( (list[i] >> 8) != 0)
					res[ list[i] & 0xff] = (sbyte)(list[i] >> 8);

			for( i=18; i<36; i++)
				if( (list[i] >> 8) != 0)
					res[ list[i] & 0xff] = (sbyte)(-(list[i] >> 8));

			return res;	
		}

        /// <summary>
        /// Only base type 0 is decoded. The reader gets GameReset first, then one GameAddElement
        /// per decoded element, then GameAddStop after the last byte or an end code.
        /// </summary>
        public override void FieldProcessor(int BaseType, byte[] data, string Param)
        {
            if (BaseType >= BaseCollection.NBaseTypes)
                throw (new Exception("Unsupported base type"));

            switch (BaseType)
            {
                case 0:
                    // Packed mode keeps its own copy of the bytes, so later changes to data don't
                    // affect it.
                    if ((Flags & Masks.ChessPackedModeFlag) > 0)
                    {
                        packedBody = new byte[data.Length];
                        Array.Copy(data, 0, packedBody, 0, data.Length);
                    }
                    else
                    {
                        int i;
                        PList pl = new PList();
                        // One Element is filled and passed for every element, so fields a case
                        // does not set keep their values from the previous element.
                        Element el = new Element();

                        if( game == null)
                            throw ( new Exception( "Game reader is not defined"));

                        game.GameReset();

                        for (i = 0; i < data.Length; )
                        {
                            byte b = data[i++];
                            if (b < CA2_FIRST_SPECIAL_CODE)
                            {
                                // The slot index comes from the high byte of the side's table
                                // entry, offset by 18 for the second side.
                                byte playerIndex = (byte)((pl.Black ? 18 : 0) + (pl.Black ? (CFTables.CA2BTable[b] >> 8) : (CFTables.CA2WTable[b] >> 8)));
                                ushort currentPlayerItem = pl.List[playerIndex];

                                el.type = ElementType.Move;
                                el.Piece = (byte)(currentPlayerItem >> 8);
                                el.From = (byte)(currentPlayerItem & 0xff);
                                // Adding the low byte and masking with 0xFF wraps around, so
                                // offsets above 0x7F act as backward steps; clearing bits 0x08 and
                                // 0x80 keeps the result within the 128-entry board. E.g. from 0x24
                                // with offset 0xF0 the sum is 0x114, which is masked to 0x14.
                                el.To = (byte)((el.From + ((pl.Black ? CFTables.CA2BTable[b] : CFTables.CA2WTable[b]) & 0xff)) & 0xff & ~0x88);

                                // Keeps the piece code and stores the new square, so the next move
                                // of this slot starts from here.
                                pl.List[playerIndex] = (ushort)(currentPlayerItem & 0xff00 | el.To);

                                // Every move flips the side, which picks the table and the slot
                                // half used for the next byte.
                                pl.Black = !pl.Black;
                                game.GameAddElement(el);
                            }
                            else
                            {
                                switch (b)
                                {
                                    case CA2_LONG_CASTLING:
                                        {
                                            // Slot 15, or 33 on the second side, is the moving
                                            // king slot. The rook slot is three below it in this
                                            // case and two below in the short case.
                                            ushort king = (byte)(pl.Black ? 33 : 15);
                                            ushort rook = (byte)((pl.Black ? 33 : 15) - 3);
                                            ushort kingItem = pl.List[king];
                                            ushort rookItem = pl.List[rook];

                                            el.type = ElementType.Move;
                                            el.Piece = 6;
                                            el.From = (byte)(kingItem & 0xff);
                                            // Adding 6 and clearing bit 0x08 lands on column 2 of
                                            // the same row: from 0x74, 0x74 + 6 = 0x7A, which is
                                            // masked to 0x72.
                                            el.To = (byte)((el.From + 6) & ~0x88);

                                            // Clearing the low four bits keeps the piece code and
                                            // row and sets only the column, matching the To
                                            // computed above.
                                            pl.List[king] = (ushort)((kingItem & ~15) | 2);
                                            pl.List[rook] = (ushort)((rookItem & ~15) | 3);

                                            pl.Black = !pl.Black;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_SHORT_CASTLING:
                                        {
                                            ushort king = (byte)(pl.Black ? 33 : 15);
                                            ushort rook = (byte)((pl.Black ? 33 : 15) - 2);
                                            ushort kingItem = pl.List[king];
                                            ushort rookItem = pl.List[rook];

                                            el.type = ElementType.Move;
                                            el.Piece = 6;
                                            el.From = (byte)(kingItem & 0xff);
                                            // From column 4 this gives column 6, e.g. 0x04 becomes
                                            // 0x06; the king slot is then set to column 6 and the
                                            // rook slot to column 5.
                                            el.To = (byte)((el.From + 2) & ~0x88);

                                            pl.List[king] = (ushort)((kingItem & ~15) | 6);
                                            pl.List[rook] = (ushort)((rookItem & ~15) | 5);

                                            pl.Black = !pl.Black;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_PAWN_PROMOTION:
                                        {
                                            // Reads the move byte that follows the code and
                                            // decodes it like an ordinary move to get From and To.
                                            b = data[i++];
                                            ushort pawnItem = pl.List[(pl.Black ? 18 : 0) + (pl.Black ? (CFTables.CA2BTable[b] >> 8) : (CFTables.CA2WTable[b] >> 8))];

                                            el.type = ElementType.Move;
                                            el.From = (byte)(pawnItem & 0xff);
                                            el.To = (byte)((el.From + ((pl.Black ? CFTables.CA2BTable[b] : CFTables.CA2WTable[b]) & 0xff)) & 0xff & ~0x88);

                                            // The next byte packs the new piece code in its top
                                            // three bits and the receiving slot in its low five
                                            // bits; e.g. 0x45 puts piece 2 in slot 5 at square To.
                                            // Piece reports this new code, not the moving piece's
                                            // code.
                                            b = data[i++];

                                            el.Piece = (byte)(b >> 5);
                                            pl.List[(pl.Black ? 18 : 0) + (b & 0x1f)] = (ushort)(el.Piece << 8 | el.To);

                                            pl.Black = !pl.Black;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_EN_PASSANT:
                                        {
                                            // Reads one move byte after the code and decodes it
                                            // exactly like an ordinary move.
                                            b = data[i++];
                                            byte pawnIndex = (byte)((pl.Black ? 18 : 0) + (pl.Black ? (CFTables.CA2BTable[b] >> 8) : (CFTables.CA2WTable[b] >> 8)));
                                            ushort pawnItem = pl.List[pawnIndex];

                                            el.type = ElementType.Move;
                                            el.Piece = (byte)(pawnItem >> 8);
                                            el.From = (byte)(pawnItem & 0xff);
                                            el.To = (byte)((el.From + ((pl.Black ? CFTables.CA2BTable[b] : CFTables.CA2WTable[b]) & 0xff)) & 0xff & ~0x88);

                                            pl.List[pawnIndex] = (ushort)(pawnItem & 0xff00 | el.To);
                                            pl.Black = !pl.Black;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_NULL_MOVE:
                                        {
                                            // Reports piece 0 and squares 255; no slot changes,
                                            // and only the side flips.
                                            el.type = ElementType.Move;
                                            el.Piece = 0;
                                            el.From = 255;
                                            el.To = 255;
                                            pl.Black = !pl.Black;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_PIECE0_MOVE:
                                    case CA2_PIECE0_MOVE + 1:
                                    case CA2_PIECE0_MOVE + 2:
                                    case CA2_PIECE0_MOVE + 3:
                                    case CA2_PIECE0_MOVE + 4:
                                    case CA2_PIECE0_MOVE + 5:
                                    case CA2_PIECE0_MOVE + 6:
                                    case CA2_PIECE0_MOVE + 7:
                                    case CA2_PIECE0_MOVE + 8:
                                    case CA2_PIECE0_MOVE + 9:
                                    case CA2_PIECE0_MOVE + 10:
                                    case CA2_PIECE0_MOVE + 11:
                                    case CA2_PIECE0_MOVE + 12:
                                    case CA2_PIECE0_MOVE + 13:
                                    case CA2_PIECE0_MOVE + 14:
                                    case CA2_PIECE0_MOVE + 15:
                                    case CA2_PIECE0_MOVE + 16:
                                    case CA2_PIECE0_MOVE + 17:
                                        {
                                            // The slot is the code minus 0xD4 within the side's
                                            // half; e.g. code 0xD6 with Black true moves slot 20.
                                            // The next byte is added to From as a raw offset,
                                            // using the same wrap and mask as ordinary moves.
                                            ushort slot = (byte)((pl.Black ? 18 : 0) + b - CA2_PIECE0_MOVE);
                                            ushort item = pl.List[slot];
                                            el.type = ElementType.Move;
                                            el.Piece = (byte)(item >> 8);
                                            el.From = (byte)(item & 0xff);
                                            el.To = (byte)((el.From + data[i++]) & 0xff & ~0x88);

                                            pl.List[slot] = (ushort)((item & 0xff00) | el.To);

                                            pl.Black = !pl.Black;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_NEW_POSITION:
                                        {
                                            // Replaces all 36 entries with little-endian pairs
                                            // from the next 72 bytes. It then reads a two-byte
                                            // little-endian move number and one byte each of
                                            // castling flags and en passant square, 76 bytes in
                                            // all.
                                            for (int j = 0; j < 36; j++)
                                            {
                                                int u = data[i++];
                                                int v = data[i++];
                                                pl.List[j] = (ushort)(u + (v << 8));
                                            }

                                            el.type = ElementType.Position;
                                            el.position = PListToTypBoard(pl.List);
                                            el.MoveNum = data[i] + 256 * data[i + 1];
                                            i += 2;
                                            el.CastlingFlags = data[i++];
                                            el.EnPassantField = data[i++];
                                            // An odd move number makes the second side move next;
                                            // e.g. MoveNum 3 sets Black true.
                                            pl.Black = el.MoveNum % 2 == 1;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_OPEN_VARIATION:
                                        {
                                            el.type = ElementType.OpVar;
                                            // Saves the state before the variation, so the
                                            // variation's moves are undone when it closes.
                                            pl.Push();
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_CLOSE_VARIATION:
                                        {
                                            el.type = ElementType.ClVar;
                                            // Restores the state saved at the matching open; a
                                            // close without an open throws.
                                            pl.Pop();
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_ONE_SYMBOL_TEXT:
                                        {
                                            el.type = ElementType.Text;

                                            // Converts the bytes from the system default code page
                                            // to UTF-16 before decoding, so the resulting text
                                            // depends on that code page.
                                            byte [] tempEncoded = Encoding.Convert(Encoding.Default, Encoding.Unicode, data, i, 1);
                                            el.text = Encoding.Unicode.GetString(tempEncoded, 0, tempEncoded.Length);

                                            i++;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_TWO_SYMBOL_TEXT:
                                        {
                                            el.type = ElementType.Text;

                                            byte [] tempEncoded = Encoding.Convert(Encoding.Default, Encoding.Unicode, data, i, 2);
                                            el.text = Encoding.Unicode.GetString(tempEncoded, 0, tempEncoded.Length);

                                            i += 2;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_ONE_BYTE_LEN_TEXT:
                                        {
                                            int j;

                                            el.type = ElementType.Text;
                                            // Uses one length byte, so this form holds at most 255
                                            // bytes of text.
                                            j = data[i++];

                                            byte [] tempEncoded = Encoding.Convert(Encoding.Default, Encoding.Unicode, data, i, j);
                                            el.text = Encoding.Unicode.GetString(tempEncoded, 0, tempEncoded.Length);

                                            i += j;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_FOUR_BYTE_LEN_TEXT:
                                        {
                                            int j;

                                            el.type = ElementType.Text;
                                            // Reads a four-byte little-endian length; e.g. bytes
                                            // 10 01 00 00 give 16 + 256 = 272.
                                            j = data[i] + 256 * data[i + 1] + 256 * 256 * data[i + 2] + 256 * 256 * 256 * data[i + 3];

                                            i += 4;

                                            byte [] tempEncoded = Encoding.Convert(Encoding.Default, Encoding.Unicode, data, i, j);
                                            el.text = Encoding.Unicode.GetString(tempEncoded, 0, tempEncoded.Length);

                                            i += j;
                                            game.GameAddElement(el);
                                        }
                                        break;
                                    case CA2_END_OF_GAME:
                                    default:
                                        // Setting i to the length ends the loop. Unknown codes end
                                        // decoding the same way, and GameAddStop still follows.
                                        i = data.Length;
                                        break;
                                }
                            }
                        }

                        game.GameAddStop();
                    }

                    break;
            }
        }
    }
}
