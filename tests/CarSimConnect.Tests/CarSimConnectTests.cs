/*
 * Checks CarSimConnect both as a running program and as a class. RunProgram starts the built
 * executable and captures what it prints. The other tests call the list readers directly and reach
 * the private cmd escaper through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace CARSIMCONNECT.Tests
{
    public class CarSimConnectTests
    {
        // **************************************************************
        // Start the built program and return what it prints
        // **************************************************************
        private static string RunProgram(string sArguments)
        {
            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CarSimConnect.exe");
            bool bMono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the runtime is started with the quoted executable path first, so a path
            // with spaces stays one argument.
            ProcessStartInfo cStartInfo = new ProcessStartInfo(bMono ? "mono" : sExe, bMono ? "\"" + sExe + "\" " + sArguments : sArguments);
            cStartInfo.UseShellExecute = false;
            cStartInfo.RedirectStandardInput = true;
            cStartInfo.RedirectStandardOutput = true;
            using (Process pProgram = Process.Start(cStartInfo))
            {
                // Closing standard input makes any read from it see end of stream instead of
                // waiting for a user.
                pProgram.StandardInput.Close();
                // Output is read to its end before waiting, so a full pipe cannot stall the child;
                // the assert fails if it runs past 30 seconds.
                string sOutput = pProgram.StandardOutput.ReadToEnd();
                Assert.True(pProgram.WaitForExit(30000));
                return sOutput;
            }
        }

        [Theory]
        [InlineData("/i x /p")]
        [InlineData("/i x /p y /t abc")]
        public void WrongCommandLinePrintsUsage(string sArguments)
        {
            // Each argument set should print usage: the first ends with /p and no path, the second
            // gives a non-numeric /t.
            Assert.StartsWith("usage /i #INSTALLPATH# /p #PATH# /r /q /t #timeOut# /anim", RunProgram(sArguments));
        }

        [Fact]
        public void ImportsAndOutputsListsSkipHeaderAndTakeFirstColumn()
        {
            string sFile = Path.GetTempFileName();
            // Both readers should drop the header row and keep only the text before the first tab.
            File.WriteAllLines(sFile, new[] { "NAME\tUNITS\tDESCRIPTION", "IMP_STEER_SW\tdeg\tSteering", "IMP_THROTTLE\t-\tThrottle" });
            List<string> lExpected = new List<string> { "IMP_STEER_SW", "IMP_THROTTLE" };
            Assert.Equal(lExpected, CarSimConnect.GetImportsList(sFile));
            Assert.Equal(lExpected, CarSimConnect.GetOutputsList(sFile));
        }

        [Fact]
        public void EscapeForCmdPutsCaretBeforeSpecialCharacters()
        {
            // The method is private static, hence reflection; each of & | < > ^ should get a caret
            // in front, so & becomes ^&.
            MethodInfo cEscape = typeof(CarSimConnect).GetMethod("EscapeForCmd", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(@"C:\Data ^& Co^|x^<y^>z^^1", cEscape.Invoke(null, new object[] { @"C:\Data & Co|x<y>z^1" }));
        }
    }
}
