using System.Collections;

namespace Rendario.Chess.Gamer
{
    /// <summary>
    /// Определяет набор констант для шахмат
    /// </summary>
    public struct Figures
    {
	    /// <summary>
	    /// Указывает на отсутствие фигуры в клетке
	    /// </summary>
        public const byte Empty        = 0x0; // empty square, need to value be 0
	    /// <summary>
	    /// Пешка. Фигура с неопределенным цветом
	    /// </summary>
	    public const byte Pawn         = 0x1;
	    /// <summary>
	    /// Конь. Фигура с неопределенным цветом
	    /// </summary>
	    public const byte Knight       = 0x2;
	    /// <summary>
	    /// Слон. Фигура с неопределенным цветом
	    /// </summary>
	    public const byte Bishop       = 0x3;
	    /// <summary>
	    /// Ладья. Фигура с неопределенным цветом
	    /// </summary>
	    public const byte Rook         = 0x4;
	    /// <summary>
	    /// Ферзь. Фигура с неопределенным цветом
	    /// </summary>
	    public const byte Queen        = 0x5;
	    /// <summary>
	    /// Король. Фигура с неопределенным цветом
	    /// </summary>
	    public const byte King         = 0x6;
	    /// <summary>
	    /// Ладья, которая не рокировалась. Фигура с неопределенным цветом
	    /// </summary>
	    public const byte UncastlingRook = 0x7;

	    /// <summary>
	    /// Белая пешка. Фигура с цветом
	    /// </summary>
	    public const byte WPawn        = 0x1;
	    /// <summary>
	    /// Белый конь. Фигура с цветом
	    /// </summary>
	    public const byte WKnight      = 0x2;
	    /// <summary>
	    /// Белый слон. Фигура с цветом
	    /// </summary>
	    public const byte WBishop      = 0x3;
	    /// <summary>
	    /// Белая ладья. Фигура с цветом
	    /// </summary>
	    public const byte WRook        = 0x4;
	    /// <summary>
	    /// Белый ферзь. Фигура с цветом
	    /// </summary>
	    public const byte WQueen       = 0x5;
	    /// <summary>
	    /// Белый король. Фигура с цветом
	    /// </summary>
	    public const byte WKing        = 0x6;
	    /// <summary>
	    /// Белая ладья, которая не рокировалась
	    /// </summary>
	    public const byte WUncastlingRook = 0x7;
	    /// <summary>
	    /// Белая пешка в списке фигур генератора (FirstSquare/LastSquare[8])
	    /// </summary>
	    public const byte WTruePawn    = 0x8;

	    /// <summary>
	    /// Черная пешка. Фигура с цветом
	    /// </summary>
	    public const byte BPawn        = 0x11;
	    /// <summary>
	    /// Черный конь. Фигура с цветом
	    /// </summary>
	    public const byte BKnight      = 0x12;
	    /// <summary>
	    /// Черный слон. Фигура с цветом
	    /// </summary>
	    public const byte BBishop      = 0x13;
	    /// <summary>
	    /// Черная ладья. Фигура с цветом
	    /// </summary>
	    public const byte BRook        = 0x14;
	    /// <summary>
	    /// Черный ферзь. Фигура с цветом
	    /// </summary>
	    public const byte BQueen       = 0x15;
	    /// <summary>
	    /// Черный король. Фигура с цветом
	    /// </summary>
	    public const byte BKing        = 0x16;
	    /// <summary>
	    /// Черная ладья, которая не рокировалась
	    /// </summary>
	    public const byte BUncastlingRook = 0x17;
	    /// <summary>
	    /// Черная пешка в списке фигур генератора (FirstSquare/LastSquare[8])
	    /// </summary>
	    public const byte BTruePawn    = 0x18;

	    /// <summary>
	    /// Клетка, не содержащая фигуру, но недоступная для хода ни одной фигуре
	    /// </summary>
	    public const byte Obstacle      = 0x20;
	
	    /// <summary>
	    /// Указывает, является ли фигура дальнобойной
	    /// (слон, ладья, ферзь)
	    /// <para>
	    /// Handles: 
	    /// <paramref name="Bishop"/>, <paramref name="Rook"/>, 
	    /// <paramref name="Queen"/> 
	    /// </para>
	    /// </summary>
        public static bool[] IsLong;

        /// <summary>
	    /// Используется для получения информации о фигуре по коду
	    /// </summary>
	    public static Hashtable Codes;
	    /// <summary>
	    /// Используется для получения символа фигуры по коду
	    /// </summary>
	    public static Hashtable Symbols;

	    /// <summary>
	    /// Codes keep the colour in bit 0x10: white 0x01..0x08, black the same plus 0x10, so the
	    /// colourless constants double as white codes. code &amp; 7 gives the type for 1..7, while
	    /// code &amp; 15 also keeps TruePawn (8). Empty must stay 0 because zeroed arrays and the
	    /// zero writes in MakeMove mean an empty square. Obstacle 0x20 lies outside both the colour
	    /// and the type bits.
	    /// </summary>
	    static Figures()
	    {
	        // Indexed by colourless type 0..7: bishop, rook, queen and the uncastling rook (7)
	        // slide. TruePawn (8) has no entry.
	        IsLong=new bool[] {false, false, false, true, true, true, false, true };

		    // Maps FEN letters to codes, lowercase for black. Values are boxed bytes, and LoadFEN
		    // unboxes them with (byte), so any other character throws there.
		    Codes=new Hashtable();

		    Codes.Add('p',BPawn);
		    Codes.Add('n',BKnight);
		    Codes.Add('b',BBishop);
		    Codes.Add('r',BRook);
		    Codes.Add('q',BQueen);
		    Codes.Add('k',BKing);

		    Codes.Add('P',WPawn);
		    Codes.Add('N',WKnight);
		    Codes.Add('B',WBishop);
		    Codes.Add('R',WRook);
		    Codes.Add('Q',WQueen);
		    Codes.Add('K',WKing);

		
		    // Keys are boxed bytes, so lookups must pass a byte; a boxed int never matches one.
		    // Both colours map to uppercase letters, and ConstructEPD lowers black ones by the
		    // 0x10 bit. TruePawn has no symbol because ToBoard turns it into a pawn on the board.
		    Symbols=new Hashtable();

		    Symbols.Add(WPawn  ,'P');
		    Symbols.Add(WKnight,'N');
		    Symbols.Add(WBishop,'B');
		    Symbols.Add(WRook  ,'R');
		    Symbols.Add(WQueen ,'Q');
		    Symbols.Add(WKing  ,'K');
		    // An uncastling rook prints as a plain R; its right goes into the separate castling
		    // field.
		    Symbols.Add(WUncastlingRook  ,'R');

		    Symbols.Add(BPawn  ,'P');
		    Symbols.Add(BKnight,'N');
		    Symbols.Add(BBishop,'B');
		    Symbols.Add(BRook  ,'R');
		    Symbols.Add(BQueen ,'Q');
		    Symbols.Add(BKing  ,'K');
		    Symbols.Add(BUncastlingRook  ,'R');
		}
    }
}
