/*
 * Opens the base file read-only and reads at absolute byte addresses. ReadBytesTo and ReadTo first
 * move the stream to the given address and then read. ReadTo builds each record by instantiating
 * the given type and passing this object to the record's ReadFrom. The record then reads through
 * the ReadByte, ReadInt32 and ReadString methods here, which continue from wherever the stream
 * stands.
 */
using System;
using System.IO;

namespace Rendario.Chess.CADB
{
    // ==============================================================
    // =================    ByteDiskArray  ==========================
    // ==============================================================

    /// <summary>
    /// The base file, read at byte addresses.
    /// </summary>
    public class ByteDiskArray : IBasicTypeReader
    {
        private BinaryReader reader;

        public ByteDiskArray(string fileName)
        {
            reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
        }

        public void ReadBytesTo(int addr, byte[] target, int offset, int nBytes)
        {
            reader.BaseStream.Position = addr;
            // A short read throws instead of leaving the rest of target unfilled.
            if (reader.Read(target, offset, nBytes) < nBytes)
                throw new EndOfStreamException();
        }

        /// <summary>
        /// Reads count records of recordType, one after another from addr.
        /// </summary>
        public void ReadTo(int addr, Type recordType, IReadable[] target, int count)
        {
            reader.BaseStream.Position = addr;
            for (int i = 0; i < count; i++)
            {
                // The true argument lets Activator use a non-public parameterless constructor.
                target[i] = (IReadable)Activator.CreateInstance(recordType, true);
                target[i].ReadFrom(this);
            }
        }

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public string ReadString(int len)
        {
            // Reads len bytes and decodes them in a MemoryArray, one byte to one character, so
            // both arrays turn the same bytes into the same string.
            return new MemoryArray(new MemoryStream(reader.ReadBytes(len))).ReadString(len);
        }
    }
}
