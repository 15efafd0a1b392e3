using System;
using System.Drawing;

namespace Rendario.Chess.Gamer
{
    /// <summary>
    /// 0x88 board layout: index = row*16 + col, and columns 8–15 are off the board.
    /// </summary>
    public struct Utils
    {
	    /// <summary>
	    /// переводит индекс внутри списка board (параметр b) в позицию на доске (столбец, строка)
	    /// Если индекс соответствует некорректной клетке, заполняет структуру столбца 
	    /// и строки значениями -1 и возвращает результат выходит из процедуры
	    /// </summary>
	    public static Point ByteToColRow(byte b)
        {
            int col, row;
		    // Example: b = 52 gives row 3 and col 4, which is e4.
		    row=b/16;
		    col=b%16;
		    if (col<0 || col>7 || row<0 || row>7) 
            {
                return new Point(-1, -1);
		    }
            return new Point(col, row);
	    }

	    /// <summary>
	    /// переводит индекс board в последовательность букв и цифр (например: h4, a1)
	    /// </summary>
	    public static string ByteToString(byte b)
        {
            Point p;
		    p=ByteToColRow(b);
		    return String.Format("{0}{1}", (char)('a' + p.X), (char)('1' + p.Y));
	    }

        public static Point ByteToColRow(byte b, bool invert)
        {
            Point p=ByteToColRow(b);
            if (!invert) return p;
            // Mirrors both axes for a board drawn from black's side, e.g. (0,0) becomes (7,7).
            return new Point(7-p.X, 7-p.Y); 
        }

	    /// <summary>
	    /// переводит координаты клетки (параметры x, y - номера столбца и строки) в 
	    /// число, используемое внутренним представлением шахматной доски ("88") 
	    /// </summary>
	    public static byte ColRowToByte(int x, int y)
	    {
		    // x and y must be 0..7. Example: x=4, y=3 gives 52.
		    return (byte)(y*16+x);
	    }

	    public static byte ColRowToByte(int x, int y, bool invert)
	    {
		    if (!invert) return (byte)(y*16+x);
            return (byte)((7-y)*16+(7-x));
	    }

	    /// <summary>
	    /// переводит пару символов (буква и цифра – координаты шахматной клетки) в 
	    /// позицию на поле в числовом виде
	    /// </summary>
	    public static byte LetterDigitToByte(char letter, char digit)
	    {
		    int x, y;

		    x=letter-'a';
		    y=digit-'1';

		    return ColRowToByte(x, y);
	    }

	    /* === Общие процедуры === */
	
	    /// <summary>
	    /// Определяет цвет клетки (для отрисовки доски)
	    /// <para>Return value: 
	    /// 0 = white
	    /// 1 = black
	    /// </para>
	    /// </summary>
	    public static byte GetCellColor(byte cell)
	    {
		    // Even col+row is dark, so a1 (index 0) returns 1.
		    if ((cell/16 + cell%16)%2==0) return 1; else return 0;
	    }

        public static bool In18(char c)
        {
            return (c>='1')&&(c<='8');
        }

        public static bool InAH(char c)
        {
            // Accepts both letter cases.
            c = char.ToUpper(c);
            return (c >= 'A') && (c <= 'H');
        }
    }
}
