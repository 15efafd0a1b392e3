namespace Rendario.Chess.CADB
{
    /// <summary>
    /// Field flags (FieldInfo.Flags).
    /// </summary>
    public class Masks
    {
        public const int ChessPackedModeFlag = 1;   // ChessField keeps the packed game body
        public const int LibRefIndexModeFlag = 2;   // LibRefField keeps the record index only
    }
}
