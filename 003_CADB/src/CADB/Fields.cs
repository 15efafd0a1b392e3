/*
 * Describes database fields and builds them. FieldInfo carries a field's type, meaning text,
 * flags, subtype and a processing parameter. Field copies these in its constructor, and each
 * subclass decodes raw bytes in FieldProcessor. Create picks the subclass from the type with the
 * 0x10000 flag ignored, and UnPackMeaning turns a "~number" meaning text into a number.
 */
using System;

namespace Rendario.Chess.CADB
{
    // FieldInfo ==============================================================
    public class FieldInfo : ICloneable
    {
        public int Type;
        public string sMeaning;

        public int Flags;               // for readonly fields
        public string SubType;          // for readonly fields
        public object Param;            // param for readonly fields processing methods

        /// <summary>
        /// Makes a shallow copy: Param and the strings are shared with the original, not
        /// duplicated. MemberwiseClone copies the runtime type, so a FieldBaseInfo cloned through
        /// this method keeps its storage fields too.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    // FieldBaseInfo ==============================================================
    public class FieldBaseInfo : FieldInfo, ICloneable
    {
        public int StorageType;
        public int StorageLength;
        public int StorageFileNum;
        public int StorageFileFieldNum;

        new public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    
    
    // ==============================================================
    // =================    Field  ==================================
    // ==============================================================

    public abstract class Field: FieldInfo
    {
        public const int FieldNoAdvice = 0;  // Say nothing about field modes
        public const int FieldFixed    = 1;  // Field must be fixed
        public const int FieldVariable = 2;  // Field must be variable

        public const int FieldSeparate = 1;  // should be stored in a separate file
        public const int FieldNotSupported = -1;

        public const int CriterionFlag = 0x10000;		// flag for 3 byte integers

        // Meanings of fields
        public const int Meaning_Other = 0;
        public const int Meaning_WhitePlayer = 1;
        public const int Meaning_BlackPlayer = 2;
        public const int Meaning_Name = 3;
        public const int Meaning_Birthday = 4;
        public const int Meaning_ELO = 5;
        public const int Meaning_Sex = 6;
        public const int Meaning_ChessTitle = 7;
        public const int Meaning_FIDEID = 8;
        public const int Meaning_WhiteELO = 9;
        public const int Meaning_BlackELO = 10;
        public const int Meaning_Place = 11;
        public const int Meaning_City = 12;
        public const int Meaning_Country = 13;
        public const int Meaning_GameResult = 14;
        public const int Meaning_Date = 15;
        public const int Meaning_Tournament = 16;
        public const int Meaning_Round = 17;
        public const int Meaning_OpeningIndex = 18;
        public const int Meaning_Comment = 19;
        public const int Meaning_Annotator = 20;
        public const int Meaning_Source = 21;
        public const int Meaning_Moves = 22;

        // --------------------- Static Methods ---------------
        public static int total;
        public static int NFieldTypes{ get{ return 9;}}
        public static Field Create( FieldInfo fi)
		{
            // The mask clears the 0x10000 flag, so 0x10004 maps to 4 and yields a ChessField. A
            // negative Type is sign-extended to a large value and rejected here, as is any type of
            // 9 or more; types 2, 3, 6, 7 and 8 fall through to NullField.
            if ( (fi.Type & 0xFFFEFFFFL) >= Field.NFieldTypes)
                throw (new Exception("RECORD_UnsupportedFieldType"));

			switch( (int)(fi.Type & 0xFFFEFFFFL))
			{
				case 0:
					// A library reference needs Param, which LibRefField uses as the pattern of
					// its sub-record.
					if( fi.Param == null) throw ( new  Exception("RECORD_NoSubPatternForLibField"));

					return ( new LibRefField( fi));

				case 1:
					return new VarStringField( fi);

				case 4:
					return new ChessField( fi);

                case 5:
					return new GameResultField( fi);

				default:
					return new NullField( fi);
			}	
		}

		/// <summary>
		/// "~14" gives 14. Anything shorter than two characters or not starting with '~' gives
		/// Meaning_Other, and non-numeric text after '~' makes Convert.ToInt32 throw.
		/// </summary>
		public static int UnPackMeaning( string sMeaning)
		{
			if( sMeaning.Length >= 2 && sMeaning[0] == '~')	
                // Each custom meaning starts from symbol '~'
				return Convert.ToInt32(sMeaning.Substring(1));	
			else 
				return Meaning_Other;
		}

		public Field( FieldInfo fi)
		{
			Type = fi.Type;
			sMeaning = fi.sMeaning;
			Flags = fi.Flags;
			SubType = fi.SubType;
			Param = fi.Param;

			// SetUndefined is virtual and runs here before the subclass constructor body, so
			// overrides must cope with their own fields still being unset.
			SetUndefined();
        }
	
		public abstract Field SetUndefined();
		public virtual bool IsUndefined() { return true; }
		public abstract void FieldProcessor( int BaseType, byte[] data, string Param);
	}
}
