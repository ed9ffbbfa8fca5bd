using WelbeVan.Classes;
using WelbeVan.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace WelbeVan
{
    public class AppViewModel
    {
        public App MainApp
        {
            get { return Application.Current as App; }
        }

        public AppModel Model { get; private set; }

        #region AppViewModel constructor

        /// <summary>
        /// The receiver thread starts here, before Start decides whether this is the first
        /// instance, so every process tries to open the server pipe.
        /// </summary>
        public AppViewModel()
        {
            try
            {
                Model = new AppModel();
                try
                {
                    RunParamReceiver();
                }
                catch
                {
                    Application.Current.Shutdown();
                    return;
                }
                
            }
            catch { }
        }

        #endregion

        #region Start and Exit

        /// <summary>
        /// Точка запуска программы
        /// </summary>
        /// <param name="startupArgs"></param>
        public void Start(StartupEventArgs startupArgs)
        {
            try
            {
                string paramString = ConvertArgsToParamString(startupArgs);

                // Another process with the same name is running, so this copy first tries to hand
                // its parameters to it over the pipe.
                if(!IsFirstInstance)
                {
                    bool sendedToRunned = SendParamsToRunnedInstance(paramString);

                    // Если IsFirstInstance равно false, а параметры не удалось послать (т.е. нет работающего экземпляра):
                    //  ничего не делаем. Идет закрытие сопутствующих процессов (создавать новую первую
                    //  инсанцию в этом случае небезопасно, т.к. может быть подключен только один NamePipeClient).

                    if (sendedToRunned) // параметры успешно посланы первому экземпляру
                    {
                        MainApp.Shutdown();
                        // в данном обработчике произойдет завершение текущего процесса.
                        return;
                    }
                }

                // Also reached when this is not the first instance but nothing received the
                // parameters; RunFirstInstance then kills the other same-named processes.
                RunFirstInstance(paramString);
            }
            catch
            {
                Application.Current.Shutdown();
                return;
            }
        }

        /// <summary>
        /// Выполняется при закрытии программы
        /// </summary>
        public void Exit()
        {
            try
            {
                MainApp.Shutdown();
            }
            catch
            {
                Application.Current.Shutdown();
                return;
            }
        }

        /// <summary>
        /// Convert IEnumerable list of parameteres from StartupEventArgs to parameters String 
        /// </summary>
        public static string ConvertArgsToParamString(StartupEventArgs e)
        {
            try
            {
                // Only the first three arguments are used, each followed by '/'. For example,
                // {"a","b","c","d"} gives "/a/b/c/", and no arguments give "/". Any failure
                // returns an empty string.
                string result = "/";
                for (int i = 0; i < e.Args.Length && i < 3; i++)
                {
                    result += (e.Args[i] + "/");
                }
                return result;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion

        #region AppViewModel properties

        /// <summary>
        /// Проверяет, является ли текущий запуск первым
        /// </summary>
        bool IsFirstInstance
        {
            get
            {
                try
                {
                    // True only when exactly one process has this name; any process with the same
                    // name counts. A failure counts as not first.
                    return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1;
                }
                catch { return false; }
            }
        }

        #region Pipe

        /// <summary>
        /// Отправить параметры уже запущенному экземпляру
        /// </summary>
        /// <returns></returns>
        bool SendParamsToRunnedInstance(string argString)
        {
            try
            {
                bool sendSuccessly = false;
                // The string gets a second leading slash, so "/a/b/" is sent as "//a/b/".
                string newArgString = "/" + argString;

                try
                {
                    NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", AppPipeName, PipeDirection.Out);
                    if (!pipeStream.IsConnected)
                    {
                        // Connect waits up to 1000 ms and throws on timeout; the inner catch then
                        // leaves the result false.
                        pipeStream.Connect(1000);
                    }

                    if (pipeStream.IsConnected)
                    {
                        // отправляем данные
                        byte[] content = Encoding.Unicode.GetBytes(newArgString);

                        if (pipeStream.CanWrite)
                            pipeStream.Write(content, 0, content.Length);

                        sendSuccessly = true;
                    }
                }
                catch { }              
                return sendSuccessly;
            }
            catch { return false; }
        }

        /// <summary>
        /// Запуск экземпляра, отвечающего за работу интерфейса и пр.
        /// </summary>
        /// <param name="paramString">Параметры запуска</param>
        private void RunFirstInstance(string paramString)
        {
            try
            {
                // The splash is shown before the slow steps (killing other copies, reading the
                // help XML) so something is on screen meanwhile.
                Controls.SplashWindowView splashWindow = new Controls.SplashWindowView();
                splashWindow.Show();

                CloseOtherInstances();
                Model.AllHelp = LoadAllHelpFromXml();
                // The application ends when there is no usable help or the parameters resolve to
                // no page.
                if(Model.AllHelp == null || Model.AllHelp.IsEmpty)
                {
                    MainApp.Shutdown();
                    return;
                }
                if (!TrySetCurrentPageByParamString(paramString))
                {
                    MainApp.Shutdown();
                    return;
                }

                // The main window is created before the splash closes, so a window stays open
                // throughout; under WPF's default OnLastWindowClose mode, closing the only window
                // ends the application.
                Controls.MainWindowView mainWindow = new Controls.MainWindowView();
                splashWindow.Close();
                mainWindow.ViewModel.ShowWindowOnCurrentPage();
            }
            catch
            {
                Application.Current.Shutdown();
                return;
            }
        }

        private void CloseOtherInstances()
        {
            try
            {
                // Every other process with this name is killed, including one that did not take
                // the parameters. If killing fails, this instance shuts down.
                if (!IsFirstInstance)
                {
                    try
                    {
                        // закрытие всех остальных запущенных экземпляров программы.
                        Process currentProcess = Process.GetCurrentProcess();
                        foreach (Process killProcess in Process.GetProcessesByName(currentProcess.ProcessName))
                        {
                            if (killProcess.Id != currentProcess.Id)
                                killProcess.Kill();
                        }
                    }

                    catch
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Expects Help\Pages.xml beside the assembly. Every failure returns an empty HelpPage,
        /// never null.
        /// </summary>
        Classes.HelpPage LoadAllHelpFromXml()
        {
            try
            {
                string currentExePath = Assembly.GetExecutingAssembly().Location;
                string helpDir = Path.GetDirectoryName(currentExePath) + "\\Help";
                if (!Directory.Exists(helpDir))
                    return new Classes.HelpPage();

                string pagesXmlPath = helpDir + "\\Pages.xml";
                if (!File.Exists(pagesXmlPath))
                    return new Classes.HelpPage();

                Classes.HelpPage allHelp = Classes.HelpPage.LoadFromXml(pagesXmlPath);
                if(allHelp == null || allHelp.IsEmpty)
                    return new Classes.HelpPage();

                // Проверка структуры хелп-файлов
                for (int i = allHelp.Children.Count - 1; i >= 0; i--)
                {
                    string pagePath = allHelp.Children[i].Culture + "\\" + allHelp.Children[i].Issue;
                    if (!Directory.Exists(helpDir + "\\" + pagePath))
                        allHelp.Children.RemoveAt(i);
                }
                if (allHelp.Children.Count == 0)
                    return new Classes.HelpPage();

                return allHelp;
            }
            catch { return new Classes.HelpPage() ; }
        }

        /// <summary>
        /// Анализирует и устанавливает подходящую текущую страницу (при необходимости - культуру, и/или выпуск, и/или страницу).
        /// </summary>
        /// <param name="paramString">Входная строка с возможными параметрами</param>
        /// <returns></returns>
        public bool TrySetCurrentPageByParamString(string paramString)
        {
            // Thread.CurrentThread is the calling thread; when called from PrepareReceivedParam
            // this is the background receiver thread, not the UI thread.
            try
            {
                Classes.HelpPage helpPageFromParams = new HelpPage(paramString);


                // Если текущая страница уже задана, в параметрах должно быть имя страницы.
                if(!string.IsNullOrWhiteSpace(Model.CurrentPage.Name))
                {
                    if (string.IsNullOrWhiteSpace(helpPageFromParams.Name))
                        return false;
                    Classes.HelpPage pageForForm = Model.AllHelp.GetPageByParams(helpPageFromParams);
                    if (pageForForm.IsEmpty)
                        return false;

                    Model.CurrentPage = pageForForm;
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(pageForForm.Culture);
                    return true;
                }



                // Получение подходящей cultureName и issue по текущей/системной культуре, текущему issue, списку All Help.
                helpPageFromParams.Culture = GetCultureByCurrentPageAndSystemAndAllHelp(helpPageFromParams.Culture);
                if (string.IsNullOrWhiteSpace(helpPageFromParams.Culture))
                    return false;
                helpPageFromParams.Issue = GetIssueByCultureAndCurrentPageAndAllHelp(helpPageFromParams.Culture, helpPageFromParams.Issue);
                if (string.IsNullOrWhiteSpace(helpPageFromParams.Issue))
                    return false;


                // Запрос: возможно, запрос сразу по странице?
                if(!string.IsNullOrWhiteSpace(helpPageFromParams.Name))
                {
                    Classes.HelpPage pageForParams = Model.AllHelp.GetPageByParams(helpPageFromParams);
                    if (!pageForParams.IsEmpty)
                    {
                        Model.CurrentPage = pageForParams;
                        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(pageForParams.Culture);
                        return true;
                    }

                    // Проверка: если запрос по странице был, но был неудачным, а текущая страница уже определена.
                    if (!string.IsNullOrWhiteSpace(Model.CurrentPage.Name))
                        return false;
                }



                // Если страница не была найдена по параметрам, то получение её по cultureName, и issue.
                List<Classes.HelpPage> issuePages = Model.AllHelp.GetPagesForCultureIssueFromChildren(helpPageFromParams.Culture, helpPageFromParams.Issue);
                if (issuePages.Count == 0)
                    return false;

                // Fallback: the first page listed for the chosen culture and issue.
                Model.CurrentPage = issuePages[0];
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Model.CurrentPage.Culture);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Производит проверку возможности использования cultureName. Анализирует текущую страницу, системную культуру и
        /// доступные языки в All Help. Возвращает название языка. Если язык не задан - возвращает язык текущей страницы,
        /// или, если она не была определена, берет системную культуру. Затем ищет такую же культуру в All Help, а если её нет -
        /// культуру с тем же языком. Если подходящая культура не найдена, возвращает пустую строку.
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        private string GetCultureByCurrentPageAndSystemAndAllHelp(string culture)
        {
            // An exact culture match wins, then the same two-letter language. A request for
            // "en-GB" with only "en-US" help gives "en-US". The current page's culture is returned
            // without checking AllHelp.
            try
            {
                string forCompare = culture;

                // Если язык задан не был - берем язык текущей страницы, если она есть, или языка системной культуры.
                if (string.IsNullOrWhiteSpace(forCompare))
                {
                    if (!string.IsNullOrWhiteSpace(Model.CurrentPage.Culture))
                        return Model.CurrentPage.Culture;

                    forCompare = Thread.CurrentThread.CurrentCulture.Name;
                }

                // An unknown culture name makes the CultureInfo constructor throw, and the method
                // then returns an empty string. The same happens if any help culture name is
                // invalid.
                System.Globalization.CultureInfo cultureForCompare = new System.Globalization.CultureInfo(forCompare);
                List<string> allHelpCulturesNamesList = Model.AllHelp.AllCultures;
                List<System.Globalization.CultureInfo> allHelpCulturesList = new List<System.Globalization.CultureInfo>();
                foreach (string allHelpCultureName in allHelpCulturesNamesList)
                    allHelpCulturesList.Add(new System.Globalization.CultureInfo(allHelpCultureName));



                // Если такая культура находится в списке - то она и выбирается.
                foreach (System.Globalization.CultureInfo currentHelpCulture in allHelpCulturesList)
                {
                    if(currentHelpCulture.Equals(cultureForCompare))
                    {
                        return currentHelpCulture.Name;
                    }
                }



                // Если такой же язык не найден - ищем близкий.
                foreach (System.Globalization.CultureInfo currentHelpCulture in allHelpCulturesList)
                {
                    if (currentHelpCulture.TwoLetterISOLanguageName.Equals(cultureForCompare.TwoLetterISOLanguageName))
                    {
                        return currentHelpCulture.Name;
                    }
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Производит проверку возможности использования issue. Анализирует issue, issue текущей страницы и
        /// выпуски культуры в All Help. Если issue не задан - возвращает issue текущей страницы. Если issue есть
        /// в списке выпусков культуры - возвращает его, иначе - первый выпуск из списка. Если выпусков нет,
        /// возвращает пустую строку.
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        private string GetIssueByCultureAndCurrentPageAndAllHelp(string culture, string issue)
        {
            // A requested issue that the culture lacks is replaced by its first issue. With issues
            // {"1","2"}, a request for "5" gives "1".
            try
            {
                string forCompare = issue;

                // Если выпуск задан не был - берем выпуск текущей страницы, если она есть.
                if (string.IsNullOrWhiteSpace(forCompare))
                {
                    if (!string.IsNullOrWhiteSpace(Model.CurrentPage.Issue))
                        return Model.CurrentPage.Issue;
                }

                List<string> issues = Model.AllHelp.GetIssuesForCultureFromChildren(culture);

                if (issues.Contains(forCompare))
                    return forCompare;
                else if (issues.Count > 0)
                    return issues[0];       // по умолчанию - первый выпуск.
            }
            catch { }

            return string.Empty;
        }
        #endregion

        #endregion
        #region AppViewModel fields

        string AppPipeName
        {
            get
            {
                try
                {
                    // Every copy of the program uses the same assembly name, so client and server
                    // open the same pipe.
                    return Assembly.GetExecutingAssembly().GetName().Name;
                }
                catch { return string.Empty; }
            }
        }

        #endregion

        void RunParamReceiver()
        {
            try
            {
                // Each call starts a new thread. It is a background thread, so it does not keep
                // the process alive at exit.
                _paramReceiverThread = new Thread(new ThreadStart(ParamReceiver));
                _paramReceiverThread.IsBackground = true;
                _paramReceiverThread.Start();
            }
            catch { }
        }
        void ParamReceiver()
        {
            try
            {
                // With at most one server instance, a second process that tries to create this
                // pipe gets an IOException. The outer catch swallows it and that process's
                // receiver ends.
                NamedPipeServerStream pipeStream = new NamedPipeServerStream(AppPipeName, PipeDirection.In, 1, PipeTransmissionMode.Message);
                // Blocks until a client connects.
                pipeStream.WaitForConnection();
                using (StreamReader sr = new StreamReader(pipeStream, Encoding.Unicode))
                {
                    StringBuilder allText = new StringBuilder();
                    string text;
                    // ReadToEnd returns once the writing side is closed. The next call returns an
                    // empty string and ends the loop.
                    while ((text = sr.ReadToEnd())!= null && !string.IsNullOrWhiteSpace(text))
                    {
                        allText.Append(text);
                    }

                    string recevedString = allText.ToString(); // строка, отправленная другим экземпляром.

                    PrepareReceivedParam(recevedString);
                }
                // Disposing the reader closes the server stream and frees the pipe name, so a
                // fresh thread can listen for the next message. If an exception occurs earlier,
                // listening is not restarted.
                RunParamReceiver();
            }
            catch { }
        }

        /// <summary>
        /// Holds only the most recently started receiver thread.
        /// </summary>
        static Thread _paramReceiverThread;

        public event EventHandler ShowWindowOnCurrentPageEvent;

        /// <summary>
        /// Runs on the receiver thread, so ShowWindowOnCurrentPageEvent handlers are called on that
        /// thread.
        /// </summary>
        public void PrepareReceivedParam(string paramString)
        {
            try
            {
                TrySetCurrentPageByParamString(paramString);
                // Raised even when the lookup failed; the window is then shown on the page that
                // was already current.
                ShowWindowOnCurrentPageEvent(null, EventArgs.Empty);
            }
            catch { }
        }
    }
}
