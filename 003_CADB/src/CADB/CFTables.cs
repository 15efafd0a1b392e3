namespace Rendario.Chess.CADB
{
    /// <summary>
    /// Tables of the packed game body (ChessField).
    /// The move tables CA2WTable and CA2BTable (for each code below 0xCF: piece-list slot in
    /// the high byte, square offset in the low byte) are not in the code and no public source
    /// holds them: they are empty, and a code that needs them cannot be decoded.
    /// CA2PListInitial is the initial position as a piece list: an entry is piece (1 P, 2 N, 3 B,
    /// 4 R, 5 Q, 6 K) &lt;&lt; 8 | 0x88 square; slots 0-17 white, 18-35 black. Only the king's slot
    /// (15) and the rooks' slots (12 a-file, 13 h-file) follow from ChessField's castling code;
    /// the order of the pawns, knights, bishops and queen in slots 0-11 and 14 is not known.
    /// Slots 16 and 17 are empty.
    /// </summary>
    public class CFTables
    {
        public static readonly ushort[] CA2WTable = new ushort[0];
        public static readonly ushort[] CA2BTable = new ushort[0];

        public static readonly ushort[] CA2PListInitial = new ushort[36]
        {
            0x0110, 0x0111, 0x0112, 0x0113, 0x0114, 0x0115, 0x0116, 0x0117,
            0x0201, 0x0206, 0x0302, 0x0305, 0x0400, 0x0407, 0x0503, 0x0604, 0, 0,
            0x0160, 0x0161, 0x0162, 0x0163, 0x0164, 0x0165, 0x0166, 0x0167,
            0x0271, 0x0276, 0x0372, 0x0375, 0x0470, 0x0477, 0x0573, 0x0674, 0, 0
        };
    }
}
