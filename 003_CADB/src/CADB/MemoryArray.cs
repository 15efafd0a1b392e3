/*
 * Serves AbstractArray reads from a stream already in memory. Every typed read goes through
 * ReadBytes and ReadBytesTo at the stream's current position, and Seek moves that position by
 * whole records. ReadInt32 decodes with BitConverter in the machine's byte order. ReadString maps
 * each byte to the character with the same code, so bytes above 0x7F become the Latin-1 range.
 */
using System;
using System.IO;

namespace Rendario.Chess.CADB
{
    // ==============================================================
    // =================    MemoryArray  ============================
    // ==============================================================

    /// <summary>
    /// An array over bytes already read into memory.
    /// </summary>
    public class MemoryArray : AbstractArray
    {
        private MemoryStream stream;

        public MemoryArray(MemoryStream stream)
        {
            this.stream = stream;
            sizeInBytes = (int)stream.Length;
            // With the default record size of 1, the record count starts equal to the byte length.
            sizeInRecords = sizeInBytes;
        }

        public override void ReadBytesTo(byte[] target, int offset, int nBytes)
        {
            // A short read throws, so callers never see a partly filled buffer.
            if (stream.Read(target, offset, nBytes) < nBytes)
                throw new EndOfStreamException();
        }

        public override object Read()
        {
            // Returns one record as a byte array of recordSize, boxed as object.
            return ReadBytes(recordSize);
        }

        public override byte ReadByte()
        {
            return ReadBytes(1)[0];
        }

        public override int ReadInt32()
        {
            return BitConverter.ToInt32(ReadBytes(4), 0);
        }

        // one byte a character, as VarStringField reads them
        public override string ReadString(int len)
        {
            byte[] data = ReadBytes(len);
            char[] chars = new char[len];
            for (int i = 0; i < len; i++)
                chars[i] = (char)data[i];
            return new string(chars);
        }

        public override void Seek(int pos)
        {
            // pos is a record index, not a byte offset. With 10 bytes and record size 4, only 0
            // and 1 are accepted.
            if (pos < 0 || pos >= SizeInRecords)
                throw (new ArgumentOutOfRangeException("Seek position is out of range"));

            // Converts the index to bytes: position 2 with record size 4 lands on byte 8.
            stream.Position = pos * recordSize;
        }

        public void Close()
        {
            stream.Close();
        }
    }
}
