/*
 * Runs the main window of a networked chess client: it reads the server address, opens an
 * XMLClient connection, shows a modal login dialog, and then fills tabs for players, challenges,
 * games, chat and one open game. Server messages are only enqueued by the client callback under
 * queueLock. A 200 ms UI timer dequeues one message per tick and dispatches it by name to handlers
 * that rebuild lists or drive the game. A second timer redraws the clocks from AtomicTimer elapsed
 * time, sends keep-alive stamps and blinks offer buttons. MainForm_Resize repositions every
 * control for portrait or landscape and reloads board bitmaps sized for Program.ScaleFactor.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using Microsoft.WindowsCE.Forms;
using System.Net.Sockets;

using Rendario.Chess.Gamer;
using Rendario.Chess.PocketChessPlanet.Properties;
using Rendario.Controls;
using Rendario.Utility;

namespace Rendario.Chess.PocketChessPlanet
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miFileExit;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage usersPage;
		private System.Windows.Forms.TabPage gamesPage;
		private System.Windows.Forms.TabPage challengesPage;
		private System.Windows.Forms.TabPage chatPage;
		private System.Windows.Forms.TabPage gamePage;
		private System.Windows.Forms.ListView playersView;
		private System.Windows.Forms.ColumnHeader userNumberHeader;
		private System.Windows.Forms.ColumnHeader playerHeader;
		private System.Windows.Forms.ColumnHeader bulletHeader;
		private System.Windows.Forms.ColumnHeader blitzHeader;
		private System.Windows.Forms.ColumnHeader standardHeader;
		private System.Windows.Forms.ListView gamesView;
		private System.Windows.Forms.ColumnHeader gameStatusHeader;
		private System.Windows.Forms.ColumnHeader whiteHeader;
		private System.Windows.Forms.ColumnHeader blackHeader;
		private System.Windows.Forms.ColumnHeader wratHeader;
		private System.Windows.Forms.ColumnHeader bratHeader;
		private System.Windows.Forms.ColumnHeader timeHeader;
		private System.Windows.Forms.TextBox chatBox;
		private System.Windows.Forms.TextBox chatEnterBox;
		private System.Windows.Forms.ComboBox sayToCombo;
		private System.Windows.Forms.Button chatSendButton;
		private System.Windows.Forms.Label tellLabel;
		private System.Windows.Forms.Label toLabel;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Button filterButton;
		private System.Windows.Forms.Label playersLabel;
		private System.Windows.Forms.Label minRatingLabel;
		private System.Windows.Forms.RadioButton allButton;
		private System.Windows.Forms.RadioButton guestsButton;
		private System.Windows.Forms.RadioButton registeredButton;
		private System.Windows.Forms.Label maxRatingLabel;
		private System.Windows.Forms.NumericUpDown maxRatingBox;
		private System.Windows.Forms.NumericUpDown minRatingBox;
		private System.Windows.Forms.MenuItem miFileLogout;
		private System.Windows.Forms.MenuItem miSeparator1;
		private System.Windows.Forms.PictureBox logginInPicture;
		private System.Windows.Forms.PictureBox backPictureBox;
		private System.Windows.Forms.ListView challengesView;
		private System.Windows.Forms.ColumnHeader ratingHeader;
		private System.Windows.Forms.ColumnHeader loginHeader;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button addChallengeButton;
		private System.Windows.Forms.ComboBox opponentCombo;
		private System.Windows.Forms.Label opponentLabel;
		private System.Windows.Forms.NumericUpDown incUpDown;
		private System.Windows.Forms.NumericUpDown timeUpDown;
		private System.Windows.Forms.Label incLabel;
		private System.Windows.Forms.Label timeLabel;
		private System.Windows.Forms.ComboBox timeControlCombo;
		private System.Windows.Forms.Label timeControlLabel;
		private System.Windows.Forms.CheckBox ratedBox;
		private System.Windows.Forms.ComboBox colorCombo;
		private System.Windows.Forms.Label colorLabel;
		private System.Windows.Forms.Button sendChallengeButton;
		private System.Windows.Forms.Button challengeButton;
		private Microsoft.WindowsCE.Forms.Notification notification;
		private System.Windows.Forms.ImageList tbImageList;
		private System.Windows.Forms.Button declineRemoveButton;
		private System.Windows.Forms.Button acceptButton;
		private System.Windows.Forms.Panel acceptDeclinePanel;
		private System.Windows.Forms.Button observeButton;
		private System.Windows.Forms.ColumnHeader statusHeader;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.ToolBarButton tbCloseButton;
		private System.Windows.Forms.Label bottomPlayerLabel;
		private System.Windows.Forms.Label topPlayerLabel;
		private System.Windows.Forms.Label bottomClockLabel;
		private System.Windows.Forms.Label topClockLabel;
		private System.Windows.Forms.Panel boardPanel;
		private System.Windows.Forms.ToolBarButton tbRefreshButton;
		private System.Windows.Forms.Label gamesLabel;
		private System.Windows.Forms.ToolBarButton tbSeparator1;
		private System.Windows.Forms.ToolBarButton tbResignButton;
		private System.Windows.Forms.ToolBarButton tbDrawButton;
		private System.Windows.Forms.ToolBarButton tbAbortButton;
		private System.Windows.Forms.ToolBarButton tbSeparator2;
		private System.Windows.Forms.ToolBarButton tbDeclineButton;
		private System.Windows.Forms.Label countDownLabel;
		private System.Windows.Forms.TextBox notationBox;
		/// <summary>
		/// Fallback server address and port, used together whenever config.dat cannot be read or
		/// parsed.
		/// </summary>
		private const string defaultServerIP = "203.0.113.10";
		private const int defaultServerPort = 8484;
		/// <summary>
		/// Server host and port actually used; the constructor sets them once and passes them to
		/// XMLClient.
		/// </summary>
		private string serverIP;
		private int serverPort;
		/// <summary>
		/// The one connection shared with loginForm. Its events feed the message queue, and every
		/// outgoing request goes through SendMessage.
		/// </summary>
		private XMLClient client;
		/// <summary>
		/// FIFO of parsed server messages. client_OnMessageReceived fills it and queueTimer_Tick
		/// drains it; both touch it only inside lock(queueLock).
		/// </summary>
		private Queue<IncomingMessage> queue;
		private object queueLock = new object();
		/// <summary>
		/// Message pump: each tick handles at most one queued message and also watches
		/// client.Connected.
		/// </summary>
		private System.Windows.Forms.Timer queueTimer;
		private LoginForm loginForm;
		/// <summary>
		/// Board control created in InitControls. Its Position holds the game state, and
		/// Position.Player 0 means white to move and 1 black, as IsOurMove reads it.
		/// </summary>
		private Board board;
		/// <summary>
		/// Drives clock redraws: 1000 ms normally, 100 ms once the running side has under 10 s, so
		/// tenths stay current.
		/// </summary>
		private System.Windows.Forms.Timer clockTimer;
		private ClockMode clockMode;
		/// <summary>
		/// atomicTimer.Start is called on each clock-mode change. The value from Stop is subtracted
		/// from the stored clock, so it counts milliseconds since that Start. GetTick supplies the
		/// time values sent in move and stamp messages.
		/// </summary>
		private AtomicTimer atomicTimer = new AtomicTimer();
		/// <summary>
		/// Remaining milliseconds per side, as last reported by the server. The ticking display is
		/// this value minus atomicTimer's elapsed time; the fields themselves are not decremented.
		/// </summary>
		private int whiteClock;
		private int blackClock;
		/// <summary>
		/// Seconds left before a waiting game starts, shown in countDownLabel and decremented once
		/// per one-second tick down to zero.
		/// </summary>
		private int countDownClock;
		/// <summary>
		/// Tick of the last periodic stamp; clockTimer_Tick sends another once 30000 ticks have
		/// passed since it.
		/// </summary>
		private long lastStampTick;
		/// <summary>
		/// Set by the server's "draw" and "abort" messages. They are cleared when the opponent
		/// moves in our game, when we decline, and when a game opens. They make the toolbar offer
		/// icons blink and show the decline button.
		/// </summary>
		private bool drawOffered;
		private bool abortOffered;
		/// <summary>
		/// Login name confirmed by the server in "loginok"; used in the welcome chat line.
		/// </summary>
		private string userApprovedName;
		private int userRights;
		private int onlinePlayers;
		/// <summary>
		/// Unfiltered player list from the last "players" message. The view shows only the subset
		/// that passes filter, so re-filtering never needs a server round trip.
		/// </summary>
		private Player[] players = new Player[0];
		/// <summary>
		/// Active players filter. The server's "playersfilter" message or the Filter button
		/// replaces it; CleanUp resets it to PlayersFilter.Default.
		/// </summary>
		private PlayersFilter filter = PlayersFilter.Default;
		[Options(Default = PlayerSort.NoSort)]
		private PlayerSort playerSort;
		[Options(Default = GameSort.NoSort)]
		private GameSort gameSort;
		/// <summary>
		/// Last game list from the server; FillGames sorts this array in place.
		/// </summary>
		private Game[] games = new Game[0];
		/// <summary>
		/// Parallel preset tables: index i is the minutes and increment of timeControlCombo item i,
		/// for example index 2 is shown as 2'+12''. The combo entry at index predefinedTimes.Length
		/// is the user-defined choice.
		/// </summary>
		private static int[] predefinedTimes = new int[] {5,3,2,1 };
		private static int[] predefinedIncs = new int[] {0,0,12,0 };
		/// <summary>
		/// The game shown on the game tab, or null when that tab is removed; most game methods
		/// return early on null.
		/// </summary>
		private Game openedGame = null;

		/// <summary>
		/// Players list heights in scaled pixels. "Opened" is the short list with filter controls
		/// visible below it. Click handlers compare the current Height against these values to tell
		/// which state the page is in.
		/// </summary>
		private int playersViewHeightPortraitOpened = 158 * Program.ScaleFactor;
		private int playersViewHeightPortraitClosed = 222 * Program.ScaleFactor;
		private int playersViewHeightLandscapeOpened = 78 * Program.ScaleFactor;
		private int playersViewHeightLandscapeClosed = 142 * Program.ScaleFactor;

		/// <summary>
		/// Challenge list heights, same scheme: "Opened" leaves room for the seek form under the
		/// list.
		/// </summary>
		private int challengesViewHeightPortraitOpened = 97 * Program.ScaleFactor;
		private int challengesViewHeightPortraitClosed = 222 * Program.ScaleFactor;
		private int challengesViewHeightLandscapeOpened = 52 * Program.ScaleFactor;
		private int challengesViewHeightLandscapeClosed = 142 * Program.ScaleFactor;

		/// <summary>
		/// Options persists settings for this form and loginForm; it is created in MainForm_Load
		/// and saved in MainForm_Closed.
		/// </summary>
		private Options options;
		private bool DEBUG = false;
		/// <summary>
		/// Id of a challenge from the test login remembered for DEBUG message boxes; only used when
		/// DEBUG is true.
		/// </summary>
		private string debugChallengeId = "";

		/// <summary>
		/// Disposes the designer container when disposing, then the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout in 240×268 portrait units. The tab control starts hidden until login
		/// succeeds, and toolbar game buttons start hidden until EnableGameButtons shows them. Load
		/// is wired to MainForm_Resize before MainForm_Load, so the orientation layout is applied
		/// before options load and the login dialog opens.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miFileLogout = new System.Windows.Forms.MenuItem();
			this.miSeparator1 = new System.Windows.Forms.MenuItem();
			this.miFileExit = new System.Windows.Forms.MenuItem();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.usersPage = new System.Windows.Forms.TabPage();
			this.challengeButton = new System.Windows.Forms.Button();
			this.playersView = new System.Windows.Forms.ListView();
			this.userNumberHeader = new System.Windows.Forms.ColumnHeader();
			this.playerHeader = new System.Windows.Forms.ColumnHeader();
			this.bulletHeader = new System.Windows.Forms.ColumnHeader();
			this.blitzHeader = new System.Windows.Forms.ColumnHeader();
			this.standardHeader = new System.Windows.Forms.ColumnHeader();
			this.imageList = new System.Windows.Forms.ImageList();
			this.maxRatingLabel = new System.Windows.Forms.Label();
			this.minRatingLabel = new System.Windows.Forms.Label();
			this.allButton = new System.Windows.Forms.RadioButton();
			this.guestsButton = new System.Windows.Forms.RadioButton();
			this.registeredButton = new System.Windows.Forms.RadioButton();
			this.filterButton = new System.Windows.Forms.Button();
			this.playersLabel = new System.Windows.Forms.Label();
			this.maxRatingBox = new System.Windows.Forms.NumericUpDown();
			this.minRatingBox = new System.Windows.Forms.NumericUpDown();
			this.challengesPage = new System.Windows.Forms.TabPage();
			this.acceptDeclinePanel = new System.Windows.Forms.Panel();
			this.acceptButton = new System.Windows.Forms.Button();
			this.declineRemoveButton = new System.Windows.Forms.Button();
			this.sendChallengeButton = new System.Windows.Forms.Button();
			this.challengesView = new System.Windows.Forms.ListView();
			this.ratingHeader = new System.Windows.Forms.ColumnHeader();
			this.loginHeader = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.ratedBox = new System.Windows.Forms.CheckBox();
			this.colorCombo = new System.Windows.Forms.ComboBox();
			this.colorLabel = new System.Windows.Forms.Label();
			this.incUpDown = new System.Windows.Forms.NumericUpDown();
			this.timeUpDown = new System.Windows.Forms.NumericUpDown();
			this.incLabel = new System.Windows.Forms.Label();
			this.timeLabel = new System.Windows.Forms.Label();
			this.timeControlCombo = new System.Windows.Forms.ComboBox();
			this.timeControlLabel = new System.Windows.Forms.Label();
			this.opponentCombo = new System.Windows.Forms.ComboBox();
			this.opponentLabel = new System.Windows.Forms.Label();
			this.addChallengeButton = new System.Windows.Forms.Button();
			this.gamesPage = new System.Windows.Forms.TabPage();
			this.gamesLabel = new System.Windows.Forms.Label();
			this.observeButton = new System.Windows.Forms.Button();
			this.gamesView = new System.Windows.Forms.ListView();
			this.gameStatusHeader = new System.Windows.Forms.ColumnHeader();
			this.wratHeader = new System.Windows.Forms.ColumnHeader();
			this.whiteHeader = new System.Windows.Forms.ColumnHeader();
			this.bratHeader = new System.Windows.Forms.ColumnHeader();
			this.blackHeader = new System.Windows.Forms.ColumnHeader();
			this.timeHeader = new System.Windows.Forms.ColumnHeader();
			this.statusHeader = new System.Windows.Forms.ColumnHeader();
			this.chatPage = new System.Windows.Forms.TabPage();
			this.toLabel = new System.Windows.Forms.Label();
			this.chatSendButton = new System.Windows.Forms.Button();
			this.tellLabel = new System.Windows.Forms.Label();
			this.sayToCombo = new System.Windows.Forms.ComboBox();
			this.chatEnterBox = new System.Windows.Forms.TextBox();
			this.chatBox = new System.Windows.Forms.TextBox();
			this.gamePage = new System.Windows.Forms.TabPage();
			this.notationBox = new System.Windows.Forms.TextBox();
			this.countDownLabel = new System.Windows.Forms.Label();
			this.topPlayerLabel = new System.Windows.Forms.Label();
			this.bottomPlayerLabel = new System.Windows.Forms.Label();
			this.bottomClockLabel = new System.Windows.Forms.Label();
			this.topClockLabel = new System.Windows.Forms.Label();
			this.boardPanel = new System.Windows.Forms.Panel();
			this.logginInPicture = new System.Windows.Forms.PictureBox();
			this.backPictureBox = new System.Windows.Forms.PictureBox();
			this.notification = new Microsoft.WindowsCE.Forms.Notification();
			this.tbImageList = new System.Windows.Forms.ImageList();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.tbCloseButton = new System.Windows.Forms.ToolBarButton();
			this.tbRefreshButton = new System.Windows.Forms.ToolBarButton();
			this.tbSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.tbResignButton = new System.Windows.Forms.ToolBarButton();
			this.tbDrawButton = new System.Windows.Forms.ToolBarButton();
			this.tbAbortButton = new System.Windows.Forms.ToolBarButton();
			this.tbSeparator2 = new System.Windows.Forms.ToolBarButton();
			this.tbDeclineButton = new System.Windows.Forms.ToolBarButton();
			this.tabControl.SuspendLayout();
			this.usersPage.SuspendLayout();
			this.challengesPage.SuspendLayout();
			this.acceptDeclinePanel.SuspendLayout();
			this.gamesPage.SuspendLayout();
			this.chatPage.SuspendLayout();
			this.gamePage.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItem1);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.miFileLogout);
			this.menuItem1.MenuItems.Add(this.miSeparator1);
			this.menuItem1.MenuItems.Add(this.miFileExit);
			this.menuItem1.Text = "Menu";
			// 
			// miFileLogout
			// 
			this.miFileLogout.Text = "Logout";
			this.miFileLogout.Click += new System.EventHandler(this.miFileLogout_Click);
			// 
			// miSeparator1
			// 
			this.miSeparator1.Text = "-";
			// 
			// miFileExit
			// 
			this.miFileExit.Text = "Exit";
			this.miFileExit.Click += new System.EventHandler(this.miFileExit_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.usersPage);
			this.tabControl.Controls.Add(this.challengesPage);
			this.tabControl.Controls.Add(this.gamesPage);
			this.tabControl.Controls.Add(this.chatPage);
			this.tabControl.Controls.Add(this.gamePage);
			this.tabControl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControl.Dock = System.Windows.Forms.DockStyle.None;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(240, 268);
			this.tabControl.TabIndex = 0;
			this.tabControl.Visible = false;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// usersPage
			// 
			this.usersPage.Controls.Add(this.challengeButton);
			this.usersPage.Controls.Add(this.playersView);
			this.usersPage.Controls.Add(this.maxRatingLabel);
			this.usersPage.Controls.Add(this.minRatingLabel);
			this.usersPage.Controls.Add(this.allButton);
			this.usersPage.Controls.Add(this.guestsButton);
			this.usersPage.Controls.Add(this.registeredButton);
			this.usersPage.Controls.Add(this.filterButton);
			this.usersPage.Controls.Add(this.playersLabel);
			this.usersPage.Controls.Add(this.maxRatingBox);
			this.usersPage.Controls.Add(this.minRatingBox);
			this.usersPage.Location = new System.Drawing.Point(0, 0);
			this.usersPage.Name = "usersPage";
			this.usersPage.Size = new System.Drawing.Size(240, 245);
			this.usersPage.Text = "Players";
			// 
			// challengeButton
			// 
			this.challengeButton.Enabled = false;
			this.challengeButton.Location = new System.Drawing.Point(3, 225);
			this.challengeButton.Name = "challengeButton";
			this.challengeButton.Size = new System.Drawing.Size(72, 17);
			this.challengeButton.TabIndex = 16;
			this.challengeButton.Text = "Challenge";
			this.challengeButton.Click += new System.EventHandler(this.challengeButton_Click);
			// 
			// playersView
			// 
			this.playersView.Columns.Add(this.userNumberHeader);
			this.playersView.Columns.Add(this.playerHeader);
			this.playersView.Columns.Add(this.bulletHeader);
			this.playersView.Columns.Add(this.blitzHeader);
			this.playersView.Columns.Add(this.standardHeader);
			this.playersView.FullRowSelect = true;
			this.playersView.Location = new System.Drawing.Point(0, 0);
			this.playersView.Name = "playersView";
			this.playersView.Size = new System.Drawing.Size(240, 158);
			this.playersView.SmallImageList = this.imageList;
			this.playersView.TabIndex = 1;
			this.playersView.View = System.Windows.Forms.View.Details;
			this.playersView.SelectedIndexChanged += new System.EventHandler(this.playersView_SelectedIndexChanged);
			this.playersView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.playersView_ColumnClick);
			// 
			// userNumberHeader
			// 
			this.userNumberHeader.Text = "S";
			this.userNumberHeader.Width = 26;
			// 
			// playerHeader
			// 
			this.playerHeader.Text = "Player";
			this.playerHeader.Width = 85;
			// 
			// bulletHeader
			// 
			this.bulletHeader.Text = "Bullet";
			this.bulletHeader.Width = 42;
			// 
			// blitzHeader
			// 
			this.blitzHeader.Text = "Blitz";
			this.blitzHeader.Width = 42;
			// 
			// standardHeader
			// 
			this.standardHeader.Text = "Std";
			this.standardHeader.Width = 42;
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(12, 12);
			this.imageList.Images.Clear();
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource1"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource2"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource3"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource4"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource5"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource6"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource7"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource8"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource9"));
			// 
			// maxRatingLabel
			// 
			this.maxRatingLabel.Location = new System.Drawing.Point(106, 195);
			this.maxRatingLabel.Name = "maxRatingLabel";
			this.maxRatingLabel.Size = new System.Drawing.Size(66, 17);
			this.maxRatingLabel.Text = "Max rating:";
			// 
			// minRatingLabel
			// 
			this.minRatingLabel.Location = new System.Drawing.Point(106, 169);
			this.minRatingLabel.Name = "minRatingLabel";
			this.minRatingLabel.Size = new System.Drawing.Size(64, 17);
			this.minRatingLabel.Text = "Min rating:";
			// 
			// allButton
			// 
			this.allButton.Checked = true;
			this.allButton.Location = new System.Drawing.Point(18, 199);
			this.allButton.Name = "allButton";
			this.allButton.Size = new System.Drawing.Size(41, 17);
			this.allButton.TabIndex = 8;
			this.allButton.Text = "All";
			// 
			// guestsButton
			// 
			this.guestsButton.Location = new System.Drawing.Point(18, 182);
			this.guestsButton.Name = "guestsButton";
			this.guestsButton.Size = new System.Drawing.Size(66, 17);
			this.guestsButton.TabIndex = 7;
			this.guestsButton.TabStop = false;
			this.guestsButton.Text = "Guests";
			// 
			// registeredButton
			// 
			this.registeredButton.Location = new System.Drawing.Point(18, 165);
			this.registeredButton.Name = "registeredButton";
			this.registeredButton.Size = new System.Drawing.Size(82, 17);
			this.registeredButton.TabIndex = 6;
			this.registeredButton.TabStop = false;
			this.registeredButton.Text = "Registered";
			// 
			// filterButton
			// 
			this.filterButton.Location = new System.Drawing.Point(165, 225);
			this.filterButton.Name = "filterButton";
			this.filterButton.Size = new System.Drawing.Size(72, 17);
			this.filterButton.TabIndex = 5;
			this.filterButton.Text = "Filter";
			this.filterButton.Click += new System.EventHandler(this.filterButton_Click);
			// 
			// playersLabel
			// 
			this.playersLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.playersLabel.ForeColor = System.Drawing.Color.Blue;
			this.playersLabel.Location = new System.Drawing.Point(81, 226);
			this.playersLabel.Name = "playersLabel";
			this.playersLabel.Size = new System.Drawing.Size(78, 16);
			this.playersLabel.Text = "n/a";
			this.playersLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// maxRatingBox
			// 
			this.maxRatingBox.Location = new System.Drawing.Point(172, 192);
			this.maxRatingBox.Maximum = new decimal(new int[] {9999, 0, 0, 0});
			this.maxRatingBox.Name = "maxRatingBox";
			this.maxRatingBox.Size = new System.Drawing.Size(64, 22);
			this.maxRatingBox.TabIndex = 15;
			this.maxRatingBox.Value = new decimal(new int[] {9999, 0, 0, 0});
			// 
			// minRatingBox
			// 
			this.minRatingBox.Location = new System.Drawing.Point(172, 165);
			this.minRatingBox.Maximum = new decimal(new int[] {9999, 0, 0, 0});
			this.minRatingBox.Name = "minRatingBox";
			this.minRatingBox.Size = new System.Drawing.Size(64, 22);
			this.minRatingBox.TabIndex = 14;
			// 
			// challengesPage
			// 
			this.challengesPage.Controls.Add(this.acceptDeclinePanel);
			this.challengesPage.Controls.Add(this.sendChallengeButton);
			this.challengesPage.Controls.Add(this.challengesView);
			this.challengesPage.Controls.Add(this.ratedBox);
			this.challengesPage.Controls.Add(this.colorCombo);
			this.challengesPage.Controls.Add(this.colorLabel);
			this.challengesPage.Controls.Add(this.incUpDown);
			this.challengesPage.Controls.Add(this.timeUpDown);
			this.challengesPage.Controls.Add(this.incLabel);
			this.challengesPage.Controls.Add(this.timeLabel);
			this.challengesPage.Controls.Add(this.timeControlCombo);
			this.challengesPage.Controls.Add(this.timeControlLabel);
			this.challengesPage.Controls.Add(this.opponentCombo);
			this.challengesPage.Controls.Add(this.opponentLabel);
			this.challengesPage.Controls.Add(this.addChallengeButton);
			this.challengesPage.Location = new System.Drawing.Point(0, 0);
			this.challengesPage.Name = "challengesPage";
			this.challengesPage.Size = new System.Drawing.Size(232, 242);
			this.challengesPage.Text = "Challenges";
			// 
			// acceptDeclinePanel
			// 
			this.acceptDeclinePanel.Controls.Add(this.acceptButton);
			this.acceptDeclinePanel.Controls.Add(this.declineRemoveButton);
			this.acceptDeclinePanel.Location = new System.Drawing.Point(3, 225);
			this.acceptDeclinePanel.Name = "acceptDeclinePanel";
			this.acceptDeclinePanel.Size = new System.Drawing.Size(132, 20);
			// 
			// acceptButton
			// 
			this.acceptButton.Location = new System.Drawing.Point(0, 0);
			this.acceptButton.Name = "acceptButton";
			this.acceptButton.Size = new System.Drawing.Size(60, 17);
			this.acceptButton.TabIndex = 33;
			this.acceptButton.Text = "Accept";
			this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
			// 
			// declineRemoveButton
			// 
			this.declineRemoveButton.Location = new System.Drawing.Point(66, 0);
			this.declineRemoveButton.Name = "declineRemoveButton";
			this.declineRemoveButton.Size = new System.Drawing.Size(60, 17);
			this.declineRemoveButton.TabIndex = 34;
			this.declineRemoveButton.Text = "Decline";
			this.declineRemoveButton.Click += new System.EventHandler(this.declineRemoveButton_Click);
			// 
			// sendChallengeButton
			// 
			this.sendChallengeButton.Location = new System.Drawing.Point(87, 225);
			this.sendChallengeButton.Name = "sendChallengeButton";
			this.sendChallengeButton.Size = new System.Drawing.Size(72, 17);
			this.sendChallengeButton.TabIndex = 27;
			this.sendChallengeButton.Text = "Send";
			this.sendChallengeButton.Visible = false;
			this.sendChallengeButton.Click += new System.EventHandler(this.sendChallengeButton_Click);
			// 
			// challengesView
			// 
			this.challengesView.Columns.Add(this.ratingHeader);
			this.challengesView.Columns.Add(this.loginHeader);
			this.challengesView.Columns.Add(this.columnHeader5);
			this.challengesView.Columns.Add(this.columnHeader1);
			this.challengesView.Columns.Add(this.columnHeader2);
			this.challengesView.Columns.Add(this.columnHeader4);
			this.challengesView.Columns.Add(this.columnHeader3);
			this.challengesView.FullRowSelect = true;
			this.challengesView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.challengesView.Location = new System.Drawing.Point(0, 0);
			this.challengesView.Name = "challengesView";
			this.challengesView.Size = new System.Drawing.Size(240, 97);
			this.challengesView.SmallImageList = this.imageList;
			this.challengesView.TabIndex = 2;
			this.challengesView.View = System.Windows.Forms.View.Details;
			this.challengesView.SelectedIndexChanged += new System.EventHandler(this.challengesView_SelectedIndexChanged);
			// 
			// ratingHeader
			// 
			this.ratingHeader.Text = "Rating";
			this.ratingHeader.Width = 50;
			// 
			// loginHeader
			// 
			this.loginHeader.Text = "Login";
			this.loginHeader.Width = 80;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Type";
			this.columnHeader5.Width = 42;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Time";
			this.columnHeader1.Width = 60;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Color";
			this.columnHeader2.Width = 60;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Rated";
			this.columnHeader4.Width = 45;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Kind";
			this.columnHeader3.Width = 60;
			// 
			// ratedBox
			// 
			this.ratedBox.Location = new System.Drawing.Point(129, 193);
			this.ratedBox.Name = "ratedBox";
			this.ratedBox.Size = new System.Drawing.Size(95, 20);
			this.ratedBox.TabIndex = 21;
			this.ratedBox.Text = "Rated";
			// 
			// colorCombo
			// 
			this.colorCombo.Location = new System.Drawing.Point(48, 191);
			this.colorCombo.Name = "colorCombo";
			this.colorCombo.Size = new System.Drawing.Size(61, 22);
			this.colorCombo.TabIndex = 20;
			// 
			// colorLabel
			// 
			this.colorLabel.Location = new System.Drawing.Point(6, 195);
			this.colorLabel.Name = "colorLabel";
			this.colorLabel.Size = new System.Drawing.Size(37, 16);
			this.colorLabel.Text = "Color:";
			// 
			// incUpDown
			// 
			this.incUpDown.Location = new System.Drawing.Point(164, 163);
			this.incUpDown.Maximum = new decimal(new int[] {9999, 0, 0, 0});
			this.incUpDown.Minimum = new decimal(new int[] {9999, 0, 0, -2147483648});
			this.incUpDown.Name = "incUpDown";
			this.incUpDown.Size = new System.Drawing.Size(60, 22);
			this.incUpDown.TabIndex = 17;
			this.incUpDown.ValueChanged += new System.EventHandler(this.incUpDown_ValueChanged);
			// 
			// timeUpDown
			// 
			this.timeUpDown.Location = new System.Drawing.Point(49, 163);
			this.timeUpDown.Maximum = new decimal(new int[] {9999, 0, 0, 0});
			this.timeUpDown.Name = "timeUpDown";
			this.timeUpDown.Size = new System.Drawing.Size(60, 22);
			this.timeUpDown.TabIndex = 16;
			this.timeUpDown.ValueChanged += new System.EventHandler(this.timeUpDown_ValueChanged);
			// 
			// incLabel
			// 
			this.incLabel.Location = new System.Drawing.Point(129, 167);
			this.incLabel.Name = "incLabel";
			this.incLabel.Size = new System.Drawing.Size(28, 16);
			this.incLabel.Text = "Inc:";
			// 
			// timeLabel
			// 
			this.timeLabel.Location = new System.Drawing.Point(6, 167);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Size = new System.Drawing.Size(37, 16);
			this.timeLabel.Text = "Time:";
			// 
			// timeControlCombo
			// 
			this.timeControlCombo.Location = new System.Drawing.Point(115, 135);
			this.timeControlCombo.Name = "timeControlCombo";
			this.timeControlCombo.Size = new System.Drawing.Size(109, 22);
			this.timeControlCombo.TabIndex = 11;
			this.timeControlCombo.SelectedIndexChanged += new System.EventHandler(this.timeControlCombo_SelectedIndexChanged);
			// 
			// timeControlLabel
			// 
			this.timeControlLabel.Location = new System.Drawing.Point(6, 141);
			this.timeControlLabel.Name = "timeControlLabel";
			this.timeControlLabel.Size = new System.Drawing.Size(105, 16);
			this.timeControlLabel.Text = "Time control:";
			// 
			// opponentCombo
			// 
			this.opponentCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.opponentCombo.Location = new System.Drawing.Point(75, 107);
			this.opponentCombo.Name = "opponentCombo";
			this.opponentCombo.Size = new System.Drawing.Size(149, 22);
			this.opponentCombo.TabIndex = 8;
			// 
			// opponentLabel
			// 
			this.opponentLabel.Location = new System.Drawing.Point(6, 110);
			this.opponentLabel.Name = "opponentLabel";
			this.opponentLabel.Size = new System.Drawing.Size(70, 16);
			this.opponentLabel.Text = "Opponent:";
			// 
			// addChallengeButton
			// 
			this.addChallengeButton.Location = new System.Drawing.Point(165, 225);
			this.addChallengeButton.Name = "addChallengeButton";
			this.addChallengeButton.Size = new System.Drawing.Size(72, 17);
			this.addChallengeButton.TabIndex = 6;
			this.addChallengeButton.Text = "Add seek";
			this.addChallengeButton.Click += new System.EventHandler(this.addChallengeButton_Click);
			// 
			// gamesPage
			// 
			this.gamesPage.Controls.Add(this.gamesLabel);
			this.gamesPage.Controls.Add(this.observeButton);
			this.gamesPage.Controls.Add(this.gamesView);
			this.gamesPage.Location = new System.Drawing.Point(0, 0);
			this.gamesPage.Name = "gamesPage";
			this.gamesPage.Size = new System.Drawing.Size(232, 242);
			this.gamesPage.Text = "Games";
			// 
			// gamesLabel
			// 
			this.gamesLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.gamesLabel.ForeColor = System.Drawing.Color.Blue;
			this.gamesLabel.Location = new System.Drawing.Point(81, 226);
			this.gamesLabel.Name = "gamesLabel";
			this.gamesLabel.Size = new System.Drawing.Size(78, 16);
			this.gamesLabel.Text = "n/a";
			this.gamesLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// observeButton
			// 
			this.observeButton.Enabled = false;
			this.observeButton.Location = new System.Drawing.Point(3, 225);
			this.observeButton.Name = "observeButton";
			this.observeButton.Size = new System.Drawing.Size(72, 17);
			this.observeButton.TabIndex = 17;
			this.observeButton.Text = "Observe";
			this.observeButton.Click += new System.EventHandler(this.observeButton_Click);
			// 
			// gamesView
			// 
			this.gamesView.Columns.Add(this.gameStatusHeader);
			this.gamesView.Columns.Add(this.wratHeader);
			this.gamesView.Columns.Add(this.whiteHeader);
			this.gamesView.Columns.Add(this.bratHeader);
			this.gamesView.Columns.Add(this.blackHeader);
			this.gamesView.Columns.Add(this.timeHeader);
			this.gamesView.Columns.Add(this.statusHeader);
			this.gamesView.FullRowSelect = true;
			this.gamesView.Location = new System.Drawing.Point(0, 0);
			this.gamesView.Name = "gamesView";
			this.gamesView.Size = new System.Drawing.Size(240, 222);
			this.gamesView.SmallImageList = this.imageList;
			this.gamesView.TabIndex = 2;
			this.gamesView.View = System.Windows.Forms.View.Details;
			this.gamesView.SelectedIndexChanged += new System.EventHandler(this.gamesView_SelectedIndexChanged);
			this.gamesView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.gamesView_ColumnClick);
			// 
			// gameStatusHeader
			// 
			this.gameStatusHeader.Text = "S";
			this.gameStatusHeader.Width = 20;
			// 
			// wratHeader
			// 
			this.wratHeader.Text = "WR";
			this.wratHeader.Width = 42;
			// 
			// whiteHeader
			// 
			this.whiteHeader.Text = "White";
			this.whiteHeader.Width = 80;
			// 
			// bratHeader
			// 
			this.bratHeader.Text = "BR";
			this.bratHeader.Width = 42;
			// 
			// blackHeader
			// 
			this.blackHeader.Text = "Black";
			this.blackHeader.Width = 80;
			// 
			// timeHeader
			// 
			this.timeHeader.Text = "Time";
			this.timeHeader.Width = 60;
			// 
			// statusHeader
			// 
			this.statusHeader.Text = "Status";
			this.statusHeader.Width = 60;
			// 
			// chatPage
			// 
			this.chatPage.Controls.Add(this.toLabel);
			this.chatPage.Controls.Add(this.chatSendButton);
			this.chatPage.Controls.Add(this.tellLabel);
			this.chatPage.Controls.Add(this.sayToCombo);
			this.chatPage.Controls.Add(this.chatEnterBox);
			this.chatPage.Controls.Add(this.chatBox);
			this.chatPage.Location = new System.Drawing.Point(0, 0);
			this.chatPage.Name = "chatPage";
			this.chatPage.Size = new System.Drawing.Size(232, 242);
			this.chatPage.Text = "Chat";
			// 
			// toLabel
			// 
			this.toLabel.Location = new System.Drawing.Point(6, 21);
			this.toLabel.Name = "toLabel";
			this.toLabel.Size = new System.Drawing.Size(41, 16);
			this.toLabel.Text = "To:";
			// 
			// chatSendButton
			// 
			this.chatSendButton.Location = new System.Drawing.Point(168, 20);
			this.chatSendButton.Name = "chatSendButton";
			this.chatSendButton.Size = new System.Drawing.Size(73, 20);
			this.chatSendButton.TabIndex = 4;
			this.chatSendButton.Text = "Send";
			this.chatSendButton.Click += new System.EventHandler(this.chatSendButton_Click);
			// 
			// tellLabel
			// 
			this.tellLabel.Location = new System.Drawing.Point(6, 3);
			this.tellLabel.Name = "tellLabel";
			this.tellLabel.Size = new System.Drawing.Size(41, 16);
			this.tellLabel.Text = "Tell:";
			// 
			// sayToCombo
			// 
			this.sayToCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.sayToCombo.Location = new System.Drawing.Point(50, 20);
			this.sayToCombo.Name = "sayToCombo";
			this.sayToCombo.Size = new System.Drawing.Size(119, 22);
			this.sayToCombo.TabIndex = 2;
			// 
			// chatEnterBox
			// 
			this.chatEnterBox.Location = new System.Drawing.Point(50, 0);
			this.chatEnterBox.Name = "chatEnterBox";
			this.chatEnterBox.Size = new System.Drawing.Size(191, 21);
			this.chatEnterBox.TabIndex = 1;
			// 
			// chatBox
			// 
			this.chatBox.AcceptsReturn = true;
			this.chatBox.AcceptsTab = true;
			this.chatBox.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.chatBox.Location = new System.Drawing.Point(-1, 39);
			this.chatBox.Multiline = true;
			this.chatBox.Name = "chatBox";
			this.chatBox.ReadOnly = true;
			this.chatBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.chatBox.Size = new System.Drawing.Size(242, 207);
			this.chatBox.TabIndex = 0;
			// 
			// gamePage
			// 
			this.gamePage.Controls.Add(this.notationBox);
			this.gamePage.Controls.Add(this.countDownLabel);
			this.gamePage.Controls.Add(this.topPlayerLabel);
			this.gamePage.Controls.Add(this.bottomPlayerLabel);
			this.gamePage.Controls.Add(this.bottomClockLabel);
			this.gamePage.Controls.Add(this.topClockLabel);
			this.gamePage.Controls.Add(this.boardPanel);
			this.gamePage.Location = new System.Drawing.Point(0, 0);
			this.gamePage.Name = "gamePage";
			this.gamePage.Size = new System.Drawing.Size(232, 242);
			this.gamePage.Text = "Game";
			// 
			// notationBox
			// 
			this.notationBox.AcceptsReturn = true;
			this.notationBox.AcceptsTab = true;
			this.notationBox.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.notationBox.Location = new System.Drawing.Point(165, 91);
			this.notationBox.Multiline = true;
			this.notationBox.Name = "notationBox";
			this.notationBox.ReadOnly = true;
			this.notationBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.notationBox.Size = new System.Drawing.Size(154, 73);
			this.notationBox.TabIndex = 6;
			this.notationBox.Visible = false;
			// 
			// countDownLabel
			// 
			this.countDownLabel.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Bold);
			this.countDownLabel.ForeColor = System.Drawing.Color.Red;
			this.countDownLabel.Location = new System.Drawing.Point(79, 101);
			this.countDownLabel.Name = "countDownLabel";
			this.countDownLabel.Size = new System.Drawing.Size(82, 42);
			this.countDownLabel.Text = "20";
			this.countDownLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.countDownLabel.Visible = false;
			// 
			// topPlayerLabel
			// 
			this.topPlayerLabel.ForeColor = System.Drawing.Color.DarkGray;
			this.topPlayerLabel.Location = new System.Drawing.Point(23, 5);
			this.topPlayerLabel.Name = "topPlayerLabel";
			this.topPlayerLabel.Size = new System.Drawing.Size(114, 20);
			this.topPlayerLabel.Text = "someplay...(2000)";
			// 
			// bottomPlayerLabel
			// 
			this.bottomPlayerLabel.Location = new System.Drawing.Point(23, 225);
			this.bottomPlayerLabel.Name = "bottomPlayerLabel";
			this.bottomPlayerLabel.Size = new System.Drawing.Size(114, 20);
			this.bottomPlayerLabel.Text = "someplayer(2000)";
			// 
			// bottomClockLabel
			// 
			this.bottomClockLabel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.bottomClockLabel.ForeColor = System.Drawing.Color.Red;
			this.bottomClockLabel.Location = new System.Drawing.Point(135, 220);
			this.bottomClockLabel.Name = "bottomClockLabel";
			this.bottomClockLabel.Size = new System.Drawing.Size(82, 25);
			this.bottomClockLabel.Text = "9:59:59";
			this.bottomClockLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// topClockLabel
			// 
			this.topClockLabel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.topClockLabel.ForeColor = System.Drawing.Color.DarkGray;
			this.topClockLabel.Location = new System.Drawing.Point(135, 0);
			this.topClockLabel.Name = "topClockLabel";
			this.topClockLabel.Size = new System.Drawing.Size(82, 25);
			this.topClockLabel.Text = "2:40:00";
			this.topClockLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// boardPanel
			// 
			this.boardPanel.Location = new System.Drawing.Point(23, 25);
			this.boardPanel.Name = "boardPanel";
			this.boardPanel.Size = new System.Drawing.Size(194, 194);
			// 
			// logginInPicture
			// 
			this.logginInPicture.Location = new System.Drawing.Point(70, 231);
			this.logginInPicture.Name = "logginInPicture";
			this.logginInPicture.Size = new System.Drawing.Size(100, 20);
			this.logginInPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// backPictureBox
			// 
			this.backPictureBox.Location = new System.Drawing.Point(0, 0);
			this.backPictureBox.Name = "backPictureBox";
			this.backPictureBox.Size = new System.Drawing.Size(240, 268);
			this.backPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// notification
			// 
			this.notification.Caption = "Chat Message";
			this.notification.InitialDuration = 2;
			this.notification.Text = "";
			this.notification.BalloonChanged += new Microsoft.WindowsCE.Forms.BalloonChangedEventHandler(this.notification_BalloonChanged);
			// 
			// tbImageList
			// 
			this.tbImageList.ImageSize = new System.Drawing.Size(19, 19);
			this.tbImageList.Images.Clear();
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource10"));
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource11"));
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource12"));
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource13"));
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource14"));
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource15"));
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource16"));
			this.tbImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource17"));
			// 
			// toolBar
			// 
			this.toolBar.Buttons.Add(this.tbCloseButton);
			this.toolBar.Buttons.Add(this.tbRefreshButton);
			this.toolBar.Buttons.Add(this.tbSeparator1);
			this.toolBar.Buttons.Add(this.tbResignButton);
			this.toolBar.Buttons.Add(this.tbDrawButton);
			this.toolBar.Buttons.Add(this.tbAbortButton);
			this.toolBar.Buttons.Add(this.tbSeparator2);
			this.toolBar.Buttons.Add(this.tbDeclineButton);
			this.toolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.toolBar.ImageList = this.tbImageList;
			this.toolBar.Name = "toolBar";
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// tbCloseButton
			// 
			this.tbCloseButton.ImageIndex = 0;
			this.tbCloseButton.ToolTipText = "Close game";
			this.tbCloseButton.Visible = false;
			// 
			// tbRefreshButton
			// 
			this.tbRefreshButton.ImageIndex = 1;
			this.tbRefreshButton.ToolTipText = "Refresh list";
			this.tbRefreshButton.Visible = false;
			// 
			// tbSeparator1
			// 
			this.tbSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbResignButton
			// 
			this.tbResignButton.ImageIndex = 2;
			this.tbResignButton.ToolTipText = "Resign";
			this.tbResignButton.Visible = false;
			// 
			// tbDrawButton
			// 
			this.tbDrawButton.ImageIndex = 3;
			this.tbDrawButton.ToolTipText = "Draw";
			this.tbDrawButton.Visible = false;
			// 
			// tbAbortButton
			// 
			this.tbAbortButton.ImageIndex = 4;
			this.tbAbortButton.ToolTipText = "Abort game";
			this.tbAbortButton.Visible = false;
			// 
			// tbSeparator2
			// 
			this.tbSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbSeparator2.Visible = false;
			// 
			// tbDeclineButton
			// 
			this.tbDeclineButton.ImageIndex = 7;
			this.tbDeclineButton.ToolTipText = "Decline all proposals";
			this.tbDeclineButton.Visible = false;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.logginInPicture);
			this.Controls.Add(this.backPictureBox);
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.KeyPreview = true;
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "Chess Planet";
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.Load += new System.EventHandler(this.MainForm_Resize);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.tabControl.ResumeLayout(false);
			this.usersPage.ResumeLayout(false);
			this.challengesPage.ResumeLayout(false);
			this.acceptDeclinePanel.ResumeLayout(false);
			this.gamesPage.ResumeLayout(false);
			this.chatPage.ResumeLayout(false);
			this.gamePage.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public MainForm()
		{
			// Localize overwrites texts on controls InitializeComponent just created. InitControls
			// then builds the board and combo items, which SetSeekControlsToDefault later selects
			// by index 0.
			InitializeComponent();
			Localize();
			InitControls();

			// Begin load server name and port
			StreamReader config = null;
			// config.dat holds the host on its first line and the port on its second. Any
			// exception, such as a missing file or a non-numeric port line, replaces both values
			// with the defaults, even if the host line was read.
			try
			{
				config = new StreamReader(Program.Path + "config.dat");
				serverIP = config.ReadLine();
				serverPort = Convert.ToInt32(config.ReadLine());
			}
			catch
			{
				serverIP = defaultServerIP;
				serverPort = defaultServerPort;
			}
			finally
			{
				// The reader is closed in finally so a failed parse does not leave the file open.
				if(config != null)
				{
					config.Close();
				}
			}
			// End load server name

			client = new XMLClient(serverIP, serverPort);
			// The message handler only enqueues, so all control updates are deferred to
			// queueTimer_Tick on the form's timer.
			client.OnMessageReceived += new MessageReceived(client_OnMessageReceived);
			client.OnSocketDisconnected += new SocketDisconnected(client_OnSocketDisconnected);
			client.OnSocketFailed += new SocketFailed(client_OnSocketFailed);
			// The login dialog gets the same client so both forms share one connection.
			loginForm = new LoginForm(client);

			queue = new Queue<IncomingMessage>();
			queueTimer = new System.Windows.Forms.Timer();
			// At one dequeue per tick, 200 ms caps processing at five messages per second; a burst
			// waits in the queue.
			queueTimer.Interval = 200;
			queueTimer.Tick += new EventHandler(queueTimer_Tick);

			clockTimer = new System.Windows.Forms.Timer();
			// Starts at one second; SetClockMode and clockTimer_Tick switch it to 100 ms in the
			// last ten seconds.
			clockTimer.Interval = 1000;
			clockTimer.Tick += new EventHandler(clockTimer_Tick);
		}

		/// <summary>
		/// Tab index selected before the game tab was shown, restored when the game tab is removed;
		/// -1 means none recorded.
		/// </summary>
		private int lastViewedPage = -1;

		/// <summary>
		/// Runs after MainForm_Resize, which is wired to Load first. Options receives this form and
		/// loginForm, so the saved values are loaded before the login dialog shows.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			options = new Options(Program.Path + "options.dat", this, loginForm);
			options.Load();
			ShowLoginForm();
		}

		/// <summary>
		/// The password is blanked before options.Save runs, so Save sees an empty password unless
		/// the user asked to keep it.
		/// </summary>
		private void MainForm_Closed(object sender, EventArgs e)
		{
			if(!loginForm.SavePassword)
			{
				loginForm.Password = "";
			}
			options.Save();
		}

		/// <summary>
		/// Modal login step, used at start-up and after every disconnect. OK sends the connect
		/// request and starts the pump; the server's "connect" reply then triggers the real login.
		/// Cancel closes the main form.
		/// </summary>
		private void ShowLoginForm()
		{
			tabControl.Visible = false;
			if(loginForm.ShowDialog() == DialogResult.OK)
			{
				client.SendMessage(new ConnectOutgoingMessage(ClientVersion.Version, ClientVersion.Language));
				queueTimer.Enabled = true;
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// Counts pump ticks while the tabs are hidden; every third tick (600 ms) toggles the
		/// "logging in" picture to make it blink.
		/// </summary>
		private int splashCounter;
		/// <summary>
		/// Handles connection loss first, then the splash blink, then at most one queued message.
		/// Each case disables the timer before showing a modal box or the login dialog, so ticks
		/// cannot re-enter while the dialog is open.
		/// </summary>
		private void queueTimer_Tick(object sender, EventArgs e)
		{
			// A dropped socket ends the session: the pump stops, the user is told, and the login
			// dialog restarts the cycle.
			if(!client.Connected)
			{
				queueTimer.Enabled = false;
				System.Windows.Forms.MessageBox.Show(Language.Get("connectionBroken"), Language.Get("programName"));
				ShowLoginForm();
				return;
			}

			if(tabControl.Visible == false)
			{
				splashCounter++;
				if(splashCounter == 3)
				{
					logginInPicture.Visible = !logginInPicture.Visible;
					splashCounter = 0;
				}
			}

			// The message is taken under the lock and processed outside it, so the client can keep
			// enqueueing while handlers show dialogs.
			IncomingMessage message = null;
			lock(queueLock)
			{
				if(queue.Count > 0)
				{
					message = queue.Dequeue();
				}
			}
			if(message == null)
			{
				return;
			}

			switch(message.Name)
			{
				// The server accepted the connection; the action picked in the login dialog
				// decides whether to log in, enter as a guest or register.
				case "connect":
					switch(loginForm.LoginAction)
					{
						case LoginAction.Login:
							client.SendMessage(new LoginOutgoingMessage(loginForm.Login, loginForm.Password));
							break;
						case LoginAction.Guest:
							client.SendMessage(new GuestOutgoingMessage());
							break;
						case LoginAction.Register:
							client.SendMessage(new RegisterOutgoingMessage(loginForm.RegistrationData));
							break;
					}
					break;
				// Server-initiated disconnect: its "error" text is shown before returning to the
				// login dialog.
				case "disconnect":
					queueTimer.Enabled = false;
					client.Disconnect();
					System.Windows.Forms.MessageBox.Show(message["error"], Language.Get("programName"));
					ShowLoginForm();
					break;
				// Maps the server's kind to a message-box icon; an unknown kind shows no icon.
				case "showerror":
					MessageBoxIcon icon = MessageBoxIcon.None;
					switch(message["kind"])
					{
						case "info": icon = MessageBoxIcon.Asterisk; break;
						case "warning": icon = MessageBoxIcon.Exclamation; break;
						case "error": icon = MessageBoxIcon.Hand; break;
					}
					System.Windows.Forms.MessageBox.Show(message["error"], Language.Get("programName"), MessageBoxButtons.OK, icon, System.Windows.Forms.MessageBoxDefaultButton.Button1);
					break;
				// After registering, the session is closed and the new login is prefilled with a
				// blank password, so the user logs in again through the dialog.
				case "regok":
					queueTimer.Enabled = false;
					client.Disconnect();
					System.Windows.Forms.MessageBox.Show(Language.Get("registrationCompleted"), Language.Get("programName"));
					loginForm.Login = message["login"];
					loginForm.Password = "";
					ShowLoginForm();
					break;
				case "regfail":
					queueTimer.Enabled = false;
					client.Disconnect();
					System.Windows.Forms.MessageBox.Show(message["error"], Language.Get("programName"));
					ShowLoginForm();
					break;
				// Stores identity, rights and online count, then LoginOK resets the views and
				// requests the lists.
				case "loginok":
					userApprovedName = message["login"];
					userRights = Convert.ToInt32(message["rights"]);
					onlinePlayers = Convert.ToInt32(message["players"]);
					LoginOK();
					break;
				// Shouts and tells get a time prefix, generic and system lines do not. Kinds not
				// listed here are dropped.
				case "text":
					switch(message["kind"])
					{
						case "generic":
							AddToChat(message["msg"], false, true);
							break;
						case "shout":
							AddToChat(string.Format("{0} {1} {2}", message["t1"], message["t2"], message["msg"]), true, true);
							break;
						case "tell":
							AddToChat(string.Format("{0} {1} {2}", message["t1"], message["t2"], message["msg"]), true, true);
							break;
						case "system":
							AddToChat("[SYSTEM] " + message["msg"], false, true);
							break;
					}
					break;
				// A "players" group carries one child per player. The display name is the login
				// plus a space and any title symbols; for example flags "2P" give the GM symbol
				// and image 0. A message that is not a group empties the list.
				case "players":
					GroupIncomingMessage gim = message as GroupIncomingMessage;
					if(gim != null)
					{
						players = new Player[gim.ChildMessages.Length];
						for(int i = 0; i < gim.ChildMessages.Length; i++)
						{
							IncomingMessage player = gim.ChildMessages[i];
							string login = player["login"];
							string flags = player["flags"];
							string aux = login;
							string title = TitleFromFlags(flags);
							if(title != "")
							{
								aux += ' ' + title;
							}
							players[i] = new Player();
							players[i].Login = login;
							players[i].DisplayName = aux;
							players[i].BulletRating = Convert.ToInt32(player["bullet"]);
							players[i].BlitzRating = Convert.ToInt32(player["blitz"]);
							players[i].StandardRating = Convert.ToInt32(player["standard"]);
							players[i].ImageIndex = colorFromFlags(flags);
						}
					}
					else
					{
						players = new Player[0];
					}
					FillPlayersFiltered(players, filter);
					break;
				// The server's stored filter; the view and controls are rebuilt only when it
				// differs from the current one.
				case "playersfilter":
					PlayersFilter newFilter = new PlayersFilter();
					switch(message["reg"])
					{
						case "registered": newFilter.Type = FilterType.Registered; break;
						case "guest": case "guests": newFilter.Type = FilterType.Guests; break;
						case "all": newFilter.Type = FilterType.All; break;
					}
					newFilter.MinRating = Convert.ToInt32(message["minrating"]);
					newFilter.MaxRating = Convert.ToInt32(message["maxrating"]);
					if(newFilter.Type != filter.Type || newFilter.MinRating != filter.MinRating || newFilter.MaxRating != filter.MaxRating)
					{
						filter = newFilter;
						FillPlayersFiltered(players, filter);
						SetFilterControls(filter);
					}
					break;
				// Full challenge list: the view is cleared first, and a non-group message leaves
				// it empty.
				case "challenges":
					GroupIncomingMessage chl = message as GroupIncomingMessage;
					this.challengesView.Items.Clear();
					if(chl != null)
					{
						for(int i = 0; i < chl.ChildMessages.Length; i++)
						{
							IncomingMessage chall = chl.ChildMessages[i];
							AddChallenge(chall);
						}
					}
					break;
				// A single new or changed challenge; AddChallenge replaces a row with the same id
				// instead of adding a duplicate.
				case "chall":
					AddChallenge(message);
					break;
				case "challremoved":
					RemoveChallenge(message["id"]);
					break;
				// Rebuilds the games array. Only playing games get a speed icon from time plus
				// increment: 1+0 (sum 1) gives 7, 3+2 (sum 5) gives 8, 15+0 gives 9. Finished,
				// waiting and unknown statuses keep icon 3, and an unknown status counts as
				// finished.
				case "games":
					GroupIncomingMessage gms = message as GroupIncomingMessage;
					if(gms != null)
					{
						games = new Game[gms.ChildMessages.Length];
						for(int i = 0; i < gms.ChildMessages.Length; i++)
						{
							IncomingMessage game = gms.ChildMessages[i];
							string id = game["id"];
							string white = game["white"];
							string black = game["black"];
							string wrat = game["wrat"];
							string brat = game["brat"];
							int time = Convert.ToInt32(game["time"]);
							int inc = Convert.ToInt32(game["inc"]);
							Status status = Status.Finished;
							int resID = 3;
							switch(game["status"])
							{
								case "P":
									status = Status.Playing;
									if(time + inc <= 2)
									{
										resID = 7;
									}
									else
									{
										if(time + inc <= 10)
										{
											resID = 8;
										}
										else
										{
											resID = 9;
										}
									}
									break;
								case "F":
									status = Status.Finished;
									break;
								case "W":
									status = Status.Waiting;
									break;
							}
							games[i] = new Game();
							games[i].ID = id;
							games[i].White = white;
							games[i].Black = black;
							games[i].WhiteRating = wrat;
							games[i].BlackRating = brat;
							games[i].Time = time;
							games[i].Inc = inc;
							games[i].Status = status;
							games[i].ImageIndex = resID;
						}
					}
					else
					{
						games = new Game[0];
					}
					FillGames(games);
					break;
				// The server opens a game for us to play or observe. "rated" is true only for the
				// exact text "true". countdown is used when the game is still waiting.
				case "opengame":
					Game newGame = new Game();
					newGame.ID = message["id"];
					newGame.White = message["white"];
					newGame.Black = message["black"];
					newGame.WhiteRating = message["wrat"];
					newGame.BlackRating = message["brat"];
					newGame.Rated = message["rated"] == "true" ? true : false;
					newGame.Time = Convert.ToInt32(message["time"]);
					newGame.Inc = Convert.ToInt32(message["inc"]);
					newGame.FEN = message["fen"];
					newGame.Moves = message["moves"];
					newGame.WhiteClock = Convert.ToInt32(message["wclock"]);
					newGame.BlackClock = Convert.ToInt32(message["bclock"]);
					switch(message["relation"])
					{
						case "white": newGame.Relation = Relation.White; break;
						case "black": newGame.Relation = Relation.Black; break;
						case "observe": newGame.Relation = Relation.Observe; break;
						case "examine": newGame.Relation = Relation.Examine; break;
					}
					switch(message["status"])
					{
						case "W": newGame.Status = Status.Waiting; break;
						case "P": newGame.Status = Status.Playing; break;
						case "F": newGame.Status = Status.Finished; break;
					}
					newGame.CountDown = Convert.ToInt32(message["countdown"]);
					OpenGame(newGame);
					break;
				// The "event" value is a Language key for the reason text that StopGame shows.
				case "stopgame":
					StopGame(message["id"], message["event"]);
					break;
				// "clock" is the mover's remaining milliseconds after the move as the server
				// counts them. "fmt" is the notation appended to notationBox.
				case "move":
					string moveStr = message["mv"];
					string moveStrFormatted = message["fmt"];
					int clock = Convert.ToInt32(message["clock"]);
					MoveFromServer(message["id"], moveStr, moveStrFormatted, clock);
					break;
				case "draw":
					// An opponent offer only changes toolbar state; EnableGameButtons shows the
					// decline button.
					drawOffered = true;
					EnableGameButtons();
					break;
				case "abort":
					abortOffered = true;
					EnableGameButtons();
					break;
				// The opponent declined our proposal; nothing on screen changes.
				case "declprop":
					break;
				// Keep-alive from the server, answered at once.
				case "ping":
					client.SendMessage(new AnswerPingOutgoingMessage());
					break;
			}
		}

		/// <summary>
		/// Applies one server move to the open game and hands the clock to the other side. Moves
		/// for another game id, or for a game that is not playing, are ignored.
		/// </summary>
		private void MoveFromServer(string id, string moveStr, string moveStrFormatted, int clock)
		{
			if(openedGame == null || openedGame.ID != id)
			{
				return;
			}

			if(openedGame.Status != Status.Playing)
			{
				return;
			}

			// A stopped clock means board_MoveMade already played our own move locally and this is
			// its echo. The board is left alone and only the clocks are updated below.
			if(clockMode != ClockMode.Stopped)
			{
				Move move = board.Position.FlashStringToMove(moveStr);
				board.MakeMove(move, true);
				// The opponent just moved in a game we play. Unlocking and stamping starts our
				// turn, and any pending offers lapse.
				if(openedGame.Playing)
				{
					BeginOurMove();
					drawOffered = false;
					abortOffered = false;
				}
			}

			// Running mode tells who moved. When stopped after our own move, Player == 1 (black to
			// move) means white moved. Example: we are white and play e4, so the clock is stopped
			// and Player is 1. White's clock takes the server value and black's starts.
			bool whiteMoved = (clockMode == ClockMode.WhiteRunning) || ((clockMode == ClockMode.Stopped) && (board.Position.Player == 1));
			if(whiteMoved)
			{
				whiteClock = clock;
				SetWhiteClockText(whiteClock);
				SetClockMode(ClockMode.BlackRunning);
			}
			else
			{
				blackClock = clock;
				SetBlackClockText(blackClock);
				SetClockMode(ClockMode.WhiteRunning);
			}

			// Notation accumulates space-separated, starting from the move list received in
			// "opengame".
			notationBox.Text += moveStrFormatted + " ";
			EnableGameButtons();
		}

		/// <summary>
		/// Our move on the board: it is locked and the clock stopped until the server echo arrives
		/// in MoveFromServer. The move is sent with the current AtomicTimer tick.
		/// </summary>
		private void board_MoveMade(object sender, MoveMadeEventArgs e)
		{
			if(openedGame == null)
			{
				return;
			}
			board.Locked = true;
			SetClockMode(ClockMode.Stopped);
			Move move = e.UserMove;
			string moveStr = move.AsFlashString;
			long time = this.atomicTimer.GetTick();
			client.SendMessage(new MoveOutgoingMessage(openedGame.ID, moveStr, time));
			EnableGameButtons();
		}

		/// <summary>
		/// Ends the open game only if the id matches. The game tab is brought forward before the
		/// reason box is shown.
		/// </summary>
		private void StopGame(string id, string why)
		{
			if(openedGame == null || openedGame.ID != id)
			{
				return;
			}

			openedGame.Status = Status.Finished;
			SetClockMode(ClockMode.Stopped);
			this.board.Locked = true;

			if(tabControl.TabPages.Count >= 5)
			{
				tabControl.SelectedIndex = 4;
			}
			EnableGameButtons();
			System.Windows.Forms.MessageBox.Show(Language.Get(why), Language.Get("gameStopped"));
		}

		/// <summary>
		/// Opens a game sent by the server on the game tab. Examining is refused. While we are
		/// playing, nothing replaces the game, and an observation the server started is cancelled.
		/// </summary>
		private void OpenGame(Game newGame)
		{
			if(newGame.Relation == Relation.Examine)
			{
				// do not allow examining
				return;
			}

			if((openedGame != null) && openedGame.Playing)
			{
				if(newGame.Relation == Relation.Observe)
				{
					// automatically decline observation
					client.SendMessage(new UnobserveOutgoingMessage(newGame.ID));
				}
				// do not open any new game while playing
				return;
			}

			// Passing the new id lets CloseCurrentGame skip "unobserve" when the same waiting game
			// is reopened, for instance when it starts.
			CloseCurrentGame(newGame.ID);
			openedGame = newGame;

			Rules rules = new Rules();
			// An empty FEN keeps the position a fresh Rules object starts with.
			if(newGame.FEN != "")
			{
				rules.LoadFEN(newGame.FEN);
			}
			board.Position = rules;

			// Black sits at the bottom when we play black; observers see white at the bottom.
			board.InvertBoard = (newGame.Relation == Relation.Black);
			board.Locked = !IsOurMove();

			SetPlayerNames(newGame.White, newGame.WhiteRating, newGame.Black, newGame.BlackRating);
			whiteClock = newGame.WhiteClock;
			blackClock = newGame.BlackClock;
			SetWhiteClockText(whiteClock);
			SetBlackClockText(blackClock);

			notationBox.Text = newGame.Moves;

			// The clock of the side to move starts. A finished game stays stopped, and a waiting
			// game shows the start countdown.
			if(newGame.Status == Status.Playing)
			{
				if(rules.Player == 0)
				{
					SetClockMode(ClockMode.WhiteRunning);
				}
				else
				{
					SetClockMode(ClockMode.BlackRunning);
				}

				if(IsOurMove())
				{
					BeginOurMove();
				}

				// Resets the stamp baseline so the first periodic stamp goes out 30 s after
				// opening.
				lastStampTick = this.atomicTimer.GetTick();
				drawOffered = false;
				abortOffered = false;
			}
			else if(newGame.Status == Status.Finished)
			{
				SetClockMode(ClockMode.Stopped);
			}
			else
			{
				countDownClock = newGame.CountDown;
				countDownLabel.Text = countDownClock.ToString();
				SetClockMode(ClockMode.CountingDown);
			}

			ShowGamePage(true);
			EnableGameButtons();
			gamePage.Refresh();
		}

		/// <summary>
		/// Unlocks the board and tells the server, with the current tick, that our turn started.
		/// </summary>
		private void BeginOurMove()
		{
			board.Locked = false;
			long time = this.atomicTimer.GetTick();
			client.SendMessage(new MoveStampOutgoingMessage(openedGame.ID, time));
		}

		/// <summary>
		/// Central switch for clock state, timer interval, label colours and countdown visibility;
		/// every mode change goes through here.
		/// </summary>
		private void SetClockMode(ClockMode newMode)
		{
			clockMode = newMode;
			if(newMode == ClockMode.Stopped)
			{
				// Stopped: the timer is off and all labels turn black, so neither side looks
				// active.
				clockTimer.Enabled = false;
				this.topClockLabel.ForeColor = Color.Black;
				this.topPlayerLabel.ForeColor = Color.Black;
				this.bottomClockLabel.ForeColor = Color.Black;
				this.bottomPlayerLabel.ForeColor = Color.Black;
				countDownLabel.Visible = false;
			}
			else if((newMode == ClockMode.WhiteRunning) || (newMode == ClockMode.BlackRunning))
			{
				// clock displays wrong value if it is 10 sec or less and timer interval is greater
				if(((newMode == ClockMode.WhiteRunning) && (whiteClock < 10000)) || ((newMode == ClockMode.BlackRunning) && (blackClock < 10000)))
				{
					clockTimer.Interval = 100;
				}
				else
				{
					clockTimer.Interval = 1000;
				}
				// Restarting atomicTimer makes elapsed time count from this switch, which is why
				// the stored clocks are not reduced.
				clockTimer.Enabled = true;
				this.atomicTimer.Start();
				// topColored is true when the side to move is drawn at the bottom (white
				// unflipped, or black flipped). Then the bottom clock turns red and the top label
				// turns grey.
				bool topColored = ((newMode == ClockMode.WhiteRunning) && !board.InvertBoard) || ((newMode == ClockMode.BlackRunning) && board.InvertBoard);
				if(topColored)
				{
					this.topClockLabel.ForeColor = Color.Gray;
					this.topPlayerLabel.ForeColor = Color.Gray;
					this.bottomClockLabel.ForeColor = Color.Red;
					this.bottomPlayerLabel.ForeColor = Color.Black;
				}
				else
				{
					this.topClockLabel.ForeColor = Color.Red;
					this.topPlayerLabel.ForeColor = Color.Black;
					this.bottomClockLabel.ForeColor = Color.Gray;
					this.bottomPlayerLabel.ForeColor = Color.Gray;
				}
				countDownLabel.Visible = false;
			}
			else
			{
				// Countdown mode ticks once per second and shows the big red counter over the
				// board.
				this.atomicTimer.Start();
				clockTimer.Interval = 1000;
				clockTimer.Enabled = true;
				countDownLabel.Visible = true;
			}
		}

		/// <summary>
		/// Blink counter in tenths of a second, kept below 10 so offers toggle about once per
		/// second at either timer interval.
		/// </summary>
		private int drawAbortTicker;

		/// <summary>
		/// Redraws the running clock from the stored value minus elapsed time. Example: whiteClock
		/// 65000 and 5300 ms elapsed show 59700 ms. The countdown mode just decrements and returns
		/// before the stamp logic.
		/// </summary>
		private void clockTimer_Tick(object sender, EventArgs e)
		{
			if(openedGame == null)
			{
				return;
			}

			int elapsed = (int)this.atomicTimer.Stop();

			int remaining = 0;
			if(clockMode == ClockMode.WhiteRunning)
			{
				remaining = whiteClock - elapsed;
				SetWhiteClockText(remaining);
			}
			else if(clockMode == ClockMode.BlackRunning)
			{
				remaining = blackClock - elapsed;
				SetBlackClockText(remaining);
			}
			else if(clockMode == ClockMode.CountingDown)
			{
				// The countdown stops at zero; the game starting is left to a later server
				// message.
				if(countDownClock > 0)
				{
					countDownClock--;
					countDownLabel.Text = countDownClock.ToString();
				}
				return;
			}

			// clock displays wrong value if it is 10 sec or less and timer interval is greater
			if(remaining < 10000)
			{
				// The interval is only lowered here; it returns to 1000 ms when SetClockMode runs
				// for the next move.
				clockTimer.Interval = 100;
			}

			if(openedGame.Playing)
			{
				long tick = this.atomicTimer.GetTick();
				const long stampTimeout = 30000; //30 sec
				// Sends a keep-alive stamp every 30 s of ticks while we play.
				if(tick - lastStampTick >= stampTimeout)
				{
					client.SendMessage(new StampOutgoingMessage(tick));
					lastStampTick = tick;
				}
				bool weMove = IsOurMove();
				// While our own clock reads -1000 ms or less, a stamp goes out on every tick, ten
				// per second at the 100 ms interval, until the server ends the game.
				if(weMove && remaining <= -1000) //give enough time to receive flag fall
				{
					client.SendMessage(new StampOutgoingMessage(tick));
				}
				// Offers blink only while the opponent moves. At 1000 ms each tick adds 10 and
				// wraps at once. At 100 ms ten ticks are needed, so both give one toggle per
				// second.
				if(!weMove)
				{
					if(clockTimer.Interval == 1000)
					{
						drawAbortTicker += 10;
					}
					else
					{
						drawAbortTicker++;
					}
					if(drawAbortTicker >= 10)
					{
						drawAbortTicker = 0;
					}
					if(drawAbortTicker == 0)
					{
						// Swaps between the normal and highlighted images (3/5 for draw, 4/6 for
						// abort); EnableGameButtons resets them to 3 and 4.
						if(drawOffered)
						{
							if(tbDrawButton.ImageIndex == 3)
							{
								tbDrawButton.ImageIndex = 5;
							}
							else
							{
								tbDrawButton.ImageIndex = 3;
							}
						}
						if(abortOffered)
						{
							if(tbAbortButton.ImageIndex == 4)
							{
								tbAbortButton.ImageIndex = 6;
							}
							else
							{
								tbAbortButton.ImageIndex = 4;
							}
						}

					}
				}
			}
		}

		/// <summary>
		/// White's clock text: negative times show as zero. White is drawn at the bottom unless the
		/// board is inverted.
		/// </summary>
		private void SetWhiteClockText(int wclock)
		{
			if(wclock < 0)
			{
				wclock = 0;
			}
			string str = Rendario.Utility.Utils.MillisecondsToString(wclock);
			if(board.InvertBoard == false)
			{
				this.bottomClockLabel.Text = str;
			}
			else
			{
				this.topClockLabel.Text = str;	
			}
		}

		/// <summary>
		/// Mirror of SetWhiteClockText: black is at the top unless the board is inverted.
		/// </summary>
		private void SetBlackClockText(int bclock)
		{
			if(bclock < 0)
			{
				bclock = 0;
			}
			string str = Rendario.Utility.Utils.MillisecondsToString(bclock);
			if(board.InvertBoard == false)
			{
				this.topClockLabel.Text = str;
			}
			else
			{
				this.bottomClockLabel.Text = str;
			}
		}

		/// <summary>
		/// Puts each name beside its side of the board, following InvertBoard, so call it after
		/// InvertBoard is set.
		/// </summary>
		private void SetPlayerNames(string white, string wrat, string black, string brat)
		{
			if(board.InvertBoard == false)
			{
				topPlayerLabel.Text = ConstructPlayerDisplayName(black, brat);
				bottomPlayerLabel.Text = ConstructPlayerDisplayName(white, wrat);
			}
			else
			{
				topPlayerLabel.Text = ConstructPlayerDisplayName(white, wrat);
				bottomPlayerLabel.Text = ConstructPlayerDisplayName(black, brat);
			}
		}

		/// <summary>
		/// Names longer than 11 characters are cut to 9 plus "...": "abcdefghijkl" with rating 1500
		/// becomes "abcdefghi...(1500)". An 11-character name stays whole.
		/// </summary>
		private string ConstructPlayerDisplayName(string name, string rating)
		{
			if(name.Length > 11)
			{
				return string.Format("{0}...({1})", name.Substring(0, 9), rating);
			}
			else
			{
				return string.Format("{0}({1})", name, rating);
			}
		}

		/// <summary>
		/// Tells the server we leave the current game, hides the game tab and clears openedGame.
		/// Observed games are unobserved unless the same waiting game is being reopened. Played
		/// games get "leave" only once finished.
		/// </summary>
		private void CloseCurrentGame(string newID)
		{
			if(openedGame == null)
			{
				return;
			}
			switch(openedGame.Relation)
			{
				case Relation.Observe:
					if(!((openedGame.Status == Status.Waiting) && (openedGame.ID == newID)))
					{
						client.SendMessage(new UnobserveOutgoingMessage(openedGame.ID));
					}
					break;
				case Relation.White:
				case Relation.Black:
					if(openedGame.Status == Status.Finished)
					{
						client.SendMessage(new LeaveGameOutgoingMessage(openedGame.ID));
					}
					break;
			}
			SetClockMode(ClockMode.Stopped);
			ShowGamePage(false);
			openedGame = null;
		}

		/// <summary>
		/// The game tab is index 4 and is added or removed as needed, so fewer than 5 pages means
		/// it is absent. Hiding returns to the remembered tab if it is one of the four fixed ones,
		/// otherwise to Players.
		/// </summary>
		private void ShowGamePage(bool show)
		{
			if(show)
			{
				if(tabControl.TabPages.Count < 5)
				{
					tabControl.TabPages.Add(gamePage);
				}
				lastViewedPage = tabControl.SelectedIndex;
				tabControl.SelectedIndex = 4;
			}
			else
			{
				if(tabControl.TabPages.Count >= 5)
				{
					tabControl.TabPages.RemoveAt(4);
				}
				if(lastViewedPage != -1 && lastViewedPage < 4)
				{
					tabControl.SelectedIndex = lastViewedPage;
				}
				else
				{
					tabControl.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Clears leftovers from a previous session, then requests every list. The replies fill the
		/// views through the pump. Requesting the filter first lets its reply, if answered in
		/// order, set filter before the players list is filtered by it.
		/// </summary>
		private void LoginOK()
		{
			CleanUp();

			// The order is significant
			client.SendMessage(new GetPlayersFilterOutgoingMessage());
			client.SendMessage(new GetPlayersOutgoingMessage());
			client.SendMessage(new GetChallengesOutgoingMessage());
			client.SendMessage(new GetGamesOutgoingMessage());

			AddToChat(Language.Get("welcome") + ", " + userApprovedName, false, false);
			// The tabs appear only now; until then the pump keeps blinking the logging-in picture.
			tabControl.Visible = true;
		}

		/// <summary>
		/// Resets every list, field and control to the state right after login, including closing
		/// any open game and stopping its clock.
		/// </summary>
		private void CleanUp()
		{
			players = new Player[0];
			filter = PlayersFilter.Default;
			games = new Game[0];
			this.playersView.Items.Clear();
			OpenFilterControls(false);
			SetFilterControls(filter);
			challengeButton.Enabled = false;
			this.playersLabel.Text = "";
			this.challengesView.Items.Clear();
			OpenSeekControls(false);
			SetSeekControlsToDefault();
			acceptButton.Enabled = false;
			declineRemoveButton.Enabled = false;
			this.gamesView.Items.Clear();
			observeButton.Enabled = false;
			this.gamesLabel.Text = "";
			this.chatBox.Text = "";
			this.chatEnterBox.Text = "";
			this.sayToCombo.SelectedIndex = 0;
			ShowGamePage(false);
			openedGame = null;
			SetClockMode(ClockMode.Stopped);
		}

		/// <summary>
		/// Builds or replaces one challenge row keyed by its id in Tag. Time shows as minutes then
		/// increment: "5" and "0" give "5+0", while a negative increment keeps its own sign, as in
		/// "3-2". Icons 4, 5 and 6 mark bullet, blitz and standard, and any other type gets 3.
		/// </summary>
		private void AddChallenge(IncomingMessage chall)
		{
			string id = chall["id"];
			string kind = "";
			switch(chall["kind"])
			{
				case "seek":
					kind = Language.Get("seekKind");
					break;
				case "chall":
					kind = Language.Get("personalKind");
					break;
				case "own":
					kind = Language.Get("ownKind");
					break;
			}
			string login = chall["login"];
			string rating = chall["rating"];
			string time = string.Format("{0}{1}{2}", chall["time"], Convert.ToInt32(chall["inc"]) >= 0 ? "+" : "", chall["inc"]);
			string timetype = "";
			int res_id = 3;
			switch(chall["timetype"])
			{
				case "bullet":
					timetype = Language.Get("bullet");
					res_id = 4;
					break;
				case "blitz":
					timetype = Language.Get("blitz");
					res_id = 5;
					break;
				case "standard":
					timetype = Language.Get("std");
					res_id = 6;
					break;
			}
			string rated = chall["rated"] == "true" ? Language.Get("yes") : Language.Get("no");
			string color = "";
			switch(chall["color"])
			{
				case "auto":
					color = Language.Get("auto");
					break;
				case "black":
					color = Language.Get("black");
					break;
				case "white":
					color = Language.Get("white");
					break;
			}
			// Column order is rating, login, type, time, colour, rated, kind. Column 6 (kind) is
			// read back in challengesView_SelectedIndexChanged.
			ListViewItem item = ConstructViewItem(rating, login, timetype, time, color, rated, kind);
			item.ImageIndex = res_id;
			item.Tag = id;
			bool changed = false;
			// An existing row with the same id is overwritten in place, so repeated "chall"
			// messages update rather than duplicate.
			for(int i = 0; i < challengesView.Items.Count; ++i)
			{
				if((string)challengesView.Items[i].Tag == id)
				{
					challengesView.Items[i] = item;
					changed = true;
					break;
				}
			}
			if(!changed)
			{
				this.challengesView.Items.Add(item);
			}

			// Debug aid: shows the id of challenges from the test login when DEBUG is on.
			if(login == "0test" && DEBUG)
			{
				debugChallengeId = id;
				MessageBox.Show("id = " + id);
			}
		}

		/// <summary>
		/// Removes the first row whose Tag equals id; an unknown id changes nothing.
		/// </summary>
		private void RemoveChallenge(string id)
		{
			if(id == debugChallengeId && DEBUG)
			{
				MessageBox.Show("Remove message: " + id);
			}
			for(int i = 0; i < challengesView.Items.Count; ++i)
			{
				if((string)challengesView.Items[i].Tag == id)
				{
					challengesView.Items.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Mirrors a filter into the radio buttons and rating boxes.
		/// </summary>
		private void SetFilterControls(PlayersFilter f)
		{
			switch(f.Type)
			{
				case FilterType.Registered: registeredButton.Checked = true; break;
				case FilterType.Guests: guestsButton.Checked = true; break;
				case FilterType.All: allButton.Checked = true; break;
			}
			minRatingBox.Value = (decimal)f.MinRating;
			maxRatingBox.Value = (decimal)f.MaxRating;
		}

		/// <summary>
		/// Each recognised flag character appends its localized symbol in order. For example "1A"
		/// gives the IM symbol followed by the A symbol. 'B', unknown characters and an empty
		/// string add nothing.
		/// </summary>
		private string TitleFromFlags(string flags)
		{
			StringBuilder title = new StringBuilder();
			for(int i = 0; i < flags.Length; ++i)
			{
				switch(flags[i])
				{
					case 'B': break;
					case '1': title.Append(Language.Get("IMSymbol")); break;
					case '2': title.Append(Language.Get("GMSymbol")); break;
					case '3': title.Append(Language.Get("MSSymbol")); break;
					case '4': title.Append(Language.Get("WGMSymbol")); break;
					case 'A': title.Append(Language.Get("ASymbol")); break;
					case 'C': title.Append(Language.Get("CSymbol")); break;
					case 'a': title.Append(Language.Get("aSymbol")); break;
				}
			}
			return title.ToString();
		}

		/// <summary>
		/// Picks the player's list icon from the last flag character: P→0, L→1, U→2. Anything else,
		/// or empty flags, gives 3.
		/// </summary>
		private int colorFromFlags(string flags)
		{
			if(flags.Length > 0)
			{
				switch(flags[flags.Length - 1])
				{
					case 'P': return 0;
					case 'L': return 1;
					case 'U': return 2;
				}
			}
			return 3;
		}

		/// <summary>
		/// The first value becomes the item text and the rest become subitems in order, so the
		/// argument order must match the view's columns.
		/// </summary>
		private ListViewItem ConstructViewItem(params string[] values)
		{
			ListViewItem item = new ListViewItem();
			item.Text = values[0];
			for(int i = 1; i < values.Length; ++i)
			{
				ListViewItem.ListViewSubItem sub = new ListViewItem.ListViewSubItem();
				sub.Text = values[i];
				item.SubItems.Add(sub);
			}
			return item;
		}

		/// <summary>
		/// Lines are prepended, so the newest message is at the top. Timestamped lines get the
		/// short local time in brackets.
		/// </summary>
		private void AddToChat(string str, bool timestamp, bool notify)
		{
			string aux = "";
			if(timestamp == true)
			{
				aux = string.Format("[{0}] {1}\r\n", DateTime.Now.ToShortTimeString(), str);
			}
			else
			{
				aux = string.Format("{0}\r\n", str);
			}
			chatBox.Text = aux + chatBox.Text;
		}

		/// <summary>
		/// An empty entry sends nothing. A target matching the localized "everybody"
		/// (case-insensitive) shouts; any other target receives a tell under its lower-cased name.
		/// </summary>
		private void chatSendButton_Click(object sender, EventArgs e)
		{
			if(chatEnterBox.Text == "")
			{
				return;
			}

			string whom = sayToCombo.Text.ToLower();
			string text = chatEnterBox.Text;
			if(whom == Language.Get("everybody").ToLower())
			{
				AddToChat(Language.Get("youShout") + text, false, false);
				client.SendMessage(new ShoutOutgoingMessage(text));
			}
			else
			{
				AddToChat(string.Format("{0} {1}: {2}", Language.Get("youTell"), whom, text), false, false);
				client.SendMessage(new TellOutgoingMessage(whom, text));
			}
		}

		/// <summary>
		/// Closing the form runs MainForm_Closed, which saves options.
		/// </summary>
		private void miFileExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void client_OnSocketFailed(string error)
		{
			
		}

		/// <summary>
		/// Stops clock redraws once the socket is gone; queueTimer_Tick handles the user-facing
		/// part.
		/// </summary>
		private void client_OnSocketDisconnected()
		{
			clockTimer.Enabled = false;
		}

		/// <summary>
		/// The only producer for the queue; it touches no controls and holds the lock just long
		/// enough to enqueue.
		/// </summary>
		private void client_OnMessageReceived(IncomingMessage message)
		{
			lock(queueLock)
			{
				queue.Enqueue(message);
			}
		}
		
		/// <summary>
		/// One button toggles the filter panel. At the "closed" height it opens the controls.
		/// Otherwise it closes them and applies their values, re-filtering locally and telling the
		/// server only if something changed.
		/// </summary>
		private void filterButton_Click(object sender, EventArgs e)
		{
			if(Landscape && playersView.Height == playersViewHeightLandscapeClosed || !Landscape && playersView.Height == playersViewHeightPortraitClosed)
			{
				OpenFilterControls(true);
			}
			else
			{
				OpenFilterControls(false);
				PlayersFilter newFilter = new PlayersFilter();
				newFilter.Type = FilterType.All;
				if(registeredButton.Checked == true)
				{
					newFilter.Type = FilterType.Registered;
				}
				else if(guestsButton.Checked == true)
				{
					newFilter.Type = FilterType.Guests;
				}
				newFilter.MinRating = (int)minRatingBox.Value;
				newFilter.MaxRating = (int)maxRatingBox.Value;
				if(newFilter.Type != filter.Type || newFilter.MinRating != filter.MinRating || newFilter.MaxRating != filter.MaxRating)
				{
					filter = newFilter;
					FillPlayersFiltered(players, filter);
					client.SendMessage(new PlayersFilterOutgoingMessage(filter));
				}
			}
		}

		/// <summary>
		/// Opening shrinks the list and hides the challenge button and count label that sit where
		/// the filter controls appear.
		/// </summary>
		private void OpenFilterControls(bool open)
		{
			if(open)
			{
				this.playersView.Height = Landscape ? playersViewHeightLandscapeOpened : playersViewHeightPortraitOpened;
				challengeButton.Visible = false;
				playersLabel.Visible = false;
			}
			else
			{
				this.playersView.Height = Landscape ? playersViewHeightLandscapeClosed : playersViewHeightPortraitClosed;
				challengeButton.Visible = true;
				playersLabel.Visible = true;
			}
		}

		/// <summary>
		/// A player's rating is the highest of the three, checked inclusively against the filter:
		/// 1500/1620/1400 passes a 1600–2000 filter. A guest is "guest" followed only by digits,
		/// with at least one: "guest123" is a guest, "guestx1" and "guest" are not.
		/// </summary>
		private void FillPlayersFiltered(Player[] pl, PlayersFilter f)
		{
			List<Player> ls = new List<Player>();
			if(pl != null)
			{
				foreach(Player p in pl)
				{
					int rat = Math.Max(p.BulletRating, Math.Max(p.BlitzRating, p.StandardRating));
					bool ratF = rat >= f.MinRating && rat <= f.MaxRating;
					bool guest = false;
					if(p.Login.Length >= 6 && p.Login.StartsWith("guest"))
					{
						guest = true;
						for(int i = 5; i < p.Login.Length; ++i)
						{
							if(!char.IsDigit(p.Login[i]))
							{
								guest = false;
								break;
							}
						}
					}
					bool typeF = (f.Type == FilterType.All || (f.Type == FilterType.Guests && guest) || (f.Type == FilterType.Registered && !guest));
					if(ratF && typeF)
					{
						ls.Add(p);
					}
				}
			}
			FillPlayers(ls.ToArray());
		}

		/// <summary>
		/// Sorts the given array in place with the current sort, then lists it. Login goes in Tag
		/// for the challenge button. The label counts only rows shown.
		/// </summary>
		private void FillPlayers(Player[] pl)
		{
			this.playersView.Items.Clear();
			if(pl != null)
			{
				Array.Sort(pl, new PlayerComparer(playerSort));
				for(int i = 0; i < pl.Length; ++i)
				{
					ListViewItem item = ConstructViewItem("", pl[i].DisplayName, pl[i].BulletRating.ToString(), pl[i].BlitzRating.ToString(), pl[i].StandardRating.ToString());
					item.ImageIndex = pl[i].ImageIndex;
					item.Tag = pl[i].Login;
					this.playersView.Items.Add(item);
				}
			}
			this.playersLabel.Text = this.playersView.Items.Count.ToString() + " " + Language.Get("online");
		}

		/// <summary>
		/// Clicking the same column again reverses the order. Status and name start ascending, and
		/// the three rating columns start descending.
		/// </summary>
		private void playersView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			switch(e.Column)
			{
				case 0: playerSort = playerSort == PlayerSort.StatusAsc ? PlayerSort.StatusDesc : PlayerSort.StatusAsc; break;
				case 1: playerSort = playerSort == PlayerSort.NameAsc ? PlayerSort.NameDesc : PlayerSort.NameAsc; break;
				case 2: playerSort = playerSort == PlayerSort.BulletDesc ? PlayerSort.BulletAsc : PlayerSort.BulletDesc; break;
				case 3: playerSort = playerSort == PlayerSort.BlitzDesc ? PlayerSort.BlitzAsc : PlayerSort.BlitzDesc; break;
				case 4: playerSort = playerSort == PlayerSort.StdDesc ? PlayerSort.StdAsc : PlayerSort.StdDesc; break;
			}
			FillPlayersFiltered(players, filter);
		}

		/// <summary>
		/// Sorts the games array in place, so games stays in the displayed order. The id goes in
		/// Tag for the Observe button.
		/// </summary>
		private void FillGames(Game[] gm)
		{
			this.gamesView.Items.Clear();
			if(gm != null)
			{
				Array.Sort(gm, new GameComparer(gameSort));
				for(int i = 0; i < gm.Length; ++i)
				{
					string time = string.Format("{0}{1}{2}", gm[i].Time, gm[i].Inc >= 0 ? "+" : "", gm[i].Inc);
					string st = "";
					switch(gm[i].Status)
					{
						case Status.Playing: st = Language.Get("playing"); break;
						case Status.Finished: st = Language.Get("finished"); break;
						case Status.Waiting: st = Language.Get("waiting"); break;
					}
					ListViewItem item = ConstructViewItem("", gm[i].WhiteRating, gm[i].White, gm[i].BlackRating, gm[i].Black, time, st);
					item.ImageIndex = gm[i].ImageIndex;
					item.Tag = gm[i].ID;
					this.gamesView.Items.Add(item);
				}
			}
			this.gamesLabel.Text = this.gamesView.Items.Count.ToString() + Language.Get("games");
		}

		/// <summary>
		/// Same toggling as for players: rating columns start descending, the others ascending.
		/// </summary>
		private void gamesView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			switch(e.Column)
			{
				case 0: gameSort = gameSort == GameSort.ImageAsc ? GameSort.ImageDesc : GameSort.ImageAsc; break;
				case 1: gameSort = gameSort == GameSort.WRatDesc ? GameSort.WRatAsc : GameSort.WRatDesc; break;
				case 2: gameSort = gameSort == GameSort.WhiteAsc ? GameSort.WhiteDesc : GameSort.WhiteAsc; break;
				case 3: gameSort = gameSort == GameSort.BRatDesc ? GameSort.BRatAsc : GameSort.BRatDesc; break;
				case 4: gameSort = gameSort == GameSort.BlackAsc ? GameSort.BlackDesc : GameSort.BlackAsc; break;
				case 5: gameSort = gameSort == GameSort.TimeAsc ? GameSort.TimeDesc : GameSort.TimeAsc; break;
				case 6: gameSort = gameSort == GameSort.StatusAsc ? GameSort.StatusDesc : GameSort.StatusAsc; break;
			}
			FillGames(games);
		}

		/// <summary>
		/// The disconnect message is sent before the socket closes. The pump stops first so its
		/// next tick does not report a broken connection.
		/// </summary>
		private void miFileLogout_Click(object sender, EventArgs e)
		{
			client.SendMessageSync(new DisconnectOutgoingMessage());
			queueTimer.Enabled = false;
			client.Disconnect();
			ShowLoginForm();
		}

		/// <summary>
		/// One button opens or cancels the seek form, judged by whether the list is at its "closed"
		/// height. Opening resets the form to defaults.
		/// </summary>
		private void addChallengeButton_Click(object sender, EventArgs e)
		{
			if(Landscape && challengesView.Height == challengesViewHeightLandscapeClosed || !Landscape && challengesView.Height == challengesViewHeightPortraitClosed)
			{
				SetSeekControlsToDefault();
				OpenSeekControls(true);
			}
			else
			{
				OpenSeekControls(false);
			}
		}

		/// <summary>
		/// While the seek form is open the list is short and accept/decline are hidden. The add
		/// button becomes "cancel", so a second click closes the form.
		/// </summary>
		private void OpenSeekControls(bool open)
		{
			if(open)
			{
				this.challengesView.Height = Landscape ? challengesViewHeightLandscapeOpened : challengesViewHeightPortraitOpened;
				addChallengeButton.Text = Language.Get("cancel");
				sendChallengeButton.Visible = true;
				acceptDeclinePanel.Visible = false;
			}
			else
			{
				this.challengesView.Height = Landscape ? challengesViewHeightLandscapeClosed : challengesViewHeightPortraitClosed;
				addChallengeButton.Text = Language.Get("addSeek");
				sendChallengeButton.Visible = false;
				acceptDeclinePanel.Visible = true;
			}
		}

		/// <summary>
		/// Defaults are a public seek, the first time preset, automatic colour and unrated. Setting
		/// the time preset runs its handler, which fills the minute and increment boxes.
		/// </summary>
		private void SetSeekControlsToDefault()
		{
			this.opponentCombo.SelectedIndex = 0;
			this.timeControlCombo.SelectedIndex = 0;
			this.colorCombo.SelectedIndex = 0;
			ratedBox.Checked = false;
		}

		/// <summary>
		/// Board bitmaps are picked by orientation at start-up; MainForm_Resize reloads them later.
		/// The combos are filled here because other code selects their entries by index.
		/// </summary>
		private void InitControls()
		{
			if(Landscape)
			{
				board = new Board(Program.MediaPath + "Standard_20_brd.bmp", Program.MediaPath + "Standard_20_pcs.bmp");
			}
			else
			{
				board = new Board(Program.MediaPath + "Standard_24_brd.bmp", Program.MediaPath + "Standard_24_pcs.bmp");
			}
			board.Location = new Point(0, 0);
			board.ShowHighlighted = false;
			board.AllowPreselect = true;

			board.MoveMade += new MoveMadeEventHandler(board_MoveMade);
			boardPanel.Controls.Add(board);

			for(int i = 0; i < predefinedTimes.Length; ++i)
			{
				// Each preset shows as minutes' and increment'', for example 2 and 12 give
				// "2'+12''". The user-defined entry is appended last, at index
				// predefinedTimes.Length.
				timeControlCombo.Items.Add(string.Format("{0}'{1}{2}''", predefinedTimes[i], predefinedIncs[i] >= 0 ? "+" : "", predefinedIncs[i]));
			}
			timeControlCombo.Items.Add(Language.Get("userDefined"));

			opponentCombo.Items.Add(Language.Get("publicSeek"));

			colorCombo.Items.Add(Language.Get("auto"));
			colorCombo.Items.Add(Language.Get("white"));
			colorCombo.Items.Add(Language.Get("black"));

			sayToCombo.Items.Add(Language.Get("everybody"));
		}

		/// <summary>
		/// The value handlers are detached while the boxes are set, so UpdateTimeControlCombo does
		/// not re-select the combo. Choosing "user defined" (or no item) zeroes both boxes.
		/// </summary>
		private void timeControlCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.timeUpDown.ValueChanged -= new EventHandler(timeUpDown_ValueChanged);
			this.incUpDown.ValueChanged -= new EventHandler(incUpDown_ValueChanged);
			int i = this.timeControlCombo.SelectedIndex;
			if(i != -1 && i < predefinedTimes.Length)
			{
				this.timeUpDown.Value = predefinedTimes[i];
				this.incUpDown.Value = predefinedIncs[i];
			}
			else
			{
				this.timeUpDown.Value = 0;
				this.incUpDown.Value = 0;
			}
			this.timeUpDown.ValueChanged += new EventHandler(timeUpDown_ValueChanged);
			this.incUpDown.ValueChanged += new EventHandler(incUpDown_ValueChanged);
		}

		private void timeUpDown_ValueChanged(object sender, EventArgs e)
		{
			UpdateTimeControlCombo();
		}

		private void incUpDown_ValueChanged(object sender, EventArgs e)
		{
			UpdateTimeControlCombo();
		}

		/// <summary>
		/// Re-selects the preset matching the current minutes and increment, otherwise "user
		/// defined". Example: 2 and 12 select index 2, 2 and 0 select the last entry. Its own
		/// handler is detached so this does not overwrite the boxes.
		/// </summary>
		private void UpdateTimeControlCombo()
		{
			this.timeControlCombo.SelectedIndexChanged -= new EventHandler(timeControlCombo_SelectedIndexChanged);
			bool found = false;
			for(int i = 0; i < predefinedTimes.Length; ++i)
			{
				if(timeUpDown.Value == predefinedTimes[i] && incUpDown.Value == predefinedIncs[i])
				{
					timeControlCombo.SelectedIndex = i;
					found = true;
					break;
				}
			}
			if(!found)
			{
				timeControlCombo.SelectedIndex = predefinedTimes.Length;
			}
			this.timeControlCombo.SelectedIndexChanged += new EventHandler(timeControlCombo_SelectedIndexChanged);
		}

		/// <summary>
		/// A typed opponent equal to the localized "public seek" (case-insensitive) becomes an
		/// empty name, meaning an open seek. Colour is read back from the combo text, and unmatched
		/// text stays automatic.
		/// </summary>
		private void sendChallengeButton_Click(object sender, EventArgs e)
		{
			string whom = "";
			if(opponentCombo.Text.ToLower() != Language.Get("publicSeek").ToLower())
			{
				whom = opponentCombo.Text;
			}
			int time = (int)timeUpDown.Value;
			int inc = (int)incUpDown.Value;
			bool rated = ratedBox.Checked;
			ChallengeColor color = ChallengeColor.Auto;
			if(colorCombo.Text == Language.Get("auto"))
			{
				color = ChallengeColor.Auto;
			}
			else if(colorCombo.Text == Language.Get("white"))
			{
				color = ChallengeColor.White;
			}
			else if(colorCombo.Text == Language.Get("black"))
			{
				color = ChallengeColor.Black;
			}
			client.SendMessage(new ChallengeOutgoingMessage(whom, time, inc, rated, color));
			OpenSeekControls(false);
		}

		private void playersView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(playersView.SelectedIndices.Count > 0)
			{
				challengeButton.Enabled = true;
			}
			else
			{
				challengeButton.Enabled = false;
			}
		}

		/// <summary>
		/// Pre-fills the seek form with the selected player's login and jumps to the Challenges tab
		/// (index 1).
		/// </summary>
		private void challengeButton_Click(object sender, EventArgs e)
		{
			if(playersView.SelectedIndices.Count > 0)
			{
				int i = playersView.SelectedIndices[0];
				string opp = (string)playersView.Items[i].Tag;
				SetSeekControlsToDefault();
				opponentCombo.Text = opp;
				opponentCombo.Focus();
				OpenSeekControls(true);
				tabControl.SelectedIndex = 1;
			}
		}

		/// <summary>
		/// Tracks whether the notification balloon is on screen, from its BalloonChanged event.
		/// </summary>
		private bool notificationVisible;
		private void notification_BalloonChanged(object sender, BalloonChangedEventArgs e)
		{
			notificationVisible = e.Visible;
		}

		/// <summary>
		/// Decides the buttons from the localized kind text in column 6. Our own challenge can only
		/// be removed, and others can be accepted or declined. The button text set here is compared
		/// again on click.
		/// </summary>
		private void challengesView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(challengesView.SelectedIndices.Count > 0)
			{
				int i = challengesView.SelectedIndices[0];
				string kind = challengesView.Items[i].SubItems[6].Text;
				if(kind == Language.Get("ownKind"))
				{
					acceptButton.Enabled = false;
					declineRemoveButton.Text = Language.Get("removeButton");
					declineRemoveButton.Enabled = true;
				}
				else if(kind == Language.Get("seekKind") || kind == Language.Get("personalKind"))
				{
					acceptButton.Enabled = true;
					declineRemoveButton.Text = Language.Get("declineButton");
					declineRemoveButton.Enabled = true;
				}
			}
			else
			{
				acceptButton.Enabled = false;
				declineRemoveButton.Enabled = false;
			}
		}

		/// <summary>
		/// Accepts by the id in Tag; a resulting game arrives later as "opengame".
		/// </summary>
		private void acceptButton_Click(object sender, EventArgs e)
		{
			if(challengesView.SelectedIndices.Count > 0)
			{
				int i = challengesView.SelectedIndices[0];
				string id = (string)challengesView.Items[i].Tag;
				client.SendMessage(new AcceptChallengeOutgoingMessage(id));
			}
		}

		/// <summary>
		/// The button text decides between decline and remove. The full list is re-requested
		/// afterwards so the view matches the server. Any exception shows a generic error box.
		/// </summary>
		private void declineRemoveButton_Click(object sender, EventArgs e)
		{
			try
			{
				if(challengesView.SelectedIndices.Count > 0)
				{
					int i = challengesView.SelectedIndices[0];
					string id = (string)challengesView.Items[i].Tag;
					if(declineRemoveButton.Text == Language.Get("declineButton"))
					{
						client.SendMessage(new DeclineChallengeOutgoingMessage(id));
					}
					else
					{
						client.SendMessage(new RemoveChallengeOutgoingMessage(id));
					}
					client.SendMessage(new GetChallengesOutgoingMessage());
					if(DEBUG)
					{
						MessageBox.Show("id = " + id);
					}
				}
			}
			catch
			{
				MessageBox.Show("Error.");
			}
		}

		private void gamesView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(gamesView.SelectedIndices.Count > 0)
			{
				observeButton.Enabled = true;
			}
			else
			{
				observeButton.Enabled = false;
			}
		}

		/// <summary>
		/// Asks to observe the selected game by its Tag id; the server answers with "opengame",
		/// handled by OpenGame.
		/// </summary>
		private void observeButton_Click(object sender, EventArgs e)
		{
			if(gamesView.SelectedIndices.Count > 0)
			{
				int i = gamesView.SelectedIndices[0];
				string id = (string)gamesView.Items[i].Tag;
				client.SendMessage(new ObserveOutgoingMessage(id));
			}
		}

		/// <summary>
		/// The default button is No, so an accidental confirm does not resign. Returns whether a
		/// resign was sent.
		/// </summary>
		private bool ConfirmAndResign()
		{
			DialogResult res = MessageBox.Show(Language.Get("wantToResign"), Language.Get("programName"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			if(res == DialogResult.Yes)
			{
				client.SendMessage(new ResignOutgoingMessage(openedGame.ID));
				return true;
			}
			return false;
		}

		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Closing a game in progress needs a confirmed resignation. Marking it finished
			// locally makes CloseCurrentGame send "leave" for it.
			if(e.Button == tbCloseButton)
			{
				if(openedGame.Playing)
				{
					if(ConfirmAndResign())
					{
						openedGame.Status = Status.Finished;
					}
					else
					{
						// do not close the game
						return;
					}
				}
				CloseCurrentGame(null);
			}
			else if(e.Button == tbRefreshButton)
			{
				int i = this.tabControl.SelectedIndex;
				if(i == 0)
				{
					client.SendMessage(new GetPlayersOutgoingMessage());
				}
				else if(i == 2)
				{
					client.SendMessage(new GetGamesOutgoingMessage());
				}
			}
			else if(e.Button == tbResignButton)
			{
				ConfirmAndResign();
			}
			else if(e.Button == tbDrawButton)
			{
				client.SendMessage(new DrawOutgoingMessage(openedGame.ID));
			}
			else if(e.Button == tbAbortButton)
			{
				client.SendMessage(new AbortOutgoingMessage(openedGame.ID));
			}
			else if(e.Button == tbDeclineButton)
			{
				client.SendMessage(new DeclPropOutgoingMessage(openedGame.ID));
				drawOffered = false;
				abortOffered = false;
				EnableGameButtons();
			}
		}

		/// <summary>
		/// Shows refresh only on Players and Games and close only on the game tab, then updates the
		/// game buttons for the new tab.
		/// </summary>
		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			int index = this.tabControl.SelectedIndex;
			tbRefreshButton.Visible = (index == 0 || index == 2);
			tbCloseButton.Visible = (index == 4);
			EnableGameButtons();
		}

		/// <summary>
		/// Game actions are visible only for a game we are playing while its tab is shown. Images
		/// reset to the non-blinking versions. Draw is enabled on our move or when the opponent has
		/// offered one.
		/// </summary>
		private void EnableGameButtons()
		{
			if(openedGame == null || !openedGame.Playing || tabControl.SelectedIndex != 4)
			{
				tbResignButton.Visible = false;
				tbDrawButton.Visible = false;
				tbAbortButton.Visible = false;
				tbSeparator2.Visible = false;
				tbDeclineButton.Visible = false;
			}
			else
			{
				tbResignButton.Visible = true;
				tbDrawButton.Visible = true;
				tbAbortButton.Visible = true;
				tbDrawButton.ImageIndex = 3;
				tbAbortButton.ImageIndex = 4;
				tbDrawButton.Enabled = IsOurMove() || drawOffered == true;
				tbSeparator2.Visible = drawOffered || abortOffered;
				tbDeclineButton.Visible = drawOffered || abortOffered;
			}
		}

		/// <summary>
		/// True only while playing and the side to move is our colour (Player 0 white, 1 black).
		/// Observers and finished games always get false.
		/// </summary>
		private bool IsOurMove()
		{
			if(openedGame == null)
			{
				return false;
			}
			return openedGame.Status == Status.Playing && (((openedGame.Relation == Relation.White) && (board.Position.Player == 0)) ||
						((openedGame.Relation == Relation.Black) && (board.Position.Player == 1)));
		}

		/// <summary>
		/// Compares the primary screen's width with its height; a square screen counts as portrait.
		/// </summary>
		private bool Landscape
		{
			get
			{
				Rectangle r = Screen.PrimaryScreen.Bounds;
				return r.Width > Screen.PrimaryScreen.Bounds.Height;
			}
		}

		/// <summary>
		/// Lays out every control in fixed 240×268 (portrait) or 320×188 (landscape) units, then
		/// calls PerformAutoScale. The list heights keep their open or closed state across a
		/// rotation by matching the current scaled Height against the stored values.
		/// </summary>
		private void MainForm_Resize(object sender, EventArgs e)
		{
			Rectangle r = Screen.PrimaryScreen.Bounds;
			if(r.Width <= Screen.PrimaryScreen.Bounds.Height)
			{
				tabControl.Location = new Point(0, 0);
				tabControl.Size = new Size(240, 268);
				challengeButton.Location = new Point(3, 225);
				challengeButton.Size = new Size(72, 17);
				playersView.Location = new Point(0, 0);
				if(playersView.Height == playersViewHeightPortraitOpened)
				{
					// Scaled heights are divided by ScaleFactor back to layout units before
					// auto-scaling. Example at ScaleFactor 2: the stored 316 becomes 158, the same
					// as the designer value.
					playersView.Size = new Size(240, playersViewHeightPortraitOpened / Program.ScaleFactor);
				}
				else if(playersView.Height == playersViewHeightPortraitClosed)
				{
					playersView.Size = new Size(240, playersViewHeightPortraitClosed / Program.ScaleFactor);
				}
				else if(playersView.Height == playersViewHeightLandscapeOpened)
				{
					playersView.Size = new Size(240, playersViewHeightPortraitOpened / Program.ScaleFactor);
				}
				else if(playersView.Height == playersViewHeightLandscapeClosed)
				{
					playersView.Size = new Size(240, playersViewHeightPortraitClosed / Program.ScaleFactor);
				}
				userNumberHeader.Width = 26;
				playerHeader.Width = 85;
				bulletHeader.Width = 42;
				blitzHeader.Width = 42;
				standardHeader.Width = 42;
				maxRatingLabel.Location = new Point(106, 195);
				maxRatingLabel.Size = new Size(66, 17);
				minRatingLabel.Location = new Point(106, 169);
				minRatingLabel.Size = new Size(64, 17);
				allButton.Location = new Point(18, 199);
				allButton.Size = new Size(41, 17);
				guestsButton.Location = new Point(18, 182);
				guestsButton.Size = new Size(66, 17);
				registeredButton.Location = new Point(18, 165);
				registeredButton.Size = new Size(82, 17);
				filterButton.Location = new Point(165, 225);
				filterButton.Size = new Size(72, 17);
				playersLabel.Location = new Point(81, 226);
				playersLabel.Size = new Size(78, 16);
				maxRatingBox.Location = new Point(172, 192);
				maxRatingBox.Size = new Size(64, 22);
				minRatingBox.Location = new Point(172, 165);
				minRatingBox.Size = new Size(64, 22);
				acceptDeclinePanel.Location = new Point(3, 225);
				acceptDeclinePanel.Size = new Size(132, 20);
				sendChallengeButton.Location = new Point(87, 225);
				sendChallengeButton.Size = new Size(72, 17);
				challengesView.Location = new Point(0, 0);
				if(challengesView.Height == challengesViewHeightPortraitOpened)
				{
					challengesView.Size = new Size(240, challengesViewHeightPortraitOpened / Program.ScaleFactor);
				}
				else if(challengesView.Height == challengesViewHeightPortraitClosed)
				{
					challengesView.Size = new Size(240, challengesViewHeightPortraitClosed / Program.ScaleFactor);
				}
				else if(challengesView.Height == challengesViewHeightLandscapeOpened)
				{
					challengesView.Size = new Size(240, challengesViewHeightPortraitOpened / Program.ScaleFactor);
				}
				else if(challengesView.Height == challengesViewHeightLandscapeClosed)
				{
					challengesView.Size = new Size(240, challengesViewHeightPortraitClosed / Program.ScaleFactor);
				}
				ratingHeader.Width = 50;
				loginHeader.Width = 80;
				columnHeader5.Width = 42;
				columnHeader1.Width = 60; 
				columnHeader2.Width = 60; 
				columnHeader4.Width = 45; 
				columnHeader3.Width = 60;
				ratedBox.Location = new Point(129, 193);
				ratedBox.Size = new Size(95, 20);
				colorCombo.Location = new Point(48, 191);
				colorCombo.Size = new Size(61, 22);
				colorLabel.Location = new Point(6, 195);
				colorLabel.Size = new Size(37, 16);
				incUpDown.Location = new Point(164, 163);
				incUpDown.Size = new Size(60, 22);
				timeUpDown.Location = new Point(49, 163);
				timeUpDown.Size = new Size(60, 22);
				incLabel.Location = new Point(129, 167);
				incLabel.Size = new Size(28, 16);
				timeLabel.Location = new Point(6, 167);
				timeLabel.Size = new Size(37, 16);
				timeControlCombo.Location = new Point(115, 135);
				timeControlCombo.Size = new Size(109, 22);
				timeControlLabel.Location = new Point(6, 141);
				timeControlLabel.Size = new Size(105, 16);
				opponentCombo.Location = new Point(75, 107);
				opponentCombo.Size = new Size(149, 22);
				opponentLabel.Location = new Point(6, 110);
				opponentLabel.Size = new Size(70, 16);
				addChallengeButton.Location = new Point(165, 225);
				addChallengeButton.Size = new Size(72, 17);
				gamesLabel.Location = new Point(81, 226);
				gamesLabel.Size = new Size(78, 16);
				observeButton.Location = new Point(3, 225);
				observeButton.Size = new Size(72, 17);
				gamesView.Location = new Point(0, 0);
				gamesView.Size = new Size(240, 222);
				gameStatusHeader.Width = 20;
				wratHeader.Width = 42;
				whiteHeader.Width = 80;
				bratHeader.Width = 42;
				blackHeader.Width = 80;
				timeHeader.Width = 60;
				statusHeader.Width = 60;
				toLabel.Location = new Point(6, 21);
				toLabel.Size = new Size(41, 16);
				chatSendButton.Location = new Point(168, 20);
				chatSendButton.Size = new Size(73, 20);
				tellLabel.Location = new Point(6, 3);
				tellLabel.Size = new Size(41, 16);
				sayToCombo.Location = new Point(50, 20);
				sayToCombo.Size = new Size(119, 22);
				chatEnterBox.Location = new Point(50, 0);
				chatEnterBox.Size = new Size(191, 21);
				chatBox.Location = new Point(-1, 39);
				chatBox.Size = new Size(242, 207);
				countDownLabel.Location = new Point(79, 101);
				countDownLabel.Size = new Size(82, 42);
				topPlayerLabel.Location = new Point(23, 5);
				topPlayerLabel.Size = new Size(114, 20);
				bottomPlayerLabel.Location = new Point(23, 225);
				bottomPlayerLabel.Size = new Size(114, 20);
				bottomClockLabel.Location = new Point(135, 220);
				bottomClockLabel.Size = new Size(82, 25);
				topClockLabel.Location = new Point(135, 0);
				topClockLabel.Size = new Size(82, 25);
				boardPanel.Location = new Point(23, 25);
				boardPanel.Size = new Size(194, 194);
				logginInPicture.Location = new Point(70, 231);
				logginInPicture.Size = new Size(100, 20);
				// A missing background resource for the current language leaves the old image; the
				// exception is swallowed.
				try
				{
					backPictureBox.Image = (System.Drawing.Image)(Resources.ResourceManager.GetObject("backImage_Portrait_"+ClientVersion.Language));
					backPictureBox.Location = new Point(0, 0);
					backPictureBox.Size = new Size(240, 268);
				}
				catch {}
				if(board != null)
				{
					// Portrait bitmaps use 24 px squares at scale 1 and 48 px at scale 2, fitting
					// the 192-unit board.
					if(Program.ScaleFactor == 1)
					{
						board.LoadBrd(Program.MediaPath + "Standard_24_brd.bmp");
						board.LoadPcs(Program.MediaPath + "Standard_24_pcs.bmp");
					}
					else
					{
						board.LoadBrd(Program.MediaPath + "Standard_48_brd.bmp");
						board.LoadPcs(Program.MediaPath + "Standard_48_pcs.bmp");
					}
					board.Size = new Size(192, 192);
				}
				// Portrait has no room beside the board for the move list, so it is hidden.
				notationBox.Visible = false;
			}
			else
			{
				tabControl.Location = new Point(0, 0);
				tabControl.Size = new Size(320, 188);
				challengeButton.Location = new Point(3, 145);
				challengeButton.Size = new Size(72, 17);
				playersView.Location = new Point(0, 0);
				// Both branches pick the landscape height with the same open or closed state as
				// before, so a rotation keeps the filter panel open or closed.
				if(playersView.Height == playersViewHeightPortraitOpened)
				{
					playersView.Size = new Size(320, playersViewHeightLandscapeOpened / Program.ScaleFactor);
				}
				else if(playersView.Height == playersViewHeightPortraitClosed)
				{
					playersView.Size = new Size(320, playersViewHeightLandscapeClosed / Program.ScaleFactor);
				}
				else if(playersView.Height == playersViewHeightLandscapeOpened)
				{
					playersView.Size = new Size(320, playersViewHeightLandscapeOpened / Program.ScaleFactor);
				}
				else if(playersView.Height == playersViewHeightLandscapeClosed)
				{
					playersView.Size = new Size(320, playersViewHeightLandscapeClosed / Program.ScaleFactor);
				}
				userNumberHeader.Width = 26;
				playerHeader.Width = 85;
				bulletHeader.Width = 42;
				blitzHeader.Width = 42;
				standardHeader.Width = 42;
				maxRatingLabel.Location = new Point(139, 115); 
				maxRatingLabel.Size = new Size(66, 17);
				minRatingLabel.Location = new Point(139, 89); 
				minRatingLabel.Size = new Size(64, 17);
				allButton.Location = new Point(51, 119);
				allButton.Size = new Size(41, 17);
				guestsButton.Location = new Point(51, 102);
				guestsButton.Size = new Size(66, 17);
				registeredButton.Location = new Point(51, 85);
				registeredButton.Size = new Size(82, 17);
				filterButton.Location = new Point(245, 145);
				filterButton.Size = new Size(72, 17);
				playersLabel.Location = new Point(121, 146);
				playersLabel.Size = new Size(78, 16);
				maxRatingBox.Location = new Point(205, 112);
				maxRatingBox.Size = new Size(64, 22);
				minRatingBox.Location = new Point(205, 85);
				minRatingBox.Size = new Size(64, 22);

				acceptDeclinePanel.Location = new Point(3, 145);
				acceptDeclinePanel.Size = new Size(132, 20);

				sendChallengeButton.Location = new Point(167, 145);
				sendChallengeButton.Size = new Size(72, 17);
				challengesView.Location = new Point(0, 0);
				if(challengesView.Height == challengesViewHeightPortraitOpened)
				{
					challengesView.Size = new Size(320, challengesViewHeightLandscapeOpened / Program.ScaleFactor);
				}
				else if(challengesView.Height == challengesViewHeightPortraitClosed)
				{
					challengesView.Size = new Size(320, challengesViewHeightLandscapeClosed / Program.ScaleFactor);
				}
				else if(challengesView.Height == challengesViewHeightLandscapeOpened)
				{
					challengesView.Size = new Size(320, challengesViewHeightLandscapeOpened / Program.ScaleFactor);
				}
				else if(challengesView.Height == challengesViewHeightLandscapeClosed)
				{
					challengesView.Size = new Size(320, challengesViewHeightLandscapeClosed / Program.ScaleFactor);
				}
				ratingHeader.Width = 50;
				loginHeader.Width = 80;
				columnHeader5.Width = 42;
				columnHeader1.Width = 60; 
				columnHeader2.Width = 60; 
				columnHeader4.Width = 45; 
				columnHeader3.Width = 60;
				ratedBox.Location = new Point(216, 117);
				ratedBox.Size = new Size(100, 20);
				colorCombo.Location = new Point(252, 86);
				colorCombo.Size = new Size(61, 22);
				colorLabel.Location = new Point(215, 90);
				colorLabel.Size = new Size(37, 16);
				incUpDown.Location = new Point(141, 114);
				incUpDown.Size = new Size(51, 22);
				timeUpDown.Location = new Point(50, 114);
				timeUpDown.Size = new Size(51, 22);
				incLabel.Location = new Point(107, 118);
				incLabel.Size = new Size(28, 16);
				timeLabel.Location = new Point(7, 118);
				timeLabel.Size = new Size(37, 16);
				timeControlCombo.Location = new Point(91, 86);
				timeControlCombo.Size = new Size(101, 22);
				timeControlLabel.Location = new Point(7, 90);
				timeControlLabel.Size = new Size(78, 16);
				opponentCombo.Location = new Point(76, 58);
				opponentCombo.Size = new Size(237, 22);
				opponentLabel.Location = new Point(7, 61);
				opponentLabel.Size = new Size(70, 16);
				addChallengeButton.Location = new Point(245, 145);
				addChallengeButton.Size = new Size(72, 17);
				gamesLabel.Location = new Point(121, 146);
				gamesLabel.Size = new Size(78, 16);
				observeButton.Location = new Point(3, 145);
				observeButton.Size = new Size(72, 17);
				gamesView.Location = new Point(0, 0);
				gamesView.Size = new Size(320, 142);
				gameStatusHeader.Width = 20;
				wratHeader.Width = 42;
				whiteHeader.Width = 80;
				bratHeader.Width = 42;
				blackHeader.Width = 80;
				timeHeader.Width = 60;
				statusHeader.Width = 60;
				toLabel.Location = new Point(6, 21);
				toLabel.Size = new Size(41, 16);
				chatSendButton.Location = new Point(248, 20);
				chatSendButton.Size = new Size(73, 20);
				tellLabel.Location = new Point(6, 3);
				tellLabel.Size = new Size(41, 16);
				sayToCombo.Location = new Point(50, 20);
				sayToCombo.Size = new Size(199, 22);
				chatEnterBox.Location = new Point(50, 0);
				chatEnterBox.Size = new Size(271, 21);
				chatBox.Location = new Point(-1, 39);
				chatBox.Size = new Size(322, 127);
				topPlayerLabel.Location = new Point(168, 5);
				topPlayerLabel.Size = new Size(145, 20);
				bottomPlayerLabel.Location = new Point(168, 50);
				bottomPlayerLabel.Size = new Size(145, 20);
				bottomClockLabel.Location = new Point(200, 66);
				bottomClockLabel.Size = new Size(82, 25);
				topClockLabel.Location = new Point(200, 21);
				topClockLabel.Size = new Size(82, 25);
				boardPanel.Location = new Point(2, 2);
				boardPanel.Size = new Size(162, 162);
				countDownLabel.Location = new Point(40, 60);
				countDownLabel.Size = new Size(82, 42);
				logginInPicture.Location = new Point(119, 155);
				logginInPicture.Size = new Size(100, 20);
				try
				{
					backPictureBox.Image = (System.Drawing.Image)(Resources.ResourceManager.GetObject("backImage_Landscape_"+ClientVersion.Language));
					backPictureBox.Location = new Point(0, 0);
					backPictureBox.Size = new Size(320, 188);
				}
				catch {}
				if(board != null)
				{
					// Landscape uses 20 px or 40 px squares for the 160-unit board.
					if(Program.ScaleFactor == 1)
					{
						board.LoadBrd(Program.MediaPath + "Standard_20_brd.bmp");
						board.LoadPcs(Program.MediaPath + "Standard_20_pcs.bmp");
					}
					else
					{
						board.LoadBrd(Program.MediaPath + "Standard_40_brd.bmp");
						board.LoadPcs(Program.MediaPath + "Standard_40_pcs.bmp");
					}
					board.Size = new Size(160, 160);
				}
				// Landscape shows the move list to the right of the board.
				notationBox.Visible = true;
			}

			// List and toolbar icons grow with ScaleFactor: 12 and 19 px become 24 and 38 px at
			// scale 2.
			imageList.ImageSize = new Size(12 * Program.ScaleFactor, 12 * Program.ScaleFactor);
			tbImageList.ImageSize = new Size(19 * Program.ScaleFactor, 19 * Program.ScaleFactor);
			if(Program.ScaleFactor == 2)
			{
				boardPanel.Width -= 1;
				boardPanel.Height -= 1;
			}

			// This is needed to prevent form scale
			this.AutoScaleDimensions = new SizeF(96, 96);
			this.PerformAutoScale();
		}

		/// <summary>
		/// Replaces designer texts with Language strings, keyed mostly by control name and
		/// property. The logging-in image is chosen by the client's language code.
		/// </summary>
		private void Localize()
		{
			logginInPicture.Image = (System.Drawing.Image)Resources.ResourceManager.GetObject("logginin_" + ClientVersion.Language);
			this.Text = Language.Get("programName");
			menuItem1.Text = Language.Get("menuItem1.Text");
			miFileLogout.Text = Language.Get("miFileLogout.Text");
			miFileExit.Text = Language.Get("miFileExit.Text");

			usersPage.Text = Language.Get("usersPage.Text");
			challengeButton.Text = Language.Get("challengeButton.Text");
			userNumberHeader.Text = Language.Get("userNumberHeader.Text");
			playerHeader.Text = Language.Get("playerHeader.Text");
			bulletHeader.Text = Language.Get("bulletHeader.Text");
			blitzHeader.Text = Language.Get("blitzHeader.Text");
			standardHeader.Text = Language.Get("standardHeader.Text");
			maxRatingLabel.Text = Language.Get("maxRatingLabel.Text");
			minRatingLabel.Text = Language.Get("minRatingLabel.Text");
			allButton.Text = Language.Get("allButton.Text");
			guestsButton.Text = Language.Get("guestsButton.Text");
			registeredButton.Text = Language.Get("registeredButton.Text");
			filterButton.Text = Language.Get("filterButton.Text");

			challengesPage.Text = Language.Get("challengesPage.Text");
			acceptButton.Text = Language.Get("acceptButton.Text");
			declineRemoveButton.Text = Language.Get("declineRemoveButton.Text");
			sendChallengeButton.Text = Language.Get("sendChallengeButton.Text");
			ratingHeader.Text = Language.Get("ratingHeader.Text");
			loginHeader.Text = Language.Get("loginHeader.Text");
			columnHeader5.Text = Language.Get("columnHeader5.Text");
			columnHeader1.Text = Language.Get("columnHeader1.Text");
			columnHeader2.Text = Language.Get("columnHeader2.Text");
			columnHeader4.Text = Language.Get("columnHeader4.Text");
			columnHeader3.Text = Language.Get("columnHeader3.Text");
			ratedBox.Text = Language.Get("ratedBox.Text");
			colorLabel.Text = Language.Get("colorLabel.Text");
			incLabel.Text = Language.Get("incLabel.Text");
			timeLabel.Text = Language.Get("timeLabel.Text");
			timeControlLabel.Text = Language.Get("timeControlLabel.Text");
			opponentLabel.Text = Language.Get("opponentLabel.Text");
			addChallengeButton.Text = Language.Get("addChallengeButton.Text");

			gamesPage.Text = Language.Get("gamesPage.Text");
			observeButton.Text = Language.Get("observeButton.Text");
			gameStatusHeader.Text = Language.Get("gameStatusHeader.Text");
			wratHeader.Text = Language.Get("wratHeader.Text");
			whiteHeader.Text = Language.Get("whiteHeader.Text");
			bratHeader.Text = Language.Get("bratHeader.Text");
			blackHeader.Text = Language.Get("blackHeader.Text");
			timeHeader.Text = Language.Get("timeHeader.Text");
			statusHeader.Text = Language.Get("statusHeader.Text");

			chatPage.Text = Language.Get("chatPage.Text");
			toLabel.Text = Language.Get("toLabel.Text");
			chatSendButton.Text = Language.Get("chatSendButton.Text");
			tellLabel.Text = Language.Get("tellLabel.Text");

			gamePage.Text = Language.Get("gamePage.Text");

			notification.Caption = Language.Get("notification.Caption");

			tbCloseButton.ToolTipText = Language.Get("tbCloseButton.ToolTipText");
			tbRefreshButton.ToolTipText = Language.Get("tbRefreshButton.ToolTipText");
			tbResignButton.ToolTipText = Language.Get("tbResignButton.ToolTipText");
			tbDrawButton.ToolTipText = Language.Get("tbDrawButton.ToolTipText");
			tbAbortButton.ToolTipText = Language.Get("tbAbortButton.ToolTipText");
			tbDeclineButton.ToolTipText = Language.Get("tbDeclineButton.ToolTipText");
		}
	}
}
