/*
 * Shows a splash screen with login and password fields and three ways in: login, guest or
 * registration. Each choice stores a LoginAction and starts a worker thread that calls
 * client.Connect, while a 50 ms UI timer animates the progress bar and blinks the connecting
 * picture. The timer polls the nullable connected field that the thread sets. Once it has a value,
 * the timer unlocks the controls and either closes the dialog with OK or reports the failure.
 * Callers then read LoginAction, RegistrationData, Login, Password and SavePassword, and the
 * layout is rebuilt on Load and on Resize for portrait or landscape screens.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Rendario.Chess.PocketChessPlanet.Properties;
using Rendario.Player;
using Rendario.Utility;

namespace Rendario.Chess.PocketChessPlanet
{
  /// <summary>
  /// Форма для отображения заставки при запуске приложения и входа в систему
  /// </summary>
  public class LoginForm : Form
  {
    #region Конструктор

    /// <summary>
    /// Localize must follow InitializeComponent because it writes to controls created there. The
    /// single RegisterForm is kept for the form's lifetime, so RegistrationData reflects the last
    /// registration dialog.
    /// </summary>
    public LoginForm(XMLClient client)
    {
      InitializeComponent();
      Localize();
      registerForm = new RegisterForm();
      progressTimer = new System.Windows.Forms.Timer();
      progressTimer.Interval = 50;
      progressTimer.Tick += new System.EventHandler(progressTimer_Tick);
      this.client = client;
    }

    #endregion

    /// <summary>
    /// The bar steps 0..100 and then wraps to 0, so a full sweep takes about 101 ticks, roughly 5 s
    /// at 50 ms. The picture toggles whenever the value is a multiple of 10 other than 100, which
    /// is about every 0.5 s.
    /// </summary>
    private void progressTimer_Tick(object sender, EventArgs e)
    {
      // отображение "мигающей" картинки
      if (progressBar.Value % 10 == 0 && progressBar.Value != 100)
        connectingPicture.Visible = !connectingPicture.Visible;
      // пусковая площадка progress bar-а
      if (progressBar.Value < 100)
        progressBar.Value++;
      else
        progressBar.Value = 0;
      // вошли в главное меню или не смогли соединиться
      if (connected != null)
      {
        // The timer is stopped first so that the result is handled on this tick only. All input
        // controls are then restored to their state before ConnectAndExit.
        progressTimer.Enabled = false;
        progressBar.Value = 0;
        progressBar.Visible = false;
        connectingPicture.Visible = false;
        loginBox.Enabled = true;
        passBox.Enabled = true;
        enterButton.Enabled = true;
        guestButton.Enabled = true;
        registerButton.Enabled = true;

        // Setting DialogResult to OK closes the modal form. On failure the form stays open with
        // its controls enabled, so the user can try again.
        if ((bool) connected)
          DialogResult = DialogResult.OK;
        else
          MessageBox.Show(Language.Get("unableEstablish"), Language.Get("programName"));
      }
    }

    /// <summary>
    /// Кнопка выход из программы
    /// </summary>
    private void exitMenuItem_Click(object sender, EventArgs e)
    {
      // Closes the dialog without changing userAction.
      DialogResult = DialogResult.Cancel;
    }
    
    /// <summary>
    /// Вход под своим логином
    /// </summary>
    private void enterButton_Click(object sender, EventArgs e)
    {
      userAction = LoginAction.Login;
      ConnectAndExit();
    }

    /// <summary>
    /// Вход в качестве гостя
    /// </summary>
    private void GuestButton_Click(object sender, EventArgs e)
    {
      userAction = LoginAction.Guest;
      ConnectAndExit();
    }

    /// <summary>
    /// Вход с целью регистрации, пользователем создается логин
    /// </summary>
    private void registerButton_Click(object sender, EventArgs e)
    {
      // An OK result from the registration dialog connects as Register, and Abort also closes this
      // form with Cancel. Any other result leaves the login form as it was.
      DialogResult res = registerForm.ShowDialog();
      if (res == DialogResult.OK)
      {
        userAction = LoginAction.Register;
        ConnectAndExit();
      }
      else if (res == DialogResult.Abort)
        DialogResult = DialogResult.Cancel;
    }

    #region Поля и свойства

    private IContainer components;
    private MainMenu loginMenu;
    private MenuItem exitMenuItem;
    private Button enterButton;
    private TextBox passBox;
    private TextBox loginBox;
    private PictureBox splashBox;
    private Button guestButton;
    private Button registerButton;
    private ProgressBar progressBar;
    private PictureBox connectingPicture;
    private CheckBox savePasswordBox;

    private XMLClient client;
    private System.Windows.Forms.Timer progressTimer;
    /// <summary>
    /// Null while an attempt is in progress. It is written by the worker thread and read by
    /// progressTimer_Tick on the UI thread.
    /// </summary>
    private bool? connected;
    private LoginAction userAction;
    private RegisterForm registerForm;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.loginMenu = new MainMenu();
      this.exitMenuItem = new MenuItem();
      this.enterButton = new Button();
      this.passBox = new TextBox();
      this.loginBox = new TextBox();
      this.guestButton = new Button();
      this.registerButton = new Button();
      this.progressBar = new ProgressBar();
      this.savePasswordBox = new CheckBox();
      this.connectingPicture = new PictureBox();
      this.splashBox = new PictureBox();
      this.SuspendLayout();

      loginMenu.MenuItems.Add(this.exitMenuItem);
      
      this.exitMenuItem.Text = "Exit";
      this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
      
      this.enterButton.Location = new System.Drawing.Point(144, 205);
      this.enterButton.Name = "enterButton";
      this.enterButton.Size = new System.Drawing.Size(72, 20);
      this.enterButton.TabIndex = 31;
      this.enterButton.Text = "Enter";
      this.enterButton.Click += new System.EventHandler(this.enterButton_Click);
      
      this.passBox.Location = new System.Drawing.Point(90, 140);
      this.passBox.Name = "passBox";
      this.passBox.PasswordChar = '*';
      this.passBox.Size = new System.Drawing.Size(126, 21);
      this.passBox.TabIndex = 30;
      
      this.loginBox.Location = new System.Drawing.Point(90, 115);
      this.loginBox.Name = "loginBox";
      this.loginBox.Size = new System.Drawing.Size(126, 21);
      this.loginBox.TabIndex = 29;
      
      this.guestButton.Location = new System.Drawing.Point(3, 184);
      this.guestButton.Name = "guestButton";
      this.guestButton.Size = new System.Drawing.Size(87, 20);
      this.guestButton.TabIndex = 35;
      this.guestButton.Text = "Guest";
      this.guestButton.Click += new System.EventHandler(this.GuestButton_Click);
      
      this.registerButton.Location = new System.Drawing.Point(3, 206);
      this.registerButton.Name = "registerButton";
      this.registerButton.Size = new System.Drawing.Size(87, 20);
      this.registerButton.TabIndex = 36;
      this.registerButton.Text = "Register";
      this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
      
      this.progressBar.Location = new System.Drawing.Point(0, 257);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(240, 11);
      this.progressBar.Visible = false;
      
      this.savePasswordBox.Location = new System.Drawing.Point(90, 165);
      this.savePasswordBox.Name = "savePasswordBox";
      this.savePasswordBox.Size = new System.Drawing.Size(15, 15);
      this.savePasswordBox.TabIndex = 38;

      this.connectingPicture.Location = new System.Drawing.Point(70, 231);
      this.connectingPicture.Name = "connectingPicture";
      this.connectingPicture.Size = new System.Drawing.Size(100, 20);
      this.connectingPicture.SizeMode = PictureBoxSizeMode.StretchImage;
      this.connectingPicture.Visible = false;
      
      this.splashBox.Location = new System.Drawing.Point(0, 0);
      this.splashBox.Name = "splashBox";
      this.splashBox.Size = new System.Drawing.Size(240, 268);
      this.splashBox.SizeMode = PictureBoxSizeMode.StretchImage;

      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.ControlBox = false;
      this.Controls.Add(this.savePasswordBox);
      this.Controls.Add(this.connectingPicture);
      this.Controls.Add(this.progressBar);
      this.Controls.Add(this.registerButton);
      this.Controls.Add(this.guestButton);
      this.Controls.Add(this.enterButton);
      this.Controls.Add(this.passBox);
      this.Controls.Add(this.loginBox);
      this.Controls.Add(this.splashBox);
      this.Menu = this.loginMenu;
      this.Name = "LoginForm";
      this.Text = "Chess Planet";
      this.Resize += new EventHandler(LoginForm_Resize);
      this.Load += new EventHandler(LoginForm_Resize);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Получить действие, выбранное пользователем (Вход, гость или регистрация)
    /// </summary>
    public LoginAction LoginAction
    {
      // Before any button has been used, this returns the default value of the LoginAction enum.
      get { return userAction; }
    }

    /// <summary>
    /// Получить регистрацинные данные, введенные пользователем
    /// </summary>
    public RegistrationData RegistrationData
    {
      // Delegates to the RegisterForm created in the constructor.
      get { return registerForm.RegistrationData; }
    }

    /// <summary>
    /// Получить или установить введенный логин
    /// </summary>
    [Options(Default = "")]
    public String Login
    {
      get { return loginBox.Text; }
      set { loginBox.Text = value; }
    }

    /// <summary>
    /// Получить или установить введенный пароль
    /// </summary>
    [Options(Default = "")]
    public String Password
    {
      get { return passBox.Text; }
      set { passBox.Text = value; }
    }

    /// <summary>
    /// Получить или установить, сохранять ли логин и пароль в настройках
    /// </summary>
    [Options(Default = false)]
    public bool SavePassword
    {
      get { return savePasswordBox.Checked; }
      set { savePasswordBox.Checked = value; }
    }
    #endregion

    /// <summary>
    /// Locks input and starts the animation before the connection starts. connected is cleared so
    /// that the tick handler waits for this attempt's result rather than a previous one. Ticks run
    /// on the UI thread, so none can fire before this method returns.
    /// </summary>
    private void ConnectAndExit()
    {
      // отображение progress bar-а и заблокирование формы
      loginBox.Enabled = false;
      passBox.Enabled = false;
      enterButton.Enabled = false;
      guestButton.Enabled = false;
      registerButton.Enabled = false;
      progressBar.Visible = true;
      progressTimer.Enabled = true;
      connected = null;

      // Connect runs off the UI thread so the form keeps repainting and the timer keeps ticking
      // during the attempt.
      Thread thread = new Thread(new ThreadStart(threadProc));
      thread.Start();
    }

    private void threadProc()
    {
      bool c = client.Connect();
      connected = c;
    }

    /// <summary>
    /// Расположение и размер элементов при изменении размера формы
    /// </summary>
    private void LoginForm_Resize(object sender, EventArgs e)
    {
      // A square screen counts as portrait. The coordinates below are laid out for a 240x268
      // portrait client or a 320x188 landscape client at 96 DPI.
      if (Screen.PrimaryScreen.Bounds.Width <= Screen.PrimaryScreen.Bounds.Height)
      {
        // первый вариант расположения и изображения (портретный)
        enterButton.Location = new Point(144, 205);
        enterButton.Size = new Size(72, 20);
        
        passBox.Location = new Point(90, 140);
        passBox.Size = new Size(126, 21);
        
        loginBox.Location = new Point(90, 115);
        loginBox.Size = new Size(126, 21);

        try
        {
          // The resource name is the prefix plus ClientVersion.Language. If the lookup or the cast
          // throws, the empty catch keeps the previous image, location and size of splashBox.
          splashBox.Image = (System.Drawing.Image)Resources.ResourceManager.GetObject("splashImage_Portrait_" + ClientVersion.Language);
          splashBox.Location = new Point(0, 0);
          splashBox.Size = new Size(240, 268);
        }
        catch
        {
        }

        guestButton.Location = new Point(3, 184);
        guestButton.Size = new Size(87, 20);
        
        registerButton.Location = new Point(3, 206);
        registerButton.Size = new Size(87, 20);

        progressBar.Location = new Point(0, 257);
        progressBar.Size = new Size(240, 11);

        connectingPicture.Location = new Point(70, 231);
        connectingPicture.Size = new Size(100, 20);

        savePasswordBox.Location = new Point(90, 165);
        savePasswordBox.Size = new Size(15, 15);

      }
      else
      {
        // второй вариант расположения и изображения (альбомный)
        enterButton.Location = new Point(245, 151);
        enterButton.Size = new Size(72, 20);

        passBox.Location = new Point(112, 106);
        passBox.Size = new Size(112, 21);
        
        loginBox.Location = new Point(112, 82);
        loginBox.Size = new Size(112, 21);

        try
        {
          splashBox.Image = (System.Drawing.Image)Resources.ResourceManager.GetObject("splashImage_Landscape_" + ClientVersion.Language);
          splashBox.Location = new Point(0, 0);
          splashBox.Size = new Size(320, 188);
        }
        catch
        {
        }

        guestButton.Location = new Point(231, 82);
        guestButton.Size = new Size(87, 20);
        
        registerButton.Location = new Point(231, 106);
        registerButton.Size = new Size(87, 20);

        progressBar.Location = new Point(0, 177);
        progressBar.Size = new Size(320, 11);

        connectingPicture.Location = new Point(119, 155);
        connectingPicture.Size = new Size(100, 20);

        savePasswordBox.Location = new Point(112, 134);
        savePasswordBox.Size = new Size(15, 15);
      }
      // Resetting the base to 96 DPI and then calling PerformAutoScale scales the fixed pixel
      // values set above to the current screen.
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.PerformAutoScale();
    }

    /// <summary>
    /// Вывод текстовых и графических объектов на выбранном языке
    /// </summary>
    private void Localize()
    {
      // Uses the same language suffix scheme as the splash images, so a language needs a
      // connecting_ resource of its own.
      connectingPicture.Image = (System.Drawing.Image) Resources.ResourceManager.GetObject("connecting_" + ClientVersion.Language);
      Text = Language.Get("programName");
      guestButton.Text = Language.Get("guest");
      registerButton.Text = Language.Get("register");
      enterButton.Text = Language.Get("enter");
      exitMenuItem.Text = Language.Get("exit");
    }
  }
}
