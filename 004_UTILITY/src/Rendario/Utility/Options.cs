/*
 * Persists selected fields and properties of several target objects to a binary file. Members
 * marked with OptionsAttribute are found by reflection. Enumerate walks each target's instance
 * fields and then its properties, and passes each marked member with its declared default to a
 * callback that either assigns the default or writes the value. Each record holds the target's
 * position in the constructor's list, the member name and the value as text, so Load needs the
 * same targets in the same order.
 */
using System;
using System.IO;
using System.Reflection;

namespace Rendario.Utility
{
  public class Options
  {
    private string filename;
    private object[] targets;

    /// <summary>
    /// Defaults are applied at once, so targets hold their declared defaults even before Load is
    /// called.
    /// </summary>
    public Options(string filename, params object[] targets)
    {
      this.filename = filename;
      this.targets = targets;
      SetDefaults();
    }

    public void SetDefaults()
    {
      Enumerate(new EnumerateDelegate(SetDefaultEnumFunc), null);
    }

    /// <summary>
    /// The attribute's Default object is assigned as it is, without conversion, so its type must
    /// suit the member.
    /// </summary>
    private void SetDefaultEnumFunc(object target, object info, object def, object param)
    {
      if (info is FieldInfo)
        ((FieldInfo)info).SetValue(target, def);
      else if (info is PropertyInfo)
        ((PropertyInfo)info).SetValue(target, def, null);
    }

    private delegate void EnumerateDelegate(object target, object info, object def, object param);
    /// <summary>
    /// param goes unchanged to every callback call, which is how Save passes its writer.
    /// </summary>
    private void Enumerate(EnumerateDelegate function, object param)
    {
      foreach (object target in targets)
      {
        Type type = target.GetType();

        // Non-public instance members are searched too, so private fields can be options.
        FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        foreach (FieldInfo info in fields)
        {
          object[] attributes = info.GetCustomAttributes(typeof(OptionsAttribute), false);
          foreach (object attribute in attributes)
          {
            if (attribute is OptionsAttribute)
            {
              function(target, info, ((OptionsAttribute)attribute).Default, param);
              break;
            }
          }
        }

        PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        foreach (PropertyInfo info in properties)
        {
          object[] attributes = info.GetCustomAttributes(typeof(OptionsAttribute), false);
          foreach (object attribute in attributes)
          {
            if (attribute is OptionsAttribute)
            {
              function(target, info, ((OptionsAttribute)attribute).Default, param);
              break;
            }
          }
        }
      }
    }

    public void Save()
    {
      FileStream fs = null;
      BinaryWriter bw = null;
      try
      {
        // FileMode.Create replaces any existing file. Any error while writing is caught and
        // ignored, and the writer is closed in finally either way.
        fs = new FileStream(filename, FileMode.Create);
        bw = new BinaryWriter(fs);
        
        Enumerate(new EnumerateDelegate(SaveEnumFunc), bw);
      }
      catch
      {}
      finally
      {
        if (bw != null)
          bw.Close();
      }
    }
    
    private void SaveEnumFunc(object target, object info, object def, object param)
    {
      BinaryWriter bw = (BinaryWriter)param;
      int targetIndex = Array.IndexOf(targets, target);
      MemberInfo mi = (MemberInfo)info;
      
      object val = null;
      if (info is FieldInfo)
        val = ((FieldInfo)info).GetValue(target);
      else if (info is PropertyInfo)
        val = ((PropertyInfo)info).GetValue(target, null);

      // Values are stored as text; for example, an int 42 becomes "42" and an enum becomes its
      // member name, which Load parses back.
      string sval = Convert.ToString(val);
      
      bw.Write(targetIndex);
      bw.Write(mi.Name);
      bw.Write(sval);
    }
    
    public void Load()
    {
      SetDefaults();

      if (!File.Exists(filename))
        return;

      FileStream fs = null;
      BinaryReader br = null;
      try
      {
        fs = new FileStream(filename, FileMode.Open);
        br = new BinaryReader(fs);

        // Records are read until the stream ends; the EndOfStreamException that follows the last
        // record is the normal exit from this loop.
        while (true)
        {
          int targetIndex = br.ReadInt32();
          string name = br.ReadString();
          string sval = br.ReadString();

          // The stored position selects the target, so the targets must be passed in the same
          // order as when the file was saved.
          object target = targets[targetIndex];
          Type type = target.GetType();
          FieldInfo fi = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
          PropertyInfo pi = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

          object val = null;
          // A field takes precedence over a property of the same name; if neither exists, the
          // failure ends in the general catch, which restores defaults.
          Type valueType = fi != null ? fi.FieldType : pi.PropertyType;
          // Enums parse ignoring case, bool and int use their own parsers, and other primitives go
          // through Convert.ChangeType; any other type leaves val null.
          if (valueType.IsEnum)
            val = Enum.Parse(valueType, sval, true);
          else if (valueType == typeof(string))
            val = sval;
          else if (valueType == typeof(bool))
            val = Boolean.Parse(sval);
          else if (valueType == typeof(int))
            val = Int32.Parse(sval);
          else if (valueType.IsPrimitive)
            val = Convert.ChangeType(sval, valueType);

          if (fi != null)
            fi.SetValue(target, val);
          else
            pi.SetValue(target, val, null);
        }
      }
      catch(EndOfStreamException)
      {}
      catch
      {
        // Any other failure, such as text that does not parse, restores every default and discards
        // values already read from earlier records.
        SetDefaults();
      }
      finally
      {
        if (br != null)
          br.Close();
      }
    }
  }
}
