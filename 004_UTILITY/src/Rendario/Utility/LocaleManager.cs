/*
 * Translates strings through a UTF-8 text table. The first line lists language names, and each
 * later line holds a key phrase followed by its translations in the same column order. The
 * constructor loads the table and selects the first language. The indexer looks up the key and
 * returns the key itself whenever no translation exists. Setting ActiveLanguage to a different
 * known name raises LanguageChanged so that listeners can refresh their text.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Rendario.Utility
{
  public class LocaleManager
  {
    /// <summary>
    /// Both characters split fields: with a header en,ru, the line hello=Hi,Privet gives key hello
    /// with Hi at index 0 and Privet at index 1.
    /// </summary>
    private static char[] dividers = {',', '='};

    private Hashtable phrases;
    private string[] languages;
    /// <summary>
    /// Holds an index into languages, or -1 when nothing is loaded, which makes the indexer return
    /// its input unchanged.
    /// </summary>
    private int activeLanguage;

    public LocaleManager(string dataFile)
    {
      phrases = new Hashtable();
      // A null file name leaves the manager with no languages, so every lookup returns its key.
      if (dataFile == null)
      {
        activeLanguage = -1;
        return;
      }        
      LoadData(dataFile);
      if (languages != null && languages.Length > 0)
        activeLanguage = 0;
    }

    private void LoadData(string filename)
    {
      phrases.Clear();
      // The reset comes before the file check, so a missing file leaves no language selected and
      // the constructor keeps -1.
      activeLanguage = -1;

      if (!File.Exists(filename))
        return;

      FileStream fs = null;
      StreamReader sr = null;
      try
      {
        fs = new FileStream(filename, FileMode.Open);
        sr = new StreamReader(fs, Encoding.UTF8);
        
        string str = sr.ReadLine();
        if (str != null)
        {
          languages = str.Split(dividers);
          if (languages.Length < 1)
            return;
            
          while ((str = sr.ReadLine()) != null)
          {
            string[] pharr = str.Split(dividers);
            if (pharr.Length > 0)
            {
              string phrase = pharr[0];
              // An empty line splits into one empty element, which gives an empty key with no
              // translations.
              string[] lang = new string[pharr.Length - 1];
              Array.Copy(pharr, 1, lang, 0, pharr.Length - 1);
              phrases[phrase] = lang;  // обновляем значение, если ключ уже есть
            }
          }
        }
      }
      catch
      {
        // A read failure drops all phrases, so lookups fall back to their keys; languages read
        // before the failure are kept.
        phrases.Clear();
      }
      finally
      {
        if (sr != null)
          sr.Close();
      }
    }

    public event EventHandler LanguageChanged;
    protected void OnLanguageChanged()
    {
      if (LanguageChanged != null)
        LanguageChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Список всех доступных языков
    /// </summary>
    public string[] Languages
    {
      get { return languages; }
    }
    
    /// <summary>
    /// Получить или установить активный язык
    /// </summary>
    public string ActiveLanguage
    {
      get
      {
        if (activeLanguage < 0)
          return null;
        return languages[activeLanguage];
      }
      set
      {
        if (value == null || languages == null)
          return;
          
        // Names match exactly and case-sensitively; an unknown name, or the language already
        // active, changes nothing and raises no event.
        int lang = Array.IndexOf(languages, value);
        if (lang >= 0 && activeLanguage != lang)
        {
          activeLanguage = lang;
          OnLanguageChanged();
        }
      }
    }

    /// <summary>
    /// Получить перевод строки
    /// </summary>
    public string this[string str]
    {
      get
      {
        // Нет перевода или текущего выбора языка,
        // возвращаем то, что пришло
        if (activeLanguage == -1)
          return str;
        if (!phrases.ContainsKey(str))
          return str;
          
        string[] allPhrases = (string[])phrases[str];
        // язык отсутствует в наборе данных
        if (allPhrases.Length <= activeLanguage)
          return str;
        // перевода на текущий язык нет, возвращаем исходную строку
        if (allPhrases[activeLanguage] == null || allPhrases[activeLanguage].Length == 0)
          return str;
        return allPhrases[activeLanguage];
      }
    }

    /// <summary>
    /// Raises LanguageChanged without changing the language, for listeners that must refresh text
    /// on demand.
    /// </summary>
    public void ForceLanguageChanged()
    {
      OnLanguageChanged();
    }
  }
}
