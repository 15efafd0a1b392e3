/*
 * Holds a chess game result decoded from raw field bytes and turns it into score text. For base
 * type 0 the first byte becomes a GameResult, and that value indexes a fixed table of strings.
 */
using System;

namespace Rendario.Chess.CADB
{
    /// <summary>
    /// The numeric values double as indexes into resultStrings, so the enum order and the table
    /// order must stay in step.
    /// </summary>
    public enum GameResult { NoResult = 0, Draw = 1, WhiteWon = 2, BlackWon = 3, Unknown = 4 };

    public class GameResultField : Field
    {
	    // --------------------- Static Data -----------------
	    // Result strings
	    private static string[] resultStrings = new string[5]{ "No result", "1/2-1/2", "1-0", "0-1", "Unknown" };

	    // --------------------- Fields ----------------------
        private GameResult result;
        public GameResult Result
        {
            get
            {
                return result;
            }
        }
        public string ResultString
        {
            get
            {
                return resultStrings[(int)result];
            }
        }

	    // --------------------- C# methods ------------------
	    public GameResultField( FieldInfo fi): base( fi) {}

	    // --------------------- Field interface -------------
	    public override Field SetUndefined() { result = GameResult.NoResult; return this; }
	    /// <summary>
	    /// NoResult also serves as the undefined marker, so a stored zero byte reads as undefined.
	    /// </summary>
	    public override bool IsUndefined() { return result == GameResult.NoResult; }
	    
	    public override void FieldProcessor( int BaseType, byte[] data, string Param)
	    {
		    // Base types at or above BaseCollection.NBaseTypes throw; other types below it except
		    // 0 leave the result unchanged.
		    if( BaseType >= BaseCollection.NBaseTypes)
                throw (new Exception( "Unsupported base type"));

		    switch( BaseType)
		    {
			    case 0:
				    // Only the first byte counts: data {3, 9} gives BlackWon and "0-1". Empty data
				    // resets to NoResult.
				    if( data.Length > 0)
                        result = (GameResult)data[0];
				    else
					    SetUndefined();
				    break;
		    }
	    }
    }    
}
