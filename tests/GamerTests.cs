/*
 * Exercises the chess library without any UI. Rules handles move generation, check and mate
 * detection and EPD output, and Anot builds a move tree with variations. PGNReader reads and
 * writes PGN, TimeControl and TimeController parse time-control tags and track clocks, and EPDFile
 * reads positions with commands. Positions come from FEN strings and moves from coordinate strings
 * such as e2e4. Results are checked as SAN, EPD prefixes or parsed fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rendario.Chess.Gamer;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// L1-L5: rules, game tree, PGN, time controls and EPD.
  /// </summary>
  public class GamerTests
  {
    /// <summary>
    /// Square index as taken by GenerateMoves and IsRightMove: rank times 16 plus file. For
    /// example, e2 = 1*16 + 4 = 20 and h8 = 7*16 + 7 = 119.
    /// </summary>
    private static byte Sq(string name)
    {
      return (byte)((name[1] - '1') * 16 + (name[0] - 'a'));
    }

    /// <summary>
    /// Applies each move in a fixed order: parse, fill source flags from the current position, make
    /// the move, set mate flags, then TurnColor. The mating move below is made by hand in the same
    /// order so its SAN can be checked.
    /// </summary>
    private static void Play(Rules rules, params string[] moves)
    {
      foreach (string text in moves)
      {
        Move mv = rules.FlashStringToMove(text);
        rules.FormSourceFlags(ref mv);
        rules.MakeMove(mv);
        rules.FormMateFlags(ref mv);
        rules.TurnColor();
      }
    }

    [Fact]
    public void RulesFromFenToMateAndEpd()
    {
      Rules rules = new Rules();
      rules.LoadFEN("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1");
      byte[] targets = rules.GenerateMoves(Sq("g1"));
      // Sorted before comparing, since the order GenerateMoves returns is not relied on. A knight
      // on g1 reaches only f3 and h3.
      Assert.Equal(new byte[] { Sq("f3"), Sq("h3") }, SortedCopy(targets));
      Assert.Equal(2, rules.GenerateMoves(Sq("e2")).Length);

      Play(rules, "f2f3", "e7e5", "g2g4");
      Assert.Equal(PositionResult.InProgress, rules.TestForMates());
      Move mate = rules.FlashStringToMove("d8h4");
      rules.FormSourceFlags(ref mate);
      rules.MakeMove(mate);
      rules.FormMateFlags(ref mate);
      rules.TurnColor();
      // FormMateFlags after MakeMove is what puts the # on the SAN.
      Assert.Equal("Qh4#", mate.AsString);
      Assert.Equal(PositionResult.WhiteMated, rules.TestForMates());
      Assert.True(rules.IsCheck());
      // Castling rights stay KQkq because no king or rook has moved.
      Assert.StartsWith("rnb1kbnr/pppp1ppp/8/4p3/6Pq/5P2/PPPPP2P/RNBQKBNR w KQkq", rules.EPD);
    }

    private static byte[] SortedCopy(byte[] values)
    {
      byte[] copy = (byte[])values.Clone();
      Array.Sort(copy);
      return copy;
    }

    [Fact]
    public void StalemateCastlingAndPromotion()
    {
      Rules stalemate = new Rules();
      // Black king on h8 with no legal move and not in check.
      stalemate.LoadFEN("7k/5Q2/6K1/8/8/8/8/8 b - - 0 1");
      Assert.Equal(PositionResult.StaleMate, stalemate.TestForMates());

      Rules castling = new Rules();
      castling.LoadFEN("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1");
      Assert.Contains(Sq("g1"), castling.GenerateMoves(Sq("e1")));
      Assert.Contains(Sq("c1"), castling.GenerateMoves(Sq("e1")));
      Play(castling, "e1g1");
      // After e1g1 the rook stands on f1 and only black's kq rights remain.
      Assert.StartsWith("r3k2r/8/8/8/8/8/8/R4RK1 b kq", castling.EPD);

      Rules promotion = new Rules();
      promotion.LoadFEN("8/4P3/8/8/8/k7/8/K7 w - - 0 1");
      // The promotion letter is kept in the flash string, and the pawn becomes a white queen on
      // e8.
      Move mv = promotion.FlashStringToMove("e7e8q");
      Assert.Equal("e7e8q", mv.AsFlashString);
      promotion.MakeMove(mv);
      Assert.StartsWith("4Q3/8/8/8/8/k7/8/K7 ", promotion.EPD);
    }

    [Fact]
    public void MaterialToMate()
    {
      Rules rules = new Rules();
      rules.LoadFEN("4k3/8/8/8/8/8/8/4K2R w K - 0 1");
      // King and rook can mate; a bare king cannot.
      Assert.True(rules.HasMaterialToMate(PlayerColor.White, false));
      Assert.False(rules.HasMaterialToMate(PlayerColor.Black, false));
      rules.LoadFEN("4k3/8/8/8/8/8/8/4KB2 w - - 0 1");
      // King and one bishop count as too little material.
      Assert.False(rules.HasMaterialToMate(PlayerColor.White, false));
    }

    [Fact]
    public void MoveStrings()
    {
      // No LoadFEN here, so Nf3 relies on new Rules() holding the initial position, with a knight
      // on g1.
      Rules rules = new Rules();
      Move mv = rules.FlashStringToMove("g1f3");
      rules.FormSourceFlags(ref mv);
      Assert.Equal("g1f3", mv.AsFlashString);
      Assert.Equal("Nf3", mv.AsString);
      Assert.Equal("g1f3", mv.LongString);
      Assert.Equal("g1f3", mv.FullString);
    }

    [Fact]
    public void GameTreeWithVariationsAndComments()
    {
      Anot game = new Anot();
      Move e4 = game.FlashStringToMove("e2e4");
      game.LnAdd(ref e4);
      Move e5 = game.FlashStringToMove("e7e5");
      game.LnAdd(ref e5);
      // Stepping back to move 1 makes c5 a variation of e5. Nf3 then continues that variation, so
      // MSString nests it in parentheses and GetNota follows the current line.
      game.LnGotoAB(1, true);
      Move c5 = game.FlashStringToMove("c7c5");
      Assert.True(game.LnAddAsVariant(ref c5));
      Move nf3 = game.FlashStringToMove("g1f3");
      game.LnAdd(ref nf3);
      Assert.Equal("( e4 ( c5 Nf3 ) e5 ) ", game.MSString);
      Assert.Equal(new string[] { "e4", "c5", "Nf3" }, game.GetNota());
    }

    /// <summary>
    /// One comment, one variation and one clock annotation in a single game.
    /// </summary>
    private const string GamePgn = "1. e4 e5 {good} 2. Nf3 (2. f4 exf4) 2... Nc6 {[%clk 0:01:40]} 1-0\n";

    [Fact]
    public void PgnReadAndWrittenBack()
    {
      PGNReader reader = new PGNReader();
      Dictionary<string, string> tags = new Dictionary<string, string>();
      tags["White"] = "Anna";
      tags["Result"] = "1-0";
      Assert.Equal(ErrorType.Ok, reader.ReadPGN(Encoding.ASCII.GetBytes(GamePgn), tags));
      Assert.Equal("1-0", reader.PGNResult);
      // Tag keys are looked up in lower case after reading.
      Assert.Equal("Anna", reader.Tags["white"]);

      string written = Encoding.ASCII.GetString(reader.WritePGNToBuffer());
      Assert.Contains("[White \"Anna\"]", written);
      Assert.Contains("1.e4 e5", written);
      Assert.Contains("{good}", written);
      // The written form drops the space after move numbers and the 2... before Nc6.
      Assert.Contains("1.e4 e5 {good} 2.Nf3 ( 2.f4 exf4 ) Nc6 {[%clk 0:01:40]} 1-0", written);
      Assert.Contains("[%clk 0:01:40]", written);
      // A copy made with the PGNReader constructor writes the same text.
      Assert.Equal(written, Encoding.ASCII.GetString(new PGNReader(reader).WritePGNToBuffer()));

      PGNReader zeros = new PGNReader();
      Assert.Equal(ErrorType.Ok, zeros.ReadPGN(Encoding.ASCII.GetBytes("1. e4 e5 2. Nf3 Nc6 3. Bc4 Bc5 4. 0-0 Nf6 1-0\n"), new Dictionary<string, string>()));
      // Castling written with zeros is read as O-O.
      Assert.Equal(new string[] { "e4", "e5", "Nf3", "Nc6", "Bc4", "Bc5", "O-O", "Nf6" }, zeros.GetNota());

      PGNReader comment = new PGNReader();
      comment.ReadPGN(Encoding.ASCII.GetBytes("1. e4 {This is\na comment} e5 *\n"), new Dictionary<string, string>());
      // A line break inside a comment is written back as a space.
      Assert.Contains("{This is a comment}", Encoding.ASCII.GetString(comment.WritePGNToBuffer()));
    }

    [Fact]
    public void PgnWithFenTagStartsFromThatPosition()
    {
      PGNReader reader = new PGNReader();
      Dictionary<string, string> tags = new Dictionary<string, string>();
      tags["FEN"] = "4k3/8/8/8/8/8/4P3/4K3 w - - 0 1";
      tags["SetUp"] = "1";
      Assert.Equal(ErrorType.Ok, reader.ReadPGN(Encoding.ASCII.GetBytes("1. e4 Kd7 *\n"), tags));
      Assert.StartsWith("4k3/8/8/8/8/8/4P3/4K3 w", reader.StartEPD);

      // A move number split from its move by a line break still parses.
      Assert.Equal(ErrorType.Ok, reader.ReadPGN(Encoding.ASCII.GetBytes("1.\ne4 Kd7 *\n"), tags));
      Assert.Equal(new string[] { "e4", "Kd7" }, reader.GetNota());
      // A body holding only a result is accepted and sets PGNResult.
      Assert.Equal(ErrorType.Ok, reader.ReadPGN(Encoding.ASCII.GetBytes("1-0\n"), tags));
      Assert.Equal("1-0", reader.PGNResult);
    }

    [Fact]
    public void TimeControlTagFields()
    {
      // 40 moves in 7200 seconds, then sudden death of 3600; the first control comes after 7200
      // seconds.
      TimeControl control = new TimeControl("40/7200:3600");
      Assert.Equal(TCFieldKind.MovesInTime, control.Fields[0].Kind);
      Assert.Equal(40, ((MovesInTimeTCField)control.Fields[0]).Moves);
      Assert.Equal(3600, ((SuddenDeathTCField)control.Fields[1]).Seconds);
      Assert.Equal(7200, control.TimeToFirstTimeControl);

      IncrementalTCField incremental = (IncrementalTCField)new TimeControl("300+5").Fields[0];
      Assert.Equal(300, incremental.Seconds);
      Assert.Equal(5, incremental.IncSeconds);
      Assert.Equal(TCFieldKind.SandClock, new TimeControl("*180").Fields[0].Kind);
      Assert.True(new TimeControl("?").IsUnknown);
      // "-" yields no time to a first control.
      Assert.Null(new TimeControl("-").TimeToFirstTimeControl);
    }

    [Fact]
    public void TimeControllerClocks()
    {
      TimeController game = new TimeController();
      Dictionary<string, string> tags = new Dictionary<string, string>();
      tags["TimeControl"] = "300+5";
      // Under 300+5, each clock is base minus elapsed plus increment: white 300 - 10 + 5 = 295,
      // black 300 - 20 + 5 = 285.
      game.ReadPGN(Encoding.ASCII.GetBytes("1. e4 {[%emt 0:00:10]} e5 {[%emt 0:00:20]} *\n"), tags);
      int white = 0, black = 0;
      Assert.True(game.LnGetClocks(ref white, ref black));
      Assert.Equal(295, white);
      Assert.Equal(285, black);

      // With clk values the clocks are read directly: 4:50 = 290 and 4:40 = 280. The d4 variation
      // does not count.
      game.ReadPGN(Encoding.ASCII.GetBytes("1. e4 {[%clk 0:04:50]} (1. d4) 1... e5 {[%clk 0:04:40]} *\n"), tags);
      Assert.True(game.LnGetClocks(ref white, ref black));
      Assert.Equal(290, white);
      Assert.Equal(280, black);

      // Clock values here are in milliseconds. After stepping back one move, the same move is
      // added again with 90000, and the written clock is 0:01:30.
      Move nf3 = game.FlashStringToMove("g1f3");
      game.AddMoveAsVariant(ref nf3, 100000);
      game.LnGotoAB(game.LnCur - 1, true);
      game.AddMoveAsVariant(ref nf3, 90000);
      string written = Encoding.ASCII.GetString(game.WritePGNToBuffer());
      Assert.Contains("Nf3 {[%clk 0:01:30]}", written);
    }

    [Fact]
    public void EpdFileEntriesAndCommands()
    {
      string file = Path.GetTempFileName();
      File.WriteAllLines(file, new string[] {
        "rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b KQkq e3 bm e5; id test1;",
        "4k3/8/8/8/8/8/8/4K2R w K - pm Rh1h8; points 5;" });
      EPDFile epd = new EPDFile(file);
      Assert.Equal(2, epd.Count);
      EPDEntry first = epd.GetEntry(0);
      Assert.Equal(PlayerColor.Black, first.Player);
      Assert.Equal("bm", first.Commands[0].Command);
      Assert.Equal("e5", first.Commands[0][0]);
      Assert.Equal("test1", first.Commands[1][0]);

      // The second line is parsed by EPDEntryObsolete; IsRightMove compares source and target
      // indices in the Sq form.
      EPDEntryObsolete obsolete = new EPDEntryObsolete(File.ReadAllLines(file)[1]);
      Assert.Equal(5, obsolete.Points);
      Assert.True(obsolete.IsRightMove(Sq("h1"), Sq("h8")));
      Assert.False(obsolete.IsRightMove(Sq("e1"), Sq("e2")));
      File.Delete(file);
    }
  }
}
