namespace Rendario.Chess.CADB
{
    // ==============================================================
    // =================    Base  ===================================
    // ==============================================================

    /// <summary>
    /// An opened base: its records and the bases embedded in it.
    /// </summary>
    public abstract class Base
    {
        protected bool opened;

        public bool Opened { get { return opened; } }

        public abstract int Count { get; }
        public abstract void Read(int recNum, Record record);
        public abstract int NEmbeddedBases();
        public abstract string EmbeddedBaseName(int index);
        public abstract Base EBOpen(string name);
    }
}
