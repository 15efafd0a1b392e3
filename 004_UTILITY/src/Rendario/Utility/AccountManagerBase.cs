using System;
using System.Collections;
using System.IO;

namespace Rendario.Utility
{
  /// <summary>
  /// Interface to IUserData. This object will be supplied by AccountManager.
  /// It stores its data. Implementor should know how to read and write it.
  /// </summary>
  public interface IUserData
  {
    void LoadFrom(BinaryReader br);
    void SaveTo(BinaryWriter bw);
  }

  /// <summary>
  /// Base implementation of account manager
  /// </summary>
  public class AccountManagerBase
  {
    private string usersFile;
    protected Hashtable users;
    private string activeUser;
    
    /// <summary>
    /// Имена пользователей, зарегистрированных на машине
    /// </summary>
    public string[] Names
    {
      get { 
        string[] res = new string[users.Count];
        int c = 0;
        foreach (DictionaryEntry de in users)
          res[c++] = (string)de.Key;
        return res; 
      }
    }
    
    /// <summary>
    /// Активный пользователь
    /// </summary>
    public string ActiveUser
    {
      get { return activeUser; }
      set
      {
        if (activeUser == value)
          return;
          
        // An unknown or null name clears the active user instead of keeping the previous one.
        if (value != null && users.ContainsKey(value))
          activeUser = value;
        else
          activeUser = null;
      }
    }
    
    /// <summary>
    /// Данные "активного" пользователя. Вызывающая программа
    /// может использовать их по своему усмотрению.
    /// Например, хранить пользователькие настройки в этом объекте,
    /// тем самым получая настройки, зависящие от пользователя.
    /// </summary>
    public IUserData ActiveUserData
    {
      get
      {
        if (activeUser == null)
          return null;
        return (IUserData)users[activeUser];
      }
      set
      {
        if (activeUser == null)
          return;
        users[activeUser] = value;
        SaveUsers();
      }
    }

    /// <summary>
    /// Creates the manager
    /// </summary>
    /// <param name="usersFile">users in this file</param>
    public AccountManagerBase(string usersFile)
    {
      users = new Hashtable();
      this.usersFile = usersFile;
    }
    
    protected void LoadUsers()
    {
      users.Clear();

      if (!File.Exists(usersFile))
        return;

      FileStream fs = null;
      BinaryReader br = null;
      try
      {
        fs = new FileStream(usersFile, FileMode.Open);
        br = new BinaryReader(fs);

        // File layout is an Int32 count, then for each user its name followed by what its
        // IUserData wrote; LoadFrom must read exactly what SaveTo wrote or later names are
        // misread.
        int count = br.ReadInt32();
        for(int i = 0; i < count; i++)
        {
          string name = br.ReadString();
          IUserData ud = CreateEmptyUserDataObject();
          // Without a data object nothing follows the name, matching SaveUsers, which writes
          // nothing for null values.
          if (ud != null)
            ud.LoadFrom(br);
          users[name] = ud;
        }
      }
      catch
      {
        // Any read error leaves no users at all rather than a partial list.
        users.Clear();
      }
      finally
      {
        // Closing the reader also closes the file stream.
        if (br != null)
          br.Close();
      }
    }

    protected void SaveUsers()
    {
      FileStream fs = null;
      BinaryWriter bw = null;
      try
      {
        // Create truncates an existing file; errors here reach the caller, since nothing catches
        // them.
        fs = new FileStream(usersFile, FileMode.Create);
        bw = new BinaryWriter(fs);

        bw.Write(users.Count);
        foreach (DictionaryEntry de in users)
        {
          string name = (string)de.Key;
          IUserData ud = (IUserData)de.Value;
          
          bw.Write(name);
          if (ud != null)
            ud.SaveTo(bw);
        }
      }
      finally
      {
        if (bw != null)
          bw.Close();
      }
    }

    /// <summary>
    /// Добавить пользователя
    /// </summary>
    public void AddUser(string name)
    {
      // Duplicate names are ignored and do not rewrite the file.
      if (users.ContainsKey(name))
        return;
        
      IUserData ud = CreateEmptyUserDataObject();
      users.Add(name, ud);
      SaveUsers();
    }

    /// <summary>
    /// Проверить существование пользователя
    /// </summary>
    public bool UserExists(string name)
    {
      return users.ContainsKey(name);
    }

    /// <summary>
    /// Implementor knows, how to instantiate the object of its IUserData-derived type.
    /// </summary>
    protected virtual IUserData CreateEmptyUserDataObject()
    {
      // Returning null stores users without data, so the file holds only names.
      return null;
    }
  }
}
