/*
 * Turns a text key plus a language suffix into display text, and falls back to the key itself when
 * no entry exists. The static constructor fills one shared dictionary with every entry before any
 * member of the class is first used. Each entry is keyed as the text key, a hyphen and the suffix.
 * Get builds the same composite key from its argument and the current Suffix on every call.
 * Setting Suffix later therefore switches all later lookups without reloading anything, and
 * entries are only read after the constructor has finished.
 */
using System;
using System.Collections.Generic;

namespace Rendario.Chess.PocketChessPlanet
{
  /// <summary>
  /// Holds only static state. Suffix takes ClientVersion.Language when the type initializes, but it
  /// is a public writable field, so any code can change the active language at any time. The new
  /// value applies on the next Get call because nothing is cached per language.
  /// </summary>
  public class Language
  {
    // suffix for language
    public static string Suffix = ClientVersion.Language;

    // dictionary of strings
    private static Dictionary<string, string> strings = new Dictionary<string, string>();

    // returns string for the current locale
    public static string Get(string what)
    {
      // The composite key is the argument, a hyphen and the suffix, the same pattern every Add
      // below uses. For example, with Suffix "RUS", Get("cancel") looks up "cancel-RUS" and
      // returns "Отмена". With a suffix that has no entries, such as "FRA", the key "cancel-FRA"
      // is absent and the bare "cancel" comes back. A null argument concatenates as empty, so the
      // key becomes "-RUS", is not found, and null is returned. Matching uses the default ordinal
      // comparer, so "Cancel" would not find "cancel".
      if (strings.ContainsKey(what + '-' + Suffix))
        return strings[what + '-' + Suffix];
      else
        return what;
    }

