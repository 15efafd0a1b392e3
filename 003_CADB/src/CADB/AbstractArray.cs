/*
 * Defines how records are read from bytes, 32-bit integers and fixed-length strings:
 * IBasicTypeReader lists those three reads, and AbstractArray adds whole-record reads, a record
 * count derived from the byte size, and seeking by record index. A subclass sets sizeInBytes
 * first, because SetRecSize recomputes the count from it.
 */
using System;

namespace Rendario.Chess.CADB
{
    /// <summary>
    /// Reads the basic types that IReadable records are made of.
    /// </summary>
    public interface IBasicTypeReader
    {
        byte ReadByte();
        int ReadInt32();
        string ReadString(int len);
    }

    // ==============================================================
    // =================    AbstractArray  ==========================
    // ==============================================================

    /// <summary>
    /// An array of records of one size, read from its current position.
    /// </summary>
    public abstract class AbstractArray : IBasicTypeReader
    {
        /// <summary>
        /// Starts at 1, so until SetRecSize is called the record count equals the byte count.
        /// </summary>
        protected int recordSize = 1;
        protected int sizeInBytes;
        protected int sizeInRecords;
        protected Type recordType;

        public int SizeInRecords { get { return sizeInRecords; } }

        public virtual void SetRecSize(int recSize)
        {
            if (recSize <= 0)
                throw new ArgumentException("Specified record size isn't valid", "recSize");

            recordSize = recSize;
            // Integer division drops a trailing partial record: 10 bytes with record size 4 gives
            // 2 records.
            sizeInRecords = sizeInBytes / recordSize;
        }

        /// <summary>
        /// Allocates exactly nBytes and lets the subclass fill it from its current position.
        /// </summary>
        public byte[] ReadBytes(int nBytes)
        {
            byte[] res = new byte[nBytes];
            ReadBytesTo(res, 0, nBytes);
            return res;
        }

        public abstract void ReadBytesTo(byte[] target, int offset, int nBytes);
        public abstract object Read();
        public abstract byte ReadByte();
        public abstract int ReadInt32();
        public abstract string ReadString(int len);
        public abstract void Seek(int pos);
    }
}
