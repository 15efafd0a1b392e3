/*
 * Collects a new account's registration details in a modal Windows Forms dialog and returns them
 * as a RegistrationData object. The constructor lays out rows from top to bottom through helpers
 * that share the running top offset. AddBox adds a labeled text box and moves down one row, while
 * AddLabel, AddRadio and AddButton place their control on the current row without moving. All
 * visible texts come from Language.Get by key. The caller reads the RegistrationData property
 * after the dialog closes, and each read copies the controls' current values into a new object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Rendario.Chess.PocketChessPlanet;

namespace Rendario.Chess.PocketChessPlanet
{
  /// <summary>
  /// Регистрационные данные нового пользователя (сообщение register)
  /// </summary>
  public class RegistrationData
  {
    public string Login;
    public string Password;
    public string Name;
    public string SecondName;
    public string LastName;
    public bool ShowRealName;
    /// <summary>
    /// true - мужской, false - женский
    /// </summary>
    public bool Sex;
    public string Email;
    public string PublicEmail;
  }
}

namespace Rendario.Player
{
  /// <summary>
  /// Форма регистрации: OK - зарегистрироваться, Cancel - назад ко входу, Abort - выход из программы
  /// </summary>
  public class RegisterForm : Form
  {
    private TextBox loginBox, passwordBox, nameBox, secondNameBox, lastNameBox, emailBox, pubEmailBox;
    private RadioButton maleButton, femaleButton;
    private CheckBox dontShowBox;
    /// <summary>
    /// Y position in pixels of the current row. Text-box rows are 24 pixels apart and the check-box
    /// row is 26.
    /// </summary>
    private int top = 4;

    public RegisterForm()
    {
      Text = Language.Get("registration");
      ClientSize = new Size(240, 268);
      // The rows end at 242 pixels: five boxes take top from 4 to 124, the gender row to 148, two
      // boxes to 196, the check box to 222, and the buttons are 20 high. That fits in the
      // 268-pixel client area, so the form only scrolls when it is shown smaller.
      AutoScroll = true;

      loginBox = AddBox("loginBox", "login");
      passwordBox = AddBox("passwordBox", "password");
      passwordBox.PasswordChar = '*';
      nameBox = AddBox("nameBox", "name");
      secondNameBox = AddBox("secondNameBox", "secondName");
      lastNameBox = AddBox("lastNameBox", "lastName");

      // AddLabel does not advance top, so both radio buttons share the label's row, and the row is
      // closed by hand below.
      AddLabel("gender");
      maleButton = AddRadio("maleButton", "male", 90);
      femaleButton = AddRadio("femaleButton", "female", 160);
      // Radio buttons on the same form exclude each other, so Sex stays true unless female is
      // picked.
      maleButton.Checked = true;
      top += 24;

      emailBox = AddBox("emailBox", "email");
      pubEmailBox = AddBox("pubEmailBox", "pubEmail");

      dontShowBox = new CheckBox();
      dontShowBox.Name = "dontShowBox";
      dontShowBox.Text = Language.Get("dontShow");
      dontShowBox.Location = new Point(4, top);
      dontShowBox.Size = new Size(232, 20);
      Controls.Add(dontShowBox);
      top += 26;

      // Both buttons sit on one row at x 4 and 124. Each has a DialogResult, so clicking it closes
      // the modal form with OK or Cancel.
      AddButton("okButton", "register", 4, DialogResult.OK);
      AddButton("cancelButton", "cancel", 124, DialogResult.Cancel);

      MainMenu menu = new MainMenu();
      MenuItem exitItem = new MenuItem(Language.Get("exit"));
      exitItem.Click += new EventHandler(exitItem_Click);
      menu.MenuItems.Add(exitItem);
      Menu = menu;
    }

    /// <summary>
    /// Данные, введенные пользователем
    /// </summary>
    public RegistrationData RegistrationData
    {
      get
      {
        // Nothing is validated here: empty boxes give empty strings.
        RegistrationData data = new RegistrationData();
        data.Login = loginBox.Text;
        data.Password = passwordBox.Text;
        data.Name = nameBox.Text;
        data.SecondName = secondNameBox.Text;
        data.LastName = lastNameBox.Text;
        // The check box asks to hide the real name, so its state is inverted.
        data.ShowRealName = !dontShowBox.Checked;
        data.Sex = maleButton.Checked;
        data.Email = emailBox.Text;
        data.PublicEmail = pubEmailBox.Text;
        return data;
      }
    }

    private void exitItem_Click(object sender, EventArgs e)
    {
      // Setting DialogResult closes the modal form, and this menu item is the only place that
      // produces Abort.
      DialogResult = DialogResult.Abort;
    }

    private void AddLabel(string text)
    {
      Label label = new Label();
      label.Text = Language.Get(text);
      // The label sits two pixels lower than the text box on its row, to the left of the box
      // column at x 90.
      label.Location = new Point(4, top + 2);
      label.Size = new Size(84, 20);
      Controls.Add(label);
    }

    private TextBox AddBox(string name, string text)
    {
      AddLabel(text);
      TextBox box = new TextBox();
      box.Name = name;
      box.Location = new Point(90, top);
      box.Size = new Size(146, 21);
      Controls.Add(box);
      top += 24;
      return box;
    }

    private RadioButton AddRadio(string name, string text, int left)
    {
      RadioButton button = new RadioButton();
      button.Name = name;
      button.Text = Language.Get(text);
      button.Location = new Point(left, top);
      button.Size = new Size(68, 20);
      Controls.Add(button);
      return button;
    }

    private void AddButton(string name, string text, int left, DialogResult result)
    {
      Button button = new Button();
      button.Name = name;
      button.Text = Language.Get(text);
      button.Location = new Point(left, top);
      button.Size = new Size(112, 20);
      button.DialogResult = result;
      Controls.Add(button);
    }
  }
}