    /// <summary>
    /// Runs once, after the Suffix initializer and before the first use of the type. Add throws
    /// ArgumentException on a duplicate key, and an exception here makes every later access to the
    /// type throw TypeInitializationException. A new entry must therefore use a key not yet
    /// present. A text added under only one suffix shows as its raw key while the other suffix is
    /// active.
    /// </summary>
    static Language()
    {
      // fill languege dictionary
      // English
      strings.Add("programName-ENG", "Chess Planet");

      // The grouping comments are only for the reader; Get ignores order and grouping and matches
      // purely on the composite string.
      strings.Add("connectionBroken-ENG", "Server connection has been lost");
      strings.Add("unableEstablish-ENG", "Unable to establish connection with server");
      strings.Add("registrationCompleted-ENG", "Registration completed!");

      strings.Add("removeButton-ENG", "Remove");
      // These keys are separate from "declineRemoveButton.Text" further down, which holds the same
      // English word, so editing one value leaves the other unchanged.
      strings.Add("declineButton-ENG", "Decline");

      strings.Add("ownKind-ENG", "own");
      strings.Add("seekKind-ENG", "seek");
      strings.Add("personalKind-ENG", "personal");

      strings.Add("publicSeek-ENG", "Public seek");

      strings.Add("auto-ENG", "Auto");
      strings.Add("white-ENG", "White");
      strings.Add("black-ENG", "Black");

      strings.Add("everybody-ENG", "Everybody");
      strings.Add("userDefined-ENG", "User defined");

      strings.Add("cancel-ENG", "Cancel");
      strings.Add("addSeek-ENG", "Add seek");

      strings.Add("online-ENG", "online");

      // The trailing colon and space are part of the stored value and come back unchanged from
      // Get. "youTell" has neither, so whatever follows that text must supply its own separator.
      strings.Add("youShout-ENG", "You shout: ");
      strings.Add("youTell-ENG", "You tell");

      // titles
      strings.Add("IMSymbol-ENG", "(IM)");
      // The parentheses are part of each returned marker rather than being added by Get.
      strings.Add("GMSymbol-ENG", "(GM)");
      strings.Add("MSSymbol-ENG", "(MS)");
      strings.Add("WGMSymbol-ENG", "(WGM)");
      strings.Add("ASymbol-ENG", "(A)");
      strings.Add("CSymbol-ENG", "(C)");
      // "aSymbol" and "ASymbol" differ only in case and remain distinct keys because lookup is
      // case-sensitive.
      strings.Add("aSymbol-ENG", "(a)");

      // miscellaneous
      strings.Add("yes-ENG", "yes");
      strings.Add("no-ENG", "no");
      strings.Add("bullet-ENG", "bullet");
      strings.Add("blitz-ENG", "blitz");
      strings.Add("std-ENG", "std");
      strings.Add("welcome-ENG", "Welcome");
      strings.Add("playing-ENG", "Playing");
      strings.Add("finished-ENG", "Finished");
      strings.Add("waiting-ENG", "Wait");
      // The leading space in " games" is stored in the value and returned as-is.
      strings.Add("games-ENG", " games");
      strings.Add("gameStopped-ENG", "End of the game");

      // results
      strings.Add("whiteresign-ENG", "White resigns. (0-1)");
      // The score in parentheses is part of each message, so every language entry carries its own
      // copy of the score and both must be kept in step.
      strings.Add("blackresign-ENG", "Black resigns. (1-0)");
      strings.Add("draw-ENG", "Draw. (1/2-1/2)");
      // The embedded \r\n splits the message onto two lines, with the score on the second,
      // wherever the text is shown with line breaks honoured.
      strings.Add("flagwhite-ENG", "White forfeits on time.\r\n(0-1)");
      strings.Add("flagblack-ENG", "Black forfeits on time.\r\n(1-0)");
      strings.Add("draw50moves-ENG", "Draw - 50 moves rule. (1/2-1/2)");
      strings.Add("drawrepetition-ENG", "Draw by repetition. (1/2-1/2)");
      strings.Add("whitemate-ENG", "White checkmates. (1-0)");
      strings.Add("blackmate-ENG", "Black checkmates. (0-1)");
      strings.Add("stalemate-ENG", "Stalemate. (1/2-1/2)");
      strings.Add("drawnomaterial-ENG", "Draw - both players have no material to mate. (1/2-1/2)");
      strings.Add("whitewins-ENG", "White wins. (1-0)");
      strings.Add("blackwins-ENG", "Black wins. (0-1)");
      strings.Add("whiteflagdraw-ENG", "Draw - Black has no material to mate. (1/2-1/2)");
      strings.Add("blackflagdraw-ENG", "Draw - White has no material to mate. (1/2-1/2)");
      strings.Add("noexaminers-ENG", "Last examiner left the game.");
      strings.Add("abort-ENG", "Game aborted.");
      strings.Add("break-ENG", "Game has broken. No result assigned.");
      strings.Add("adjourn-ENG", "Game adjourned. No result assigned.");
      strings.Add("adjudgewhite-ENG", "Game adjudged to White. (1-0)");
      strings.Add("adjudgeblack-ENG", "Game adjudged to Black. (0-1)");
      strings.Add("adjudgedraw-ENG", "Draw adjudged. (1/2-1/2)");
      strings.Add("adjudgedefeat-ENG", "Defeat adjudged. (0-0)");

      strings.Add("wantToResign-ENG", "Do you really want to resign?");

      // login menu
      strings.Add("guest-ENG", "Guest");
      strings.Add("register-ENG", "Register");
      strings.Add("enter-ENG", "Enter");
      strings.Add("exit-ENG", "Exit");

      strings.Add("registration-ENG", "Registration");

      strings.Add("login-ENG", "Login");
      strings.Add("password-ENG", "Password");
      strings.Add("name-ENG", "Name");
      strings.Add("secondName-ENG", "Second Name");
      strings.Add("lastName-ENG", "Last Name");
      strings.Add("gender-ENG", "Gender");
      strings.Add("email-ENG", "E-mail");
      strings.Add("pubEmail-ENG", "Public E-mail");
      strings.Add("dontShow-ENG", "Don't show my name to everybody");
      strings.Add("male-ENG", "Male");
      strings.Add("female-ENG", "Female");

      // Players page
      strings.Add("menuItem1.Text-ENG", "Menu");
      // Keys containing a dot, such as "miFileLogout.Text", are plain strings to Get; the dot and
      // the part after it carry no meaning in this class.
      strings.Add("miFileLogout.Text-ENG", "Logout");
      strings.Add("miFileExit.Text-ENG", "Exit");
      strings.Add("usersPage.Text-ENG", "Players");
      strings.Add("challengeButton.Text-ENG", "Challenge");
      // Get returns whatever value is stored, even a one-letter one. Only an absent key triggers
      // the key-name fallback, so a present entry with short or empty text still wins.
      strings.Add("userNumberHeader.Text-ENG", "S");
      strings.Add("playerHeader.Text-ENG", "Player");
      strings.Add("bulletHeader.Text-ENG", "Bullet");
      strings.Add("blitzHeader.Text-ENG", "Blitz");
      strings.Add("standardHeader.Text-ENG", "Std");
      strings.Add("maxRatingLabel.Text-ENG", "Max rating:");
      strings.Add("minRatingLabel.Text-ENG", "Min rating:");
      strings.Add("allButton.Text-ENG", "All");
      strings.Add("guestsButton.Text-ENG", "Guests");
      strings.Add("registeredButton.Text-ENG", "Registered");
      strings.Add("filterButton.Text-ENG", "Filter");

      // Challenges page
      strings.Add("challengesPage.Text-ENG", "Challenges");
      strings.Add("acceptButton.Text-ENG", "Accept");
      strings.Add("declineRemoveButton.Text-ENG", "Decline");
      strings.Add("sendChallengeButton.Text-ENG", "Send");
      strings.Add("ratingHeader.Text-ENG", "Rating");
      strings.Add("loginHeader.Text-ENG", "Login");
      strings.Add("columnHeader5.Text-ENG", "Type");
      strings.Add("columnHeader1.Text-ENG", "Time");
      strings.Add("columnHeader2.Text-ENG", "Color");
      strings.Add("columnHeader4.Text-ENG", "Rated");
      strings.Add("columnHeader3.Text-ENG", "Kind");
      strings.Add("ratedBox.Text-ENG", "Rated");
      strings.Add("colorLabel.Text-ENG", "Color:");
      strings.Add("incLabel.Text-ENG", "Inc:");
      strings.Add("timeLabel.Text-ENG", "Time:");
      strings.Add("timeControlLabel.Text-ENG", "Time control:");
      strings.Add("opponentLabel.Text-ENG", "Opponent:");
      strings.Add("addChallengeButton.Text-ENG", "Add seek");

      // games page
      strings.Add("gamesPage.Text-ENG", "Games");
      strings.Add("observeButton.Text-ENG", "Observe");
      strings.Add("gameStatusHeader.Text-ENG", "S");
      strings.Add("wratHeader.Text-ENG", "WR");
      strings.Add("whiteHeader.Text-ENG", "White");
      strings.Add("bratHeader.Text-ENG", "BR");
      strings.Add("blackHeader.Text-ENG", "Black");
      strings.Add("timeHeader.Text-ENG", "Time");
      strings.Add("statusHeader.Text-ENG", "Status");

      // chat form
      strings.Add("chatPage.Text-ENG", "Chat");
      strings.Add("toLabel.Text-ENG", "To:");
      strings.Add("chatSendButton.Text-ENG", "Send");
      strings.Add("tellLabel.Text-ENG", "Tell:");

      // game page
      strings.Add("gamePage.Text-ENG", "Game");
      strings.Add("notification.Caption-ENG", "Chat Message");
              
      // toolbar
      strings.Add("tbCloseButton.ToolTipText-ENG", "Close game");
      strings.Add("tbRefreshButton.ToolTipText-ENG", "Refresh list");
      strings.Add("tbResignButton.ToolTipText-ENG", "Resign");
      strings.Add("tbDrawButton.ToolTipText-ENG", "Draw");
      strings.Add("tbAbortButton.ToolTipText-ENG", "Abort game");
      strings.Add("tbDeclineButton.ToolTipText-ENG", "Decline all proposals");

      // russian
      strings.Add("programName-RUS", "Шахматная Планета");

      // The Russian block repeats the English keys with the "RUS" suffix. Any key left out here
      // makes Get return the bare key while Suffix is "RUS", with no error raised.
      strings.Add("connectionBroken-RUS", "Соединение с сервером потеряно");
      strings.Add("unableEstablish-RUS", "Невозможно установить соединение с сервером");
      strings.Add("registrationCompleted-RUS", "Регистрация завершена!");

      strings.Add("removeButton-RUS", "Удалить");
      // The stored value is used exactly as written, so shortened forms like this one are what the
      // user sees.
      strings.Add("declineButton-RUS", "Откл-ть");

      strings.Add("ownKind-RUS", "соб");
      strings.Add("seekKind-RUS", "общ");
      strings.Add("personalKind-RUS", "перс");

      strings.Add("publicSeek-RUS", "Общий вызов");

      strings.Add("auto-RUS", "Авто");
      strings.Add("white-RUS", "Белые");
      strings.Add("black-RUS", "Черные");

      strings.Add("everybody-RUS", "Всем");
      strings.Add("userDefined-RUS", "Пользовательский");

      strings.Add("cancel-RUS", "Отмена");
      strings.Add("addSeek-RUS", "Вызов");

      strings.Add("online-RUS", "в сети");

      strings.Add("youShout-RUS", "Вы говорите: ");
      strings.Add("youTell-RUS", "Вы говорите");
            
      // titles

      strings.Add("IMSymbol-RUS", "(ММ)");
      strings.Add("GMSymbol-RUS", "(МГ)");
      strings.Add("MSSymbol-RUS", "(M)");
      strings.Add("WGMSymbol-RUS", "(ЖМГ)");
      strings.Add("ASymbol-RUS", "(A)");
      strings.Add("CSymbol-RUS", "(К)");
      strings.Add("aSymbol-RUS", "(a)");

      // miscellaneous
      strings.Add("yes-RUS", "да");
      strings.Add("no-RUS", "нет");
      strings.Add("bullet-RUS", "пуля");
      strings.Add("blitz-RUS", "блиц");
      strings.Add("std-RUS", "стд");
      strings.Add("welcome-RUS", "Добро пожаловать");
      strings.Add("playing-RUS", "Игра");
      strings.Add("finished-RUS", "Закончена");
            // The extra indentation on this line has no effect; the entry is added like the
            // others.
            strings.Add("waiting-RUS", "Ожидание");
      strings.Add("games-RUS", " партии");
      strings.Add("gameStopped-RUS", "Игра закончена");

      // results
      strings.Add("whiteresign-RUS", "Белые сдались. (0-1)");
      strings.Add("blackresign-RUS", "Черные сдались. (1-0)");
      strings.Add("draw-RUS", "Ничья. (1/2-1/2)");
      // As in the English entries, the \r\n inside the value is kept and returned unchanged.
      strings.Add("flagwhite-RUS", "У белых закончилось время.\r\n(0-1)");
      strings.Add("flagblack-RUS", "У черных закончилось время.\r\n(1-0)");
      strings.Add("draw50moves-RUS", "Ничья (правило 50 ходов). (1/2-1/2)");
      strings.Add("drawrepetition-RUS", "Ничья (повторение позиции). (1/2-1/2)");
      strings.Add("whitemate-RUS", "Белые поставили мат. (1-0)");
      strings.Add("blackmate-RUS", "Черные поставили мат. (0-1)");
      strings.Add("stalemate-RUS", "Пат. (1/2-1/2)");
      strings.Add("drawnomaterial-RUS", "Ничья - у обоих игроков недостаточно материала чтобы поставить мат. (1/2-1/2)");
      strings.Add("whitewins-RUS", "Белые выиграли. (1-0)");
      strings.Add("blackwins-RUS", "Черные выиграли. (0-1)");
      strings.Add("whiteflagdraw-RUS", "Ничья - У черных недостаточно материала чтобы поставить мат. (1/2-1/2)");
      strings.Add("blackflagdraw-RUS", "Ничья - У белых недостаточно материала чтобы поставить мат. (1/2-1/2)");
      strings.Add("noexaminers-RUS", "Последний экзаменатор покинул партию.");
      strings.Add("abort-RUS", "Игра прервана.");
      strings.Add("break-RUS", "Игра прервана. Результат не присвоен.");
      strings.Add("adjourn-RUS", "Игра отложена. Результат не присвоен.");
      strings.Add("adjudgewhite-RUS", "Победа присуждена белым. (1-0)");
      strings.Add("adjudgeblack-RUS", "Победа присуждена черным. (0-1)");
      strings.Add("adjudgedraw-RUS", "Присуждена ничья. (1/2-1/2)");
      // The text keeps the same "(0-0)" score as the English entry, so both languages report the
      // same result for this key.
      strings.Add("adjudgedefeat-RUS", "Присужено поражение обоим игрокам. (0-0)");
              
      strings.Add("wantToResign-RUS", "Вы действительно хотите сдаться?");

      // login menu
      strings.Add("guest-RUS", "Гость");
      strings.Add("register-RUS", "Регистрация");
      strings.Add("enter-RUS", "Вход");
      strings.Add("exit-RUS", "Выход");

      strings.Add("registration-RUS", "Регистрация");

      strings.Add("login-RUS", "Логин");
      strings.Add("password-RUS", "Пароль");
      strings.Add("name-RUS", "Имя");
      strings.Add("secondName-RUS", "Отчество");
      strings.Add("lastName-RUS", "Фамилия");
      strings.Add("gender-RUS", "Пол");
      strings.Add("email-RUS", "E-mail");
      strings.Add("pubEmail-RUS", "Публ. E-mail");
      strings.Add("dontShow-RUS", "Не показывать всем мое имя");
      // The Russian gender values are single letters while the English ones are full words. The
      // keys match, so only the displayed text differs.
      strings.Add("male-RUS", "М");
      strings.Add("female-RUS", "Ж");

      // Players page
      strings.Add("menuItem1.Text-RUS", "Меню");
      strings.Add("miFileLogout.Text-RUS", "Отключиться");
      strings.Add("miFileExit.Text-RUS", "Выход");
      strings.Add("usersPage.Text-RUS", "Игроки");
      strings.Add("challengeButton.Text-RUS", "Вызов");
      strings.Add("userNumberHeader.Text-RUS", "С");
      strings.Add("playerHeader.Text-RUS", "Игрок");
      strings.Add("bulletHeader.Text-RUS", "Пуля");
      strings.Add("blitzHeader.Text-RUS", "Блиц");
      strings.Add("standardHeader.Text-RUS", "Стд");
      strings.Add("maxRatingLabel.Text-RUS", "Макс рейт");
      strings.Add("minRatingLabel.Text-RUS", "Мин рейт");
      strings.Add("allButton.Text-RUS", "Все");
      strings.Add("guestsButton.Text-RUS", "Гости");
      strings.Add("registeredButton.Text-RUS", "Регистр.");
      strings.Add("filterButton.Text-RUS", "Фильтр");

      // Challenges page
      strings.Add("challengesPage.Text-RUS", "Вызовы");
      strings.Add("acceptButton.Text-RUS", "Принять");
      strings.Add("declineRemoveButton.Text-RUS", "Откл-ть");
      strings.Add("sendChallengeButton.Text-RUS", "Вызов");
      strings.Add("ratingHeader.Text-RUS", "Рейтинг");
      strings.Add("loginHeader.Text-RUS", "Логин");
      strings.Add("columnHeader5.Text-RUS", "Тип");
      strings.Add("columnHeader1.Text-RUS", "Время");
      strings.Add("columnHeader2.Text-RUS", "Цвет");
      // "columnHeader4.Text" and "ratedBox.Text" hold the same Russian word but are separate keys
      // and must be edited separately.
      strings.Add("columnHeader4.Text-RUS", "Рейтинговая");
      strings.Add("columnHeader3.Text-RUS", "Вид");
      strings.Add("ratedBox.Text-RUS", "Рейтинговая");
      strings.Add("colorLabel.Text-RUS", "Цвет");
      strings.Add("incLabel.Text-RUS", "Инк");
      strings.Add("timeLabel.Text-RUS", "Время");
      strings.Add("timeControlLabel.Text-RUS", "Контроль:");
      strings.Add("opponentLabel.Text-RUS", "Оппонент:");
      strings.Add("addChallengeButton.Text-RUS", "Вызов");

      // games page
      strings.Add("gamesPage.Text-RUS", "Партии");
      strings.Add("observeButton.Text-RUS", "Смотреть");
      strings.Add("gameStatusHeader.Text-RUS", "С");
      // Two-letter headers such as this one are independent entries; nothing here derives them
      // from "whiteHeader.Text" or "blackHeader.Text".
      strings.Add("wratHeader.Text-RUS", "РБ");
      strings.Add("whiteHeader.Text-RUS", "Белые");
      strings.Add("bratHeader.Text-RUS", "РЧ");
      strings.Add("blackHeader.Text-RUS", "Черные");
      strings.Add("timeHeader.Text-RUS", "Время");
      strings.Add("statusHeader.Text-RUS", "Статус");

      // chat form
      strings.Add("chatPage.Text-RUS", "Чат");
      strings.Add("toLabel.Text-RUS", "Кому:");
      strings.Add("chatSendButton.Text-RUS", "Отправить");
      strings.Add("tellLabel.Text-RUS", "Текст:");

      // game page
      strings.Add("gamePage.Text-RUS", "Партия");
      strings.Add("notification.Caption-RUS", "Сообщение чата");
              
      // toolbar
      strings.Add("tbCloseButton.ToolTipText-RUS", "Закрыть партию");
      strings.Add("tbRefreshButton.ToolTipText-RUS", "Обновить список");
      strings.Add("tbResignButton.ToolTipText-RUS", "Сдаться");
      // Each value is free text per language and need not match the English meaning word for word.
      // This tooltip carries a longer phrase than the English "Draw" under the same key.
      strings.Add("tbDrawButton.ToolTipText-RUS", "Предложить/принять ничью");
      strings.Add("tbAbortButton.ToolTipText-RUS", "Прервать игру");
      strings.Add("tbDeclineButton.ToolTipText-RUS", "Отклонить все предложения");
    }
  }
}
