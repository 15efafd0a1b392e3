/*
 * Reads a file stored inside a volume, whose contents lie in up to 256 clusters spread through the
 * volume. The constructor finds the file's directory entry, and SetRecSize must be called next to
 * load its cluster table and sizes. Reads then map a byte position in the file to volume addresses
 * through that table. The current position is kept in bytes, set by Seek in whole records, and
 * advanced by every read.
 */
using System;
using System.IO;

namespace Rendario.Chess.CADB
{
	// ==============================================================
	// =================    VolumeArray  ============================
	// ==============================================================

	public class VolumeArray: AbstractArray
	{
        // state
		private Volume volume;
		private ByteDiskArray br;
		private string FileName;
		private VolumeDirEntry DirEntry;
		private int DirEntryNum;
		private int NClusters;
        private int currentIndex;

		// data
        private VolumeFATEntry [] FAT = new VolumeFATEntry[256];

		// functional 
		public VolumeArray (string name, Volume baseVolume, int DirID)
		{
			volume = baseVolume;
			br = baseVolume.FilePointer;
			FileName = name;

			// int.MinValue selects the volume's root entry and skips the name and directory
			// checks.
			if( DirID != int.MinValue)
			{
				if( DirID < 0)
					throw ( new Exception("ARRAY_InvalidVolumeDirectoryID"));
				if( name.Length == 0)
					throw (new Exception("ARRAY_EmptyFileName"));
			}

            DirEntryNum = -1;
			if( DirID != int.MinValue )
			{
                // Matches the first entry with the exact name and directory id; if none matches,
                // the constructor throws.
                for (int i = 0; i < volume.Directory.Length; i++)
                {
                    VolumeDirEntry dirEntry = volume.Directory[i];
                    if (dirEntry.FName == name && dirEntry.DirID == DirID)
                    {
                        DirEntryNum = i;
                        break;
                    }
                }

                if (DirEntryNum == -1)
					throw (new Exception("ARRAY_FileNotFound"));
			}
		}

        public override void SetRecSize(int recSize)
        {
            if (recSize <= 0)
                throw new ArgumentException("Specified record size isn't valid", "recSize");

            if (DirEntryNum < 0)
                DirEntry = volume.Header.RootDirEntry;
            else
                DirEntry = volume.Directory[DirEntryNum];

            recordSize = recSize;

            sizeInBytes = DirEntry.FSize;
            sizeInRecords = sizeInBytes / recordSize;
            NClusters = 0;

            // Each of up to four table clusters holds 64 entries. FileAddr accumulates lengths so
            // each entry records where its bytes start in the file; e.g. lengths 100, 50 and 200
            // give starts 0, 100 and 150. A zero cluster address skips its 64 entries and leaves
            // them as they were.
            int fileAddr = 0;
            FATClusterStruct[] fc = new FATClusterStruct[64];
            for (int i = 0; i < 4; i++)
            {
                if (DirEntry.FATClusterAddr[i] != 0)
                {
                    br.ReadTo(DirEntry.FATClusterAddr[i], typeof(FATClusterStruct), fc, 64);
                    for (int j = 0; j < 64; j++)
                    {
                        int k = i * 64 + j;
                        FAT[k].FileAddr = fileAddr;
                        FAT[k].HeapAddr = fc[j].HeapAddr;
                        FAT[k].Len = fc[j].Len;
                        FAT[k].Modified = false;
                        fileAddr += FAT[k].Len;
                        // Only entries with a non-zero length are counted, and the reader searches
                        // just the first NClusters entries.
                        if (FAT[k].Len > 0) NClusters++;
                    }
                }
            }
        }

