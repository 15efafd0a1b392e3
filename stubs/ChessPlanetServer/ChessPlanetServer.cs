// Stand-in for the Chess Planet game server, which cannot be had here: a plain server, in memory,
// that speaks the client's protocol (zero-terminated UTF-8 XML over TCP)
// so that the program's jobs run end to end. Built on the project's own TcpServer (002) and
// Rules (005). Accounts, players, challenges and games live only while it runs.
// Start: mono ChessPlanetServer.exe [port]   (default 8484, the port config.dat names)
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

using Rendario.Chess.Gamer;
using Rendario.SocketLibrary;

namespace Rendario.Chess.PocketChessPlanet.Server
{
  /// <summary>
  /// The stand-in Chess Planet server
  /// </summary>
  public class ChessPlanetServer
  {
    public const int DefaultPort = 8484;

    private class Account
    {
      public string Login, Password;
      public int Bullet = 1500, Blitz = 1500, Standard = 1500;
    }

    private class Session
    {
      public int Handle;
      public BasicTcpSocket Socket;
      public List<byte> Buffer = new List<byte>();
      public string Login;
      public Account Account;
      public string Reg = "all";
      public int MinRating = 0, MaxRating = 9999;
    }

    private class Challenge
    {
      public int ID;
      public string Kind, Target, Color;
      public Session Author;
      public int Time, Inc;
      public bool Rated;
      public List<Session> DeclinedBy = new List<Session>();
    }

    private class GameState
    {
      public int ID;
      public Session[] Players = new Session[2];
      public string[] Names = new string[2];
      public int[] Ratings = new int[2];
      public int[] Clocks = new int[2];
      public int Time, Inc;
      public bool Rated;
      public Rules Position = new Rules();
      public StringBuilder Moves = new StringBuilder();
      public int MoveNumber = 1;
      public DateTime LastMove = DateTime.Now;
      public bool Finished;
      public int DrawBy = -1, AbortBy = -1;
      public List<Session> Observers = new List<Session>();
    }

    private TcpServer server;
    private object sync = new object();
    private Dictionary<int, Session> sessions = new Dictionary<int, Session>();
    private Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    private List<Challenge> challenges = new List<Challenge>();
    private List<GameState> games = new List<GameState>();
    private int lastGuest, lastChallenge, lastGame;

