/*
 * Starts a CarSim COM server from the command line and drives it through automation. Main reads
 * the switches, then runs a cmd.exe child that registers CarSim.exe and launches it in automation
 * mode on the data folder. It then polls the running object table until the "CarSim.Application"
 * object appears, takes a reference through GetApplicationObject, and optionally runs, starts the
 * animator, saves and quits. When /q is not given, it keeps polling until the object is gone.
 * PrintMessage and EscapeForCmd are helpers for Main, and GetImportsList and GetOutputsList each
 * read the first tab-separated column of a parameter file.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using CarSim;
namespace CARSIMCONNECT
{
    public class CarSimConnect
    {
        private static Process[] aProcesses;
        private static List<int> lstProcessesIDs = new List<int> { };
        private static List<int> lstProcessesIDsBackGRD = new List<int> { };

        #region ShowWindow

        private const long SW_HIDE = 0;
        private const long SW_SHOWNORMAL = 1;
        private const long SW_SHOWMAXIMIZED = 3;
        private const long SW_SHOWMINIMIZED = 2;

        [DllImport("user32", EntryPoint = "GetDesktopWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern long GetDesktopWindow();
        #endregion

        /// <summary>
        /// Gates the progress messages passed to PrintMessage; the unminimize failure message
        /// passes true directly, so it prints regardless of this flag.
        /// </summary>
        private static bool bPrint = false;
        static Process cProcess = null;
        // **************************************************************
        public static object PrintMessage(string sText, bool bPrintActivation)
        {
            // Writes only when the flag is true; the result is always null, so callers use the
            // method only for its console output.
            if (bPrintActivation)
                Console.WriteLine(sText);
            return null;
        }
        // **************************************************************
        public static CarSim.Application GetApplicationObject()
        {
            CarSim.Application cCarSimApp = null;
            // With a process named CarSim already running, the reference comes from the running
            // object table; GetActiveObject throws if that process has not registered its object
            // yet. The "as" cast yields null when the object is not a CarSim.Application, and Main
            // handles that case.
            if (Process.GetProcessesByName("CarSim").Count() > 0)
                cCarSimApp = Marshal.GetActiveObject("CarSim.Application") as CarSim.Application;
            else
            {
                // No process found, so a new instance is created from the fixed class ID and then
                // unminimized so its window shows.
                cCarSimApp = (CarSim.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("8F08D3E6-468A-4024-89CD-AF4034CEEE8B")));
                cCarSimApp.Unminimize();
            }
            return cCarSimApp;
        }
        // **************************************************************
        // Escape the characters that the command interpreter treats specially
        // **************************************************************
        private static string EscapeForCmd(string sText)
        {
            StringBuilder sbEscaped = new StringBuilder();
            foreach (char c in sText)
            {
                // Each cmd metacharacter gets a caret in front of it; for example "a&b|c" becomes
                // "a^&b^|c", while other characters pass through unchanged.
                if ("^&|<>".IndexOf(c) >= 0)
                    sbEscaped.Append('^');
                sbEscaped.Append(c);
            }
            return sbEscaped.ToString();
        }
        // **************************************************************
        public static void Main()
        {
            // Declared dynamic so that Unminimize, Run, StartAnimator, Save and Quit are bound at
            // run time, whether the object came from GetApplicationObject or from the ProgID
            // fallback.
            dynamic cCarSimApp = null;
            bool bRun = false;
            bool bQuit = false;
            bool bStartAnimator = false;
            bool bTimeOut = false;
            short iTimeOut = 0;
            bool bHelp = false;
            // These defaults stay in effect when /i or /p is absent from the arguments.
            string sInstallPath = @"C:\Program Files (x86)\CarSim822_Prog";
            string sPathData = @"F:\Work\CarSim822_Data2";

            string[] aStrings = Environment.GetCommandLineArgs();

            // GetCommandLineArgs puts the executable path at index 0, so 5 to 10 entries means 4
            // to 9 user arguments; "/i X /p Y" gives exactly 5. Any other count shows the help
            // text.
            if (aStrings.Length > 4 && aStrings.Length < 11)
            {
                // After /i, /p or /t the value is read at i+1, but i is not advanced, so the next
                // pass tests the value itself as a switch; it matches nothing unless it spells
                // one.
                for (int i = 1; i < aStrings.Length; ++i)
                {
                    if (aStrings[i] == "/i")
                        sInstallPath = aStrings[i + 1];
                    else if (aStrings[i] == "/p")
                        sPathData = aStrings[i + 1];
                    else if (aStrings[i] == "/r")
                        bRun = true;
                    else if (aStrings[i] == "/q")
                        bQuit = true;
                    else if (aStrings[i] == "/t")
                    {
                        try
                        {
                            // A value that is not numeric or lies outside -32768..32767 throws, so
                            // "40000" shows the help text. Otherwise the value is used as a
                            // millisecond delay for Thread.Sleep.
                            iTimeOut = Convert.ToInt16(aStrings[i + 1]);
                            bTimeOut = true;
                        }
                        catch (Exception)
                        {
                            bHelp = true;
                        }
                    }
                    else if (aStrings[i] == "/anim")
                        bStartAnimator = true;
                }
            }
            else
                bHelp = true;
            if (bHelp)
            {
                Console.WriteLine("usage /i #INSTALLPATH# /p #PATH# /r /q /t #timeOut# /anim ");
                Console.WriteLine("");
                Console.WriteLine("/i #INSTALLPATH# : Program Install Path       (Mandatory) ");
                Console.WriteLine("/p #PATH#        : DataSet Folder Path        (Mandatory) ");
                Console.WriteLine("/r               : Run                        (Optional)  ");
                Console.WriteLine("/q               : Quit                       (Optional)  ");
                Console.WriteLine("/t #timeOut#     : TimeOut (ms) [Before Run]  (Optional)  ");
                Console.WriteLine("/anim            : Animation    [After Run]   (Optional)  ");
                Console.WriteLine("");
                Console.WriteLine("Press Any Key To Exit ...");
                Console.ReadKey();
                return;
            }
            // Standard input is redirected so that the three commands below can be fed to cmd one
            // line at a time. The working directory is the install path, so CarSim.exe resolves
            // there.
            using (Process pStep1 = new Process())
            {
                pStep1.StartInfo.FileName = "cmd.exe";
                pStep1.StartInfo.UseShellExecute = false;
                pStep1.StartInfo.RedirectStandardOutput = true;
                pStep1.StartInfo.RedirectStandardInput = true;

                pStep1.StartInfo.WorkingDirectory = sInstallPath;

                pStep1.Start();
                // The /RegServer switch registers the executable as a COM local server before it
                // is launched for automation.
                pStep1.StandardInput.WriteLine("CarSim.exe /RegServer");
                // quote the path for CarSim (its trailing backslashes doubled, so that they don't escape the quote);
                // the quotes are escaped too, so that cmd still reads the carets
                pStep1.StandardInput.WriteLine("CarSim.exe /Automation -p ^\"" + EscapeForCmd(Regex.Replace(sPathData, @"\\+$", "$0$0")) + "^\"");
                // The "exit" line ends cmd, so WaitForExit returns once all three commands have
                // been processed.
                pStep1.StandardInput.WriteLine("exit");
                pStep1.StandardInput.Flush();
                pStep1.WaitForExit();


                // Optional pause before polling for the automation object.
                if (bTimeOut)
                {
                    Thread.Sleep(iTimeOut);
                }

                Boolean bGetObject = true;
                int cntRetries = 0;
                // GetActiveObject throws until the server has registered its object. Failures 1 to
                // 9 each sleep 500 ms, about 4.5 s in total. On the 10th failure the loop prints a
                // message, creates an instance by ProgID and stops polling.
                while (bGetObject)
                {
                    try
                    {
                        Marshal.GetActiveObject("CarSim.Application");
                        bGetObject = false;
                    }
                    catch (Exception e)
                    {
                        if (bGetObject == true)
                        {
                            cntRetries += 1;
                            if (cntRetries < 10)
                            {
                                Thread.Sleep(500);
                            }
                            else
                            {
                                Console.WriteLine("GetObject still failing.  Process ended.");
                                // The reference returned here is not kept; the object is looked up
                                // again through GetApplicationObject below.
                                Activator.CreateInstance(Type.GetTypeFromProgID("CarSim.Application"));
                                bGetObject = false;
                            }
                        }
                        else
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }

                // A second optional pause, after the object has become available.
                if (bTimeOut)
                {
                    Thread.Sleep(iTimeOut);
                }
                PrintMessage("Step 4 - Creating object  ... ", bPrint);
                PrintMessage("Create Object... : " + lstProcessesIDs.Count().ToString(), bPrint);
                CarSim.Application cObject = GetApplicationObject();
                // The ProgID fallback covers a null from GetApplicationObject.
                if (cObject == null)
                    cCarSimApp = Activator.CreateInstance(Type.GetTypeFromProgID("CarSim.Application"));
                else
                    cCarSimApp = cObject;

                bool InitOK = false;
                // Unminimize serves as a readiness check. The loop retries every 500 ms until the
                // call succeeds, printing each failure, and it has no retry limit.
                while (InitOK == false)
                {
                    try
                    {
                        cCarSimApp.Unminimize();
                        InitOK = true;
                    }
                    catch (Exception)
                    {
                        PrintMessage("Can't Unminimize CarSim Instance!", true);
                        Thread.Sleep(500);
                    }

                }

                if (bRun)
                {
                    // Runs the simulation, passing two empty strings.
                    cCarSimApp.Run("", "");
                }

                // ....................
                // Start Animator
                // ...................

                if (bStartAnimator)
                {
                    cCarSimApp.StartAnimator();

                }

                // Save runs whether or not /r or /q was given, and it comes before Quit so the
                // data set is stored first.
                cCarSimApp.Save();
                if (bQuit)
                    cCarSimApp.Quit();
                cCarSimApp = null;


                // Without /q this waits for the user to close CarSim. It sleeps iTimeOut ms
                // between checks (0 when /t is absent, which only yields the time slice) and
                // leaves once GetActiveObject throws.
                while (!bQuit)
                {
                    Thread.Sleep(iTimeOut);
                    try
                    {
                        Marshal.GetActiveObject("CarSim.Application");
                    }
                    catch (Exception)
                    {
                        PrintMessage("CarSim has been closed!", bPrint);
                        break;
                    }
                }
            }
        }
        // **************************************************************
        // Get the ImportsList From The Parameter File
        // **************************************************************
        public static List<string> GetImportsList(string sImportsFileName)
        {
            List<string> lImportsList = new List<string> { };

            StreamReader sReading = File.OpenText(sImportsFileName);
            string svariable;

            // The first line is read and discarded as a header.
            svariable = sReading.ReadLine();

            while ((svariable = sReading.ReadLine()) != null)
            {
                // Only the text before the first tab is kept; for example "IMP_X\tdesc" gives
                // "IMP_X", a line with no tab is added whole, and an empty line adds "".
                string[] words = svariable.Split('\t');
                lImportsList.Add(words[0]);
            }


            return lImportsList;


        }// end GetImportsList
        // **************************************************************
        // Get the OutputsList From The Parameter File
        // **************************************************************
        public static List<string> GetOutputsList(string sOutputsFileName)
        {
            List<string> lOutputsList = new List<string> { };

            StreamReader sReading = File.OpenText(sOutputsFileName);
            string svariable;

            // Same as GetImportsList: the header line is discarded and the first tab-separated
            // column of every later line is collected.
            svariable = sReading.ReadLine();

            while ((svariable = sReading.ReadLine()) != null)
            {
                string[] words = svariable.Split('\t');
                lOutputsList.Add(words[0]);
            }


            return lOutputsList;


        }// end GetOutputsList

    }
}