		// reading
		public override void ReadBytesTo( byte[] target, int offset, int nBytes)
		{
			// The position advances by nBytes before any copying is done.
			int ind = currentIndex;
			currentIndex += nBytes;
			int nBytesToRead = nBytes;
			int lb = -1;
			int rb = NClusters -1;

            if (nBytesToRead > 0)
            {
                // Binary search keeps FAT[lb].FileAddr <= ind < FAT[rb].FileAddr and ends with lb
                // on the cluster holding ind. With starts 0, 100 and 150 and ind 120, it probes
                // entry 0, then entry 1, and stops at lb = 1. A position at or past the last start
                // goes straight to the last cluster.
                if (ind < FAT[rb].FileAddr)
                {
                    while (rb - lb > 1)
                    {
                        int newi = (lb + rb) / 2;
                        if (ind >= FAT[newi].FileAddr)
                            lb = newi;
                        else
                            rb = newi;
                    }
                }
                else
                    lb = rb;

                // Copies the rest of the current cluster, then continues from the start of each
                // following cluster until nBytes are read. E.g. ind 120 in a 50-byte cluster
                // starting at 100 first reads at most 30 bytes from HeapAddr + 20.
                while (nBytesToRead > 0)
                {
                    int diskAddr = FAT[lb].HeapAddr + ind - FAT[lb].FileAddr;
                    int nn = Math.Min(FAT[lb].Len - (ind - FAT[lb].FileAddr), nBytesToRead);
                    br.ReadBytesTo(diskAddr, target, offset, nn);
                    lb++;
                    ind += nn;
                    nBytesToRead -= nn;
                    offset += nn;
                }
            }
        }

        public MemoryStream ReadToStream(int nRecords)
        {
            return new MemoryStream(this.ReadBytes(nRecords * recordSize));
        }
        
        public MemoryStream ReadBytesToStream(int nBytes)
        {
            return new MemoryStream(this.ReadBytes(nBytes));
        }

        public override object Read()
		{
			if( recordType == null) return null;			// return null for sequential arrays

			// The record type needs a parameterless constructor; one record's bytes are read into
			// memory and parsed by the object.
			IReadable obj = Activator.CreateInstance( recordType) as IReadable;
				
			if( obj == null)
				throw (new Exception("Record type must be IReadable"));

            MemoryArray ma = new MemoryArray(ReadToStream(1));
            obj.ReadFrom(ma);
            ma.Close();

            return obj;
		}

		public override byte ReadByte()
		{
			byte[] b= new byte[1];
			ReadBytesTo(b, 0, 1);

			return b[0];
		}

		public override int ReadInt32()
		{
            // BinaryReader reads the four bytes as a little-endian integer.
            BinaryReader reader = new BinaryReader(ReadBytesToStream(4));
            int value = reader.ReadInt32();
            reader.Close();

            return value;
        }

        public override string ReadString(int len)
        {
            MemoryArray ar = new MemoryArray(ReadBytesToStream(len));

            return ar.ReadString(len);
        }

        public override void Seek(int pos)
        {
            // pos is a record number; e.g. record size 8 and pos 3 set the byte position to 24.
            if (pos < 0 || pos >= SizeInRecords)
                throw (new ArgumentOutOfRangeException("Seek position is out of range"));

            currentIndex = pos * recordSize;
        }

        public MemoryArray CreateMemoryArray()
        {
            // With record size 1, the call below requests sizeInBytes bytes, the whole file
            // length, starting at the current position.
            if( recordSize != 1)
                throw (new Exception ("For this call to be valid record size should be equal to 1"));

            MemoryArray res = new MemoryArray( ReadToStream(sizeInBytes));
            res.SetRecSize(1);
            return res;
        }

        /// <summary>
        /// One stored cluster table entry: the volume address, then the length, read in that order.
        /// </summary>
        class FATClusterStruct : IReadable
        {
            public int HeapAddr;
            public int Len;

            public void ReadFrom(IBasicTypeReader ar)
            {
                HeapAddr = ar.ReadInt32();
                Len = ar.ReadInt32();
            }
        }

    }

    /// <summary>
    /// FileAddr is where the cluster starts within the file, HeapAddr is where it starts in the
    /// volume, and Len is its byte count.
    /// </summary>
    public struct VolumeFATEntry
    {
        public int FileAddr;
        public int HeapAddr;
        public int Len;
        public bool Modified;
    }
}
