using System;

namespace Rendario.Chess.CADB
{
    // ==============================================================
    // =================    ChessDataProBase  =======================
    // ==============================================================

    /// <summary>
    /// A ChessDataPro base (base type 0).
    /// The ChessDataPro container layout, which this class would read into a Volume,
    /// is not in the code and no public source holds it, so no file is read here:
    /// Opened stays false and BaseCollection.BaseOpen returns null for the base.
    /// </summary>
    public class ChessDataProBase : Base
    {
        private Base host;
        private string name;

        public ChessDataProBase(Base host, string name)
        {
            this.host = host;
            this.name = name;
            opened = false;
        }

        public override int Count { get { return 0; } }

        public override void Read(int recNum, Record record)
        {
            throw (new Exception("BASE_NotOpened"));
        }

        public override int NEmbeddedBases() { return 0; }

        public override string EmbeddedBaseName(int index)
        {
            throw (new ArgumentOutOfRangeException("index"));
        }

        public override Base EBOpen(string name)
        {
            return new ChessDataProBase(this, name);
        }
    }
}
