/*
 * Describes a record layout and builds records from it. A RecordPattern lists field descriptions,
 * and a Record creates one Field per entry through Field.Create. A record reports itself undefined
 * only when all of its fields are undefined.
 */
namespace Rendario.Chess.CADB
{
    public interface IReadable
    {
        void ReadFrom(IBasicTypeReader ar);
    }

    public struct DataFileInfo
    {
        public int NFields;
        public int StartFieldNum;
        public bool AllFixed;
        public int FixedRecordLength;
    }

    /// <summary>
    /// The fields of a record pattern.
    /// </summary>
    public class RecordPattern
    {
        public FieldInfo[] Fields;
    }

    /// <summary>
    /// One record: a field for each field of its pattern.
    /// </summary>
    public class Record
    {
        public Field[] Fields;

        /// <summary>
        /// Fields[i] always comes from pattern.Fields[i], so indexes stay matched to the pattern.
        /// </summary>
        public Record(RecordPattern pattern)
        {
            Fields = new Field[pattern.Fields.Length];
            for (int i = 0; i < Fields.Length; i++)
                Fields[i] = Field.Create(pattern.Fields[i]);
        }

        /// <summary>
        /// Returns at the first defined field; a record with zero fields counts as undefined.
        /// </summary>
        public bool IsUndefined()
        {
            foreach (Field field in Fields)
                if (!field.IsUndefined())
                    return false;
            return true;
        }

        /// <summary>
        /// The values returned by SetUndefined are discarded, so the fields in the array are never
        /// replaced.
        /// </summary>
        public void SetUndefined()
        {
            foreach (Field field in Fields)
                field.SetUndefined();
        }
    }
}
