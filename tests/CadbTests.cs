/*
 * Checks the chess-database reader through its public entry points. Field.Create picks the field
 * class from a FieldInfo, and the tests feed raw bytes to FieldProcessor. BaseCollection reuses
 * the slots of closed bases. ChessField turns a hand-built packed game body into a Nota.
 * VolumeArray reads a file that is scattered over clusters listed in a FAT.
 */
using System.Collections.Generic;
using System.Text;
using Rendario.Chess.CADB;
using Rendario.Chess.Gamer;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// L10: the chess-database reader's fields and bases.
  /// </summary>
  public class CadbTests
  {
    /// <summary>
    /// Field.Create chooses the concrete class from Type, and each test casts the result to the
    /// class it expects for that type code.
    /// </summary>
    private static Field Create(int type, int flags, object param)
    {
      FieldInfo info = new FieldInfo();
      info.Type = type;
      info.Flags = flags;
      info.Param = param;
      return Field.Create(info);
    }

    [Fact]
    public void FieldsDecode()
    {
      VarStringField name = (VarStringField)Create(1, 0, null);
      name.FieldProcessor(0, Encoding.ASCII.GetBytes("Tal"), null);
      Assert.Equal("Tal", name.Text);
      // An empty payload leaves the field undefined rather than holding an empty text.
      name.FieldProcessor(0, new byte[0], null);
      Assert.True(name.IsUndefined());

      GameResultField result = (GameResultField)Create(5, 0, null);
      result.FieldProcessor(0, new byte[] { 2 }, null);
      Assert.Equal(GameResult.WhiteWon, result.Result);
      Assert.Equal("1-0", result.ResultString);

      RecordPattern pattern = new RecordPattern();
      pattern.Fields = new FieldInfo[] { new FieldInfo() };
      pattern.Fields[0].Type = 1;
      // The pattern describes the referenced record as a single type-1 (string) field. Before any
      // bytes are read, the sub-record is undefined.
      LibRefField player = (LibRefField)Create(0, Rendario.Chess.CADB.Masks.LibRefIndexModeFlag, pattern);
      Assert.True(player.SubRecord.IsUndefined());
      player.FieldProcessor(0, new byte[] { 5, 1, 0 }, "players");
      // The three bytes are read low byte first: 5 + 1 × 256 = 261.
      Assert.Equal(261, player.RecNum);
      Assert.False(player.IsUndefined());
      // All three bytes 0xFF mark a missing reference and make the field undefined again.
      player.FieldProcessor(0, new byte[] { 0xff, 0xff, 0xff }, "players");
      Assert.True(player.IsUndefined());

      Assert.IsType<NullField>(Create(2, 0, null));
      // Setting CriterionFlag in the type code does not change the chosen class.
      Assert.IsType<VarStringField>(Create(1 | Field.CriterionFlag, 0, null));
    }

    [Fact]
    public void ClosedBaseIsNotFoundAndItsSlotIsReused()
    {
      Base first = new ChessDataProBase(null, "first.cdb");
      int index = BaseCollection.BaseAdd(0, "first.cdb", first, -1);
      Assert.Same(first, BaseCollection.BaseFind(0, "first.cdb"));
      BaseCollection.BaseClose(first);
      Assert.Null(BaseCollection.BaseFind(0, "first.cdb"));
      // After BaseClose the slot is free, so the next BaseAdd returns the same index.
      Assert.Equal(index, BaseCollection.BaseAdd(0, "second.cdb", new ChessDataProBase(null, "second.cdb"), -1));
    }

    private static byte[] GameBody()
    {
      List<byte> body = new List<byte>();
      body.Add(0xE6);                                   // new position
      // The piece list follows CFTables.CA2PListInitial: each entry is piece << 8 | 0x88 square,
      // written low byte first. Slot 33 is 18 + 15, the black king's slot, and 0x74 is rank 7,
      // file 4, which is e8.
      ushort[] list = new ushort[36];
      list[12] = 0x0400;                                // Ra1
      list[13] = 0x0407;                                // Rh1
      list[15] = 0x0604;                                // Ke1
      list[33] = 0x0674;                                // ke8
      foreach (ushort item in list)
      {
        body.Add((byte)(item & 0xff));
        body.Add((byte)(item >> 8));
      }
      body.AddRange(new byte[] { 0, 0, 0, 0 });         // move number, castling, en passant
      body.Add(0xD0);                                   // O-O
      body.Add(0xE7);                                   // (
      // Slot 15 is the king's slot. Reading the second byte as a signed step fits the named moves:
      // 0xFF is −1, so 0x74 (e8) becomes 0x73 (d8), and 0xF0 is −16, so e8 becomes 0x64 (e7).
      body.AddRange(new byte[] { 0xD4 + 15, 0xFF });    // Kd8
      body.Add(0xE8);                                   // )
      body.AddRange(new byte[] { 0xD4 + 15, 0xF0 });    // Ke7
      // The test reads this text back with AntGetComment(5, 0).
      body.AddRange(new byte[] { 0xEB, 5, 4 });         // text of type 4
      body.AddRange(Encoding.ASCII.GetBytes("good"));
      body.Add(0xED);                                   // end of game
      return body.ToArray();
    }

    [Fact]
    public void ChessFieldDecodesGameIntoNota()
    {
      ChessField field = (ChessField)Create(4, 0, null);
      Nota nota = new Nota();
      field.GameReader = nota;
      field.FieldProcessor(0, GameBody(), null);

      Assert.Equal("( O-O ( Kd8 ) Ke7 ) ", nota.MSString);
      // Square 0x00 is a1. The test accepts either rook code there.
      Assert.Contains(nota.Board[0x00], new byte[] { Figures.WRook, Figures.WUncastlingRook });
      Assert.Equal("good", nota.AntGetComment(5, 0));

      byte[] kingSideOnly = GameBody();
      // Index 75 = 1 code byte + 72 list bytes + 2, which is the castling byte. The value 1 gives
      // the start position white king-side castling only.
      kingSideOnly[1 + 72 + 2] = 1;                     // castling: K, both rooks at home
      field.FieldProcessor(0, kingSideOnly, null);
      Assert.Contains(" w K ", nota.StartEPD);
    }

    [Fact]
    public void VolumeArrayReadsThroughItsClusters()
    {
      string file = System.IO.Path.GetTempFileName();
      using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(System.IO.File.Create(file)))
      {
        // After 16 zero bytes, the FAT at offset 16 holds 64 entries of two little-endian ints
        // (address, length). The 72 padding bytes (600 − 16 − 512) bring the first cluster to 600,
        // and 96 zeros move the second cluster to 700.
        writer.Write(new byte[16]);
        writer.Write(600); writer.Write(4);             // FAT: 4 bytes at 600, then 6 bytes at 700
        writer.Write(700); writer.Write(6);
        writer.Write(new byte[62 * 8]);
        writer.Write(new byte[600 - 16 - 64 * 8]);
        writer.Write(Encoding.ASCII.GetBytes("ABCD"));
        writer.Write(new byte[96]);
        writer.Write(Encoding.ASCII.GetBytes("EFGHIJ"));
      }
      Volume volume = new Volume();
      volume.FilePointer = new ByteDiskArray(file);
      // FSize is 4 + 6 bytes, and the FAT address points at offset 16.
      volume.Header.RootDirEntry.FSize = 10;
      volume.Header.RootDirEntry.FATClusterAddr[0] = 16;
      VolumeArray array = new VolumeArray("", volume, int.MinValue);
      // With one-byte records, SizeInRecords equals the byte size, 10.
      array.SetRecSize(1);
      Assert.Equal(10, array.SizeInRecords);
      array.Seek(2);
      Assert.Equal((byte)'C', array.ReadByte());
      // This read crosses from the cluster at 600 into the cluster at 700 and skips the 96 zeros
      // in between.
      Assert.Equal("DEF", array.ReadString(3));
      Assert.Equal((byte)'G', array.ReadByte());
      array.Seek(0);
      // After Seek(0), the memory copy holds all 10 bytes from both clusters in order.
      Assert.Equal("ABCDEFGHIJ", array.CreateMemoryArray().ReadString(10));
    }
  }
}