    public static void Main(string[] args)
    {
      ChessPlanetServer server = new ChessPlanetServer();
      server.Start(args.Length > 0 ? Convert.ToInt32(args[0]) : DefaultPort);
      Console.WriteLine("Chess Planet stand-in server on port {0}; Ctrl+C stops it", server.server.Port);
      System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public void Start(int port)
    {
      server = new TcpServer(port);
      server.ClientSocketMessageReceived += new TcpServer.ClientSocketMessage(server_ClientSocketMessageReceived);
      server.ClientSocketDisconnect += new TcpServer.ClientSocketDisconnectHandler(server_ClientSocketDisconnect);
      server.StartListen();
      if (!server.Listening)
        throw new InvalidOperationException("Cannot listen on port " + port);
    }

    public void Stop()
    {
      server.StopListen();
    }

    #region Transport

    private Session GetSession(int handle)
    {
      Session session;
      if (!sessions.TryGetValue(handle, out session))
      {
        session = new Session();
        session.Handle = handle;
        sessions[handle] = session;
      }
      return session;
    }

    private void server_ClientSocketMessageReceived(object sender, SocketMessageArgs args)
    {
      lock (sync)
      {
        Session session = GetSession(args.Socket.Handle);
        session.Socket = args.Socket;
        for (int i = 0; i < args.Length; i++)
        {
          if (args.SocketMessage[i] != 0)
          {
            session.Buffer.Add(args.SocketMessage[i]);
            continue;
          }
          string text = Encoding.UTF8.GetString(session.Buffer.ToArray());
          session.Buffer.Clear();
          try
          {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            foreach (XmlAttribute a in doc.DocumentElement.Attributes)
              attributes[a.Name.ToLower()] = a.Value;
            Handle(session, doc.DocumentElement.Name, attributes);
          }
          catch (XmlException)
          {
          }
        }
      }
    }

    private void server_ClientSocketDisconnect(object sender, EventArgs args)
    {
      lock (sync)
      {
        int handle;
        try
        {
          handle = ((BasicTcpSocket)sender).Handle;
        }
        catch (ObjectDisposedException)
        {
          return;
        }
        Session session;
        if (sessions.TryGetValue(handle, out session))
          EndSession(session);
      }
    }

    private static string Element(string name, params object[] attributes)
    {
      StringBuilder sb = new StringBuilder("<" + name);
      for (int i = 0; i + 1 < attributes.Length; i += 2)
        sb.AppendFormat(" {0}=\"{1}\"", attributes[i], SecurityElement.Escape(Convert.ToString(attributes[i + 1])));
      return sb.Append("/>").ToString();
    }

    private static string Group(string name, List<string> children)
    {
      return "<" + name + ">" + string.Concat(children.ToArray()) + "</" + name + ">";
    }

    private void Send(Session session, string xml)
    {
      if (session == null || !sessions.ContainsKey(session.Handle))
        return;
      byte[] body = Encoding.UTF8.GetBytes(xml);
      byte[] message = new byte[body.Length + 1];
      body.CopyTo(message, 0);
      try
      {
        session.Socket.Send(message, message.Length);
      }
      catch (System.Net.Sockets.SocketException)
      {
        // the client has gone; its disconnect ends the session
      }
      catch (ObjectDisposedException)
      {
      }
    }

    private IEnumerable<Session> Online
    {
      get
      {
        foreach (Session s in new List<Session>(sessions.Values))
          if (s.Login != null)
            yield return s;
      }
    }

    private Session FindOnline(string login)
    {
      foreach (Session s in Online)
        if (string.Equals(s.Login, login, StringComparison.OrdinalIgnoreCase))
          return s;
      return null;
    }

    private void EndSession(Session session)
    {
      foreach (Challenge c in challenges.ToArray())
        if (c.Author == session)
          RemoveChallenge(c);
      foreach (GameState g in games)
        g.Observers.Remove(session);
      sessions.Remove(session.Handle);
    }

    #endregion

    private void Handle(Session session, string name, Dictionary<string, string> a)
    {
      string value;
      Func<string, string> at = delegate(string key) { return a.TryGetValue(key, out value) ? value : ""; };
      if (session.Login == null && name != "connect" && name != "login" && name != "guest" && name != "register" && name != "disconnect")
        return;
      switch (name)
      {
        case "connect":
          Send(session, Element("connect"));
          break;
        case "register":
          if (at("login").Trim() == "" || accounts.ContainsKey(at("login")) || at("login").StartsWith("guest"))
            Send(session, Element("regfail", "error", "Login '" + at("login") + "' is empty or taken"));
          else
          {
            Account account = new Account();
            account.Login = at("login");
            account.Password = at("pass");
            accounts[account.Login] = account;
            Send(session, Element("regok", "login", account.Login));
          }
          break;
        case "login":
          Account known;
          if (!accounts.TryGetValue(at("login"), out known) || known.Password != at("pass") || FindOnline(at("login")) != null)
            Send(session, Element("disconnect", "error", "Wrong login or password"));
          else
            LogIn(session, known.Login, known);
          break;
        case "guest":
          LogIn(session, "guest" + (++lastGuest), null);
          break;
        case "disconnect":
          EndSession(session);
          break;
        case "getplayersfilter":
          Send(session, Element("playersfilter", "reg", session.Reg, "minrating", session.MinRating, "maxrating", session.MaxRating));
          break;
        case "playersfilter":
          session.Reg = at("reg");
          session.MinRating = Convert.ToInt32(at("minrating"));
          session.MaxRating = Convert.ToInt32(at("maxrating"));
          SendPlayers(session);
          break;
        case "getplayers":
          SendPlayers(session);
          break;
        case "shout":
          foreach (Session s in Online)
            if (s != session)
              Send(s, Element("text", "kind", "shout", "msg", at("msg"), "t1", session.Login, "t2", "shouts:"));
          break;
        case "tell":
          Session to = FindOnline(at("login"));
          if (to != null)
            Send(to, Element("text", "kind", "tell", "msg", at("msg"), "t1", session.Login, "t2", "tells you:"));
          else
            Send(session, Element("text", "kind", "system", "msg", at("login") + " is not online"));
          break;
        case "challenge":
          AddChallenge(session, at("kind"), at("login"), Convert.ToInt32(at("time")), Convert.ToInt32(at("inc")), at("rated") == "true", at("color"));
          break;
        case "getchall":
          List<string> visible = new List<string>();
          foreach (Challenge c in challenges)
            if (Sees(session, c))
              visible.Add(ChallengeElement(c, session));
          Send(session, Group("challenges", visible));
          break;
        case "removechall":
        case "declinech":
        case "acceptch":
          Challenge found = challenges.Find(delegate(Challenge c) { return c.ID.ToString() == at("id") && Sees(session, c); });
          if (found == null)
            break;
          if (name == "removechall" && found.Author == session)
            RemoveChallenge(found);
          else if (name == "declinech" && found.Author != session)
            Decline(session, found);
          else if (name == "acceptch" && found.Author != session)
            Accept(session, found);
          break;
        case "getgames":
          List<string> list = new List<string>();
          foreach (GameState g in games)
            list.Add(Element("g", "id", g.ID, "white", g.Names[0], "black", g.Names[1], "wrat", g.Ratings[0], "brat", g.Ratings[1],
              "time", g.Time, "inc", g.Inc, "status", g.Finished ? "F" : "P"));
          Send(session, Group("games", list));
          break;
        default:
          GameState game = games.Find(delegate(GameState g) { return g.ID.ToString() == at("id"); });
          if (game != null)
            HandleGame(session, name, game, at("move"));
          break;
      }
    }

    private void LogIn(Session session, string login, Account account)
    {
      session.Login = login;
      session.Account = account;
      int count = 0;
      foreach (Session s in Online)
        count++;
      Send(session, Element("loginok", "login", login, "rights", 0, "players", count));
    }

    private void SendPlayers(Session session)
    {
      List<string> list = new List<string>();
      foreach (Session s in Online)
      {
        Account acc = s.Account ?? new Account();
        int best = Math.Max(acc.Bullet, Math.Max(acc.Blitz, acc.Standard));
        bool guest = s.Account == null;
        if ((session.Reg == "registered" && guest) || (session.Reg.StartsWith("guest") && !guest) || best < session.MinRating || best > session.MaxRating)
          continue;
        string status = "U";
        if (games.Exists(delegate(GameState g) { return !g.Finished && Array.IndexOf(g.Players, s) >= 0; }))
          status = "P";
        else if (challenges.Exists(delegate(Challenge c) { return c.Author == s; }))
          status = "L";
        list.Add(Element("p", "login", s.Login, "flags", status, "bullet", acc.Bullet, "blitz", acc.Blitz, "standard", acc.Standard));
      }
      Send(session, Group("players", list));
    }

    #region Challenges

    private static string TimeType(int time, int inc)
    {
      int seconds = time * 60 + inc * 40;
      return seconds < 180 ? "bullet" : seconds < 900 ? "blitz" : "standard";
    }

    private static int Rating(Account account, string timeType)
    {
      if (account == null)
        return 0;
      return timeType == "bullet" ? account.Bullet : timeType == "blitz" ? account.Blitz : account.Standard;
    }

    private bool Sees(Session session, Challenge c)
    {
      if (c.Author == session)
        return true;
      if (c.DeclinedBy.Contains(session))
        return false;
      return c.Kind == "seek" || string.Equals(c.Target, session.Login, StringComparison.OrdinalIgnoreCase);
    }

    private string ChallengeElement(Challenge c, Session viewer)
    {
      string timeType = TimeType(c.Time, c.Inc);
      return Element("chall", "id", c.ID, "kind", c.Author == viewer ? "own" : c.Kind, "login", c.Author.Login,
        "rating", Rating(c.Author.Account, timeType), "time", c.Time, "inc", c.Inc, "timetype", timeType,
        "rated", c.Rated ? "true" : "false", "color", c.Color);
    }

    private void AddChallenge(Session author, string kind, string target, int time, int inc, bool rated, string color)
    {
      if (kind == "chall" && FindOnline(target) == null)
      {
        Send(author, Element("text", "kind", "system", "msg", target + " is not online"));
        return;
      }
      Challenge c = new Challenge();
      c.ID = ++lastChallenge;
      c.Kind = kind == "chall" ? "chall" : "seek";
      c.Target = target;
      c.Author = author;
      c.Time = time;
      c.Inc = inc;
      c.Rated = rated;
      c.Color = color;
      challenges.Add(c);
      foreach (Session s in Online)
        if (Sees(s, c))
          Send(s, ChallengeElement(c, s));
    }

    private void RemoveChallenge(Challenge c)
    {
      foreach (Session s in Online)
        if (Sees(s, c))
          Send(s, Element("challremoved", "id", c.ID));
      challenges.Remove(c);
    }

    private void Decline(Session session, Challenge c)
    {
      if (c.Kind == "seek")
      {
        Send(session, Element("challremoved", "id", c.ID));
        c.DeclinedBy.Add(session);
        return;
      }
      Send(c.Author, Element("text", "kind", "system", "msg", session.Login + " declines your challenge"));
      RemoveChallenge(c);
    }

    private void Accept(Session session, Challenge c)
    {
      RemoveChallenge(c);
      GameState g = new GameState();
      g.ID = ++lastGame;
      int authorSide = c.Color == "black" ? 1 : 0;
      g.Players[authorSide] = c.Author;
      g.Players[1 - authorSide] = session;
      string timeType = TimeType(c.Time, c.Inc);
      for (int side = 0; side < 2; side++)
      {
        g.Names[side] = g.Players[side].Login;
        g.Ratings[side] = Rating(g.Players[side].Account, timeType);
        g.Clocks[side] = c.Time * 60000;
      }
      g.Time = c.Time;
      g.Inc = c.Inc;
      g.Rated = c.Rated;
      games.Add(g);
      Send(g.Players[0], OpenGame(g, "white"));
      Send(g.Players[1], OpenGame(g, "black"));
    }

    #endregion

    #region Games

    private string OpenGame(GameState g, string relation)
    {
      int[] clocks = (int[])g.Clocks.Clone();
      if (!g.Finished)
        clocks[g.Position.Player] -= (int)(DateTime.Now - g.LastMove).TotalMilliseconds;
      return Element("opengame", "id", g.ID, "white", g.Names[0], "black", g.Names[1], "wrat", g.Ratings[0], "brat", g.Ratings[1],
        "rated", g.Rated ? "true" : "false", "time", g.Time, "inc", g.Inc, "fen", g.Moves.Length == 0 ? "" : g.Position.EPD,
        "moves", g.Moves.ToString(), "wclock", clocks[0], "bclock", clocks[1], "relation", relation,
        "status", g.Finished ? "F" : "P", "countdown", 0);
    }

    private void ToGame(GameState g, string xml)
    {
      foreach (Session s in g.Players)
        Send(s, xml);
      foreach (Session s in g.Observers.ToArray())
        Send(s, xml);
    }

    private void StopGame(GameState g, string why)
    {
      g.Finished = true;
      ToGame(g, Element("stopgame", "id", g.ID, "event", why));
    }

    private void HandleGame(Session session, string name, GameState g, string move)
    {
      int side = Array.IndexOf(g.Players, session);
      if (name == "observe")
      {
        if (!g.Observers.Contains(session))
          g.Observers.Add(session);
        Send(session, OpenGame(g, "observe"));
        return;
      }
      if (name == "unobserve")
      {
        g.Observers.Remove(session);
        return;
      }
      if (side < 0 || g.Finished)
        return;
      int opponent = 1 - side;
      switch (name)
      {
        case "move":
          if (g.Position.Player == side && !FlagFell(g))
            MakeMove(g, side, move);
          break;
        case "stamp":
        case "movestamp":
          FlagFell(g);
          break;
        case "resign":
          StopGame(g, side == 0 ? "whiteresign" : "blackresign");
          break;
        case "draw":
        case "abort":
          if ((name == "draw" ? g.DrawBy : g.AbortBy) == opponent)
          {
            StopGame(g, name);
            break;
          }
          if (name == "draw")
            g.DrawBy = side;
          else
            g.AbortBy = side;
          Send(g.Players[opponent], Element(name, "id", g.ID));
          break;
        case "declprop":
          g.DrawBy = g.AbortBy = -1;
          Send(g.Players[opponent], Element("declprop", "id", g.ID));
          break;
      }
    }

    /// <summary>
    /// The side to move has run out of time
    /// </summary>
    private bool FlagFell(GameState g)
    {
      int side = g.Position.Player;
      if (g.Clocks[side] - (DateTime.Now - g.LastMove).TotalMilliseconds > 0)
        return false;
      StopGame(g, side == 0 ? "flagwhite" : "flagblack");
      return true;
    }

    private void MakeMove(GameState g, int side, string text)
    {
      Rules pos = g.Position;
      if (text == null || text.Length < 4)
        return;
      Move mv = pos.FlashStringToMove(text);
      byte[] targets = pos.TryToSelect(mv.OldPos) ? pos.GenerateMoves(mv.OldPos) : null;
      if (targets == null || Array.IndexOf(targets, mv.NewPos) < 0)
        return;
      pos.FormSourceFlags(ref mv);
      pos.MakeMove(mv);
      pos.FormMateFlags(ref mv);
      pos.TurnColor();

      DateTime now = DateTime.Now;
      g.Clocks[side] -= (int)(now - g.LastMove).TotalMilliseconds - g.Inc * 1000;
      g.LastMove = now;
      if (g.DrawBy == 1 - side)
        g.DrawBy = -1;
      if (g.AbortBy == 1 - side)
        g.AbortBy = -1;

      string fmt = side == 0 ? g.MoveNumber + ". " + mv.AsString : mv.AsString;
      if (side == 1)
        g.MoveNumber++;
      g.Moves.Append(fmt).Append(' ');
      ToGame(g, Element("move", "id", g.ID, "mv", mv.AsFlashString, "fmt", fmt, "clock", g.Clocks[side]));

      switch (pos.TestForMates())
      {
        case PositionResult.WhiteMated: StopGame(g, "blackmate"); break;
        case PositionResult.BlackMated: StopGame(g, "whitemate"); break;
        case PositionResult.StaleMate: StopGame(g, "stalemate"); break;
        default:
          if (!pos.HasMaterialToMate(PlayerColor.White, false) && !pos.HasMaterialToMate(PlayerColor.Black, false))
            StopGame(g, "drawnomaterial");
          break;
      }
    }

    #endregion
  }
}
