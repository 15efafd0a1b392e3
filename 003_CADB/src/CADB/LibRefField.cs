/*
 * Holds a reference from a record to a row of another base: a record number plus, unless the
 * index-mode flag is set, the base's type and name and a sub-record filled from that row.
 * FieldProcessor decodes the number, SetNewBaseRef records which base to use, and SetIndex opens
 * that base through BaseCollection on first need and reads the row.
 */
using System;

namespace Rendario.Chess.CADB
{
    public class LibRefField : Field
    {
	    public int BaseType;
	    public string sBase;
	    public Base pBase;
	    public int RecNum;
	    public Record SubRecord;

	    // --------------------- C# methods ------------------
		
	    public LibRefField( FieldInfo fi): base( fi) 
	    {
		    // int.MaxValue and null mark that no base has been set yet.
		    BaseType = int.MaxValue;
            sBase = null;
		    pBase = null;
		    RecNum = -1;
		    SubRecord = new Record( fi.Param as RecordPattern);
	    }

        public override bool IsUndefined()
        {
		    if ( (Flags & Masks.LibRefIndexModeFlag) != 0)
		        return (RecNum == -1);
		    else
			    return SubRecord.IsUndefined();
        }

        public override Field SetUndefined()
        {
		    // The null check is needed because the base Field constructor calls this before
		    // SubRecord is assigned.
		    if ( (Flags & Masks.LibRefIndexModeFlag) == 0 && SubRecord != null)
			    SubRecord.SetUndefined();

		    RecNum = -1;
		    return this;
        }
             
	    // --------------------- Field processing methods ---
	    public override void FieldProcessor( int BaseType, byte[] data, string Param)
	    {
		    if( BaseType >= BaseCollection.NBaseTypes)
                throw (new Exception( "BASE_UnsupportedBaseType"));

		    // Reads three little-endian bytes; e.g. 05 01 00 gives 261, and FF FF FF is turned
		    // into -1, meaning no record.
		    int i = data[0] + 256 * data[1] + 256 * 256 * data[2];

		    switch( BaseType)
		    {
			    case 0:
				    if( i == 0x00ffffff) i = -1;
				    break;

			    default: 
				    throw (new Exception( "RECORD_UnsupportedAction")); 
		    }

		    if( (Flags & Masks.LibRefIndexModeFlag) == 0)
			    SetNewBaseRef( BaseType, Param);

		    SetIndex( i);
	    }

	    // --------------------- Other methods ---------------
	    public void SetNewBaseRef( int NewBaseType, string NewBaseName)
	    {
		    // Changing the base closes the old one in the registry and drops the reference, so the
		    // next SetIndex reopens by the new name.
		    if( sBase != NewBaseName || BaseType != NewBaseType)
		    {
			    BaseType = NewBaseType;
			    sBase = NewBaseName;
			    if( pBase != null) BaseCollection.BaseClose( pBase);
			    pBase = null;
		    }
	    }

	    public Field SetIndex( int NewValue)
	    {
		    RecNum = NewValue;
		    if( (Flags & Masks.LibRefIndexModeFlag) == 0)
		    {     // full file mode
			    ValidateBaseRef();

			    // Out-of-range numbers, including -1, clear the sub-record and reset RecNum to -1
			    // instead of reading.
			    if( RecNum < 0 || RecNum >= pBase.Count)
				    SetUndefined();
			    else
				    pBase.Read( RecNum, SubRecord);
		    }

		    return this;
	    }

        private void ValidateBaseRef()
        {
            if (pBase == null)
                pBase = BaseCollection.BaseOpen(BaseType, sBase);
        }
    }

}
