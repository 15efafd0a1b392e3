namespace Rendario.Chess.CADB
{
    // ==============================================================
    // =================    Volume  =================================
    // ==============================================================

    /// <summary>
    /// A volume of the base file: its files' directory, each file a chain of clusters.
    /// </summary>
    public class Volume
    {
        public ByteDiskArray FilePointer;
        public VolumeHeader Header = new VolumeHeader();
        public VolumeDirEntry[] Directory = new VolumeDirEntry[0];
    }

    public class VolumeHeader
    {
        public VolumeDirEntry RootDirEntry = new VolumeDirEntry();
    }

    public class VolumeDirEntry
    {
        public string FName;
        public int DirID;
        public int FSize;
        public int[] FATClusterAddr = new int[4];    // addresses of the FAT clusters, 64 entries each
    }
}
