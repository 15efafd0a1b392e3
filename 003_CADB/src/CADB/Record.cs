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
}
