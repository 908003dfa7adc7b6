/*
 * Finds, from a simulation's .sim file, the vehicle code and the expanded parsfile path, and from
 * that parsfile the relative paths of the input and output channel files. I_Channels and
 * O_Channels then edit a channels file's "#MiscYellow0" block to list, add and remove import or
 * export ports, and read candidate variable names from a solver variables file. Every edit reads
 * the whole file into a list of lines, changes the list and rewrites the file, so each call works
 * on the current disk contents. The lists kept in the base class are refilled by the latest
 * GetPorts or GetVariables call, and RemovePort depends on that refill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace CARSIMCONNECT
{
    public class SimFileParser
    {
        /// <summary>
        /// May be null, in which case both getters below return null without touching the disk.
        /// </summary>
        private string SSimFilePathName;

        public SimFileParser(string sSimFilePathName)
        {
            this.SSimFilePathName = sSimFilePathName;
        }
        // Get the VehicleCode From The Sim File
        public string GetVehicleCode()
        {
            if (SSimFilePathName == null)
                return null;
            var lines = File.ReadLines(SSimFilePathName).ToList();
            // Takes the first line containing "DLLFILE" anywhere, strips "DLLFILE " and keeps the
            // file name without its extension; for example "DLLFILE Models\ABC.dll" gives "ABC".
            int index = lines.FindIndex(item => item.Contains("DLLFILE"));
            if (index == -1)
                return null;
            string sDllFile = lines[index].Replace("DLLFILE ", "");
            string sVehicleCode = Path.GetFileNameWithoutExtension(sDllFile);
            return sVehicleCode;
        }
        // Get the ParsfilePath
        public string GetExpandedParsfilePath()
        {
            if (SSimFilePathName == null)
                return null;
            var lines = File.ReadLines(SSimFilePathName).ToList();
            // The first line containing "INPUT" anywhere is taken, and the rest after "INPUT " is
            // returned as the expanded parsfile path, which the two methods below expect.
            int index = lines.FindIndex(item => item.Contains("INPUT"));
            if (index == -1)
                return null;
            return lines[index].Replace("INPUT ", "");
        }
        // Get the I_Channels relative path
        public string GetIChannelsRelativePath(string sExpandedParsfilePath)
        {
            if (sExpandedParsfilePath == null)
                return null;
            var lines = File.ReadLines(sExpandedParsfilePath).ToList();
            // Matches the first EXIT_PARSFILE line that points into IO_Channels\I_Channels and
            // returns only the path part, such as "IO_Channels\I_Channels_1.par" for that line.
            int index = lines.FindIndex(item => item.Contains(@"EXIT_PARSFILE IO_Channels\I_Channels"));
            if (index == -1)
                return null;
            return lines[index].Replace("EXIT_PARSFILE ", "");
        }
        // Get the O_Channels relative path
        public string GetOChannelsRelativePath(string sExpandedParsfilePath)
        {
            if (sExpandedParsfilePath == null)
                return null;
            var lines = File.ReadLines(sExpandedParsfilePath).ToList();
            // Same lookup as above, for the first EXIT_PARSFILE line pointing into
            // IO_Channels\O_Channels.
            int index = lines.FindIndex(item => item.Contains(@"EXIT_PARSFILE IO_Channels\O_Channels"));
            if (index == -1)
                return null;
            return lines[index].Replace("EXIT_PARSFILE ", "");
        }
    }

    /// <summary>
    /// Shared base for the input and output channel editors. SChannelsPathFileName is the file
    /// being edited, and SSolverVariablesPathFileName lists the available solver variables. Every
    /// channels-file operation returns false when its file path is null.
    /// </summary>
    public abstract class IO_Channels
    {
        protected List<string> lVariables;
        protected List<string> lPorts;
        protected List<string> lMiscYellow;
        protected string SSolverVariablesPathFileName;
        protected string SChannelsPathFileName;
        /// <summary>
        /// The anchor is the first line containing lineToFind as a substring. Inserting at its
        /// index pushes the anchor down one line. When nothing matches, the method returns false
        /// and the file is not rewritten.
        /// </summary>
        public bool InsertLineBefore(string file, string lineToFind, string lineToInsert)
        {
            var lines = File.ReadLines(file).ToList();
            int index = lines.FindIndex(item => item.Contains(lineToFind));
            if (index == -1)
                return false;
            lines.Insert(index, lineToInsert);
            File.WriteAllLines(file, lines);
            return true;
        }
        public bool InsertLineAfter(string file, string lineToFind, string lineToInsert)
        {
            var lines = File.ReadLines(file).ToList();
            int index = lines.FindIndex(item => item.Contains(lineToFind));
            if (index == -1)
                return false;
            // index + 1 places the new line directly below the anchor; an anchor on the last line
            // makes the new line the last one.
            lines.Insert(index + 1, lineToInsert);
            File.WriteAllLines(file, lines);

            return true;
        }
        /// <summary>
        /// These overloads apply the explicit-file helpers to this object's channels file.
        /// </summary>
        public bool InsertLineBefore(string lineToFind, string lineToInsert)
        {
            if (SChannelsPathFileName == null)
                return false;
            return InsertLineBefore(SChannelsPathFileName, lineToFind, lineToInsert);
        }
        public bool InsertLineAfter(string lineToFind, string lineToInsert)
        {
            if (SChannelsPathFileName == null)
                return false;

            return InsertLineAfter(SChannelsPathFileName, lineToFind, lineToInsert);
        }
        public bool RemoveLine(string lineToRemove)
        {
            if (SChannelsPathFileName == null)
                return false;

            var lines = File.ReadLines(SChannelsPathFileName).ToList();
            // Removes only the first line equal to the whole argument, with no substring matching,
            // and returns false without writing when there is none.
            if (!lines.Remove(lineToRemove))
                return false;
            File.WriteAllLines(SChannelsPathFileName, lines);

            return true;
        }
        public bool RemoveFirstLine(string lineToRemove)
        {
            if (SChannelsPathFileName == null)
                return false;
            var lines = File.ReadLines(SChannelsPathFileName).ToList();
            // Unlike RemoveLine, this removes the first line that merely contains the text.
            int index = lines.FindIndex(item => item.Contains(lineToRemove));
            if (index == -1)
                return false;
            lines.RemoveAt(index);
            File.WriteAllLines(SChannelsPathFileName, lines);
            return true;
        }
        // Update Selected Channels Number
        public bool UpdateSelectedChannelsNumber(int num)
        {
            if (SChannelsPathFileName == null)
                return false;
            var lines = File.ReadLines(SChannelsPathFileName).ToList();
            int index = lines.FindIndex(item => item.Contains("#Number of Selected Channels:"));
            if (index == -1)
                return false;
            // Replaces the whole marker line; num 3 writes "#Number of Selected Channels: 3".
            lines[index] = "#Number of Selected Channels: " + num.ToString();
            File.WriteAllLines(SChannelsPathFileName, lines);
            return true;
        }
        // Check if MiscYellow Exist
        public bool IsMiscYellowExist(string sIDMiscYellow)
        {
            // Both paths must be set even though only the channels file is read. The method
            // returns true at the first line containing the id anywhere.
            if (SSolverVariablesPathFileName == null || SChannelsPathFileName == null)
                return false;
            using (StreamReader sReading = new StreamReader(SChannelsPathFileName))
            {
                string svariable;
                while ((svariable = sReading.ReadLine()) != null)
                {
                    if (svariable.Contains(sIDMiscYellow))
                        return true;
                }
            }
            return false;
        }
        // create a new MiscYellow
        public abstract bool CreateMiscYellow(string sIDMiscYellow);
        // insert in an existing MiscYellow 
        public abstract bool InsertMiscYellow(string sPortName);

        // get the list of variables 
        public abstract List<string> GetVariables();

        // get the list of ports 
        public abstract List<string> GetPorts();

        // add a port 
        public abstract bool AddPort(string PortName);

        // remove a port 
        public abstract bool RemovePort(string PortName);

        // Get the miscyellow section from .ChannelsPath

        public abstract List<string> GetMiscYellow(string sIDMiscYellow);

        // get FileName
        public abstract string FileName { get; set; }


    }
    /// <summary>
    /// Edits the import side: each port is a line "IMP_&lt;name&gt; Add 0.0 ! 0" inside the
    /// "#MiscYellow0" block.
    /// </summary>
    public class I_Channels : IO_Channels
    {
        public I_Channels(string sSolverVariablesImportsFileName, string sSChannelsPathFileName)
        {
            this.SSolverVariablesPathFileName = sSolverVariablesImportsFileName;
            this.SChannelsPathFileName = sSChannelsPathFileName;
        }
        // get the variables from Imports\\SolverVariablesImportsPath
        public override List<string> GetVariables()
        {
            lVariables = new List<string> { };

            using (StreamReader sReading = new StreamReader(SSolverVariablesPathFileName))
            {
                string svariable;
                // read the first line and skip because it is the header
                svariable = sReading.ReadLine();
                while ((svariable = sReading.ReadLine()) != null)
                {
                    // Keeps the text before the first tab; a line without a tab is kept whole.
                    string[] words = svariable.Split('\t');
                    lVariables.Add(words[0]);
                }
            }

            return lVariables;
        }
        // get the list of ports 
        public override List<string> GetPorts()
        {
            lPorts = new List<string> { };
            // Also caches the block's raw lines in lMiscYellow; RemovePort relies on that cache to
            // find the exact line to delete.
            lMiscYellow = GetMiscYellow("#MiscYellow0");
            foreach (string line in lMiscYellow)
            {
                // Split() with no arguments splits on whitespace, so "IMP_SPEED Add 0.0 ! 0"
                // yields port "IMP_SPEED".
                string[] words = line.Split();
                lPorts.Add(words[0]);
            }
            return lPorts;
        }
        public override string FileName
        {
            get;
            set;
        }
        // add a port 
        public override bool AddPort(string PortName)
        {
            // Names are stored with the prefix: "SPEED" becomes "IMP_SPEED", and a name that is
            // already prefixed is left unchanged.
            if (!PortName.StartsWith("IMP_"))
                PortName = "IMP_" + PortName;
            // The block is created first, so GetPorts reads a valid block; a port that is already
            // listed returns false without writing.
            if (!IsMiscYellowExist("#MiscYellow0"))
                CreateMiscYellow("#MiscYellow0");
            lPorts = GetPorts();
            if (lPorts.Contains(PortName))
                return false;
            // Inserted before the first "#ENDMYellow" in the file, which closes "#MiscYellow0"
            // when that is the only block.
            return InsertLineBefore(@"#ENDMYellow", PortName + @" Add 0.0 ! 0");
        }
        // remove a port 
        public override bool RemovePort(string PortName)
        {
            if (!PortName.StartsWith("IMP_"))
                PortName = "IMP_" + PortName;
            lPorts = GetPorts();
            if (!lPorts.Contains(PortName))
                return false;
            // First finds the cached raw line whose first word is the port, then deletes it by
            // exact match.
            return RemoveLine(lMiscYellow.First(line => line.Split()[0] == PortName));
        }
        // Get the miscyellow section from .ChannelsPath
        public override List<string> GetMiscYellow(string sIDMiscYellow)
        {
            List<string> lReturn = new List<string>();
            if (SSolverVariablesPathFileName == null || SChannelsPathFileName == null)
                return lReturn;
            using (StreamReader sReading = new StreamReader(SChannelsPathFileName))
            {
                string svariable;

                //read the next line till the end
                while ((svariable = sReading.ReadLine()) != null)
                {
                    // The block starts at the first line containing the id. Lines up to, but not
                    // including, the first line containing "#ENDMYellow" are collected, so neither
                    // marker is returned. The result is empty when the id is absent.
                    if (svariable.Contains(sIDMiscYellow))
                    {
                        svariable = sReading.ReadLine();
                        while (!svariable.Contains("#ENDMYellow"))
                        {
                            lReturn.Add(svariable);
                            svariable = sReading.ReadLine();
                        }
                        return lReturn;
                    }
                }
            }
            return lReturn;
        }
        // create a new MiscYellow
        public override bool CreateMiscYellow(string sIDMiscYellow)
        {

            // Order matters: the id goes right after "*README_FILE", the blank line is then
            // inserted between them, and the end marker follows the id, giving "*README_FILE", "",
            // id, "#ENDMYellow". The insert results are ignored.
            InsertLineAfter(@"*README_FILE", sIDMiscYellow);
            InsertLineAfter(@"*README_FILE", @"");
            InsertLineAfter(sIDMiscYellow, @"#ENDMYellow");
            return true;
        }
        // insert in an existing MiscYellow 
        public override bool InsertMiscYellow(string sPortName)
        {
            return false;
        }
    }

    /// <summary>
    /// Edits the export side: each port has a "#CHN_NAME: &lt;name&gt;" line inside the block, an
    /// "EXP_&lt;name&gt;" line above the block header, and a count line that must stay in step with
    /// them.
    /// </summary>
    public class O_Channels : IO_Channels
    {
        public O_Channels(string sSolverVariablesOutputsFileName, string sSChannelsPathFileName)
        {
            this.SSolverVariablesPathFileName = sSolverVariablesOutputsFileName;
            this.SChannelsPathFileName = sSChannelsPathFileName;
        }
        // get the variables from the solver variables outputs file
        public override List<string> GetVariables()
        {
            lVariables = new List<string> { };

            using (StreamReader sReading = new StreamReader(SSolverVariablesPathFileName))
            {
                string svariable;
                // read the first line and skip because it is the header
                svariable = sReading.ReadLine();
                while ((svariable = sReading.ReadLine()) != null)
                {
                    string[] words = svariable.Split('\t');
                    lVariables.Add(words[0]);
                }
            }

            return lVariables;
        }
        // get the list of ports 
        public override List<string> GetPorts()
        {
            lPorts = new List<string> { };

            lMiscYellow = GetMiscYellow("#MiscYellow0");
            foreach (string line in lMiscYellow)
            {
                // The count line is skipped so it is not read as a port.
                if (line.Contains("#Number of Selected Channels"))
                    continue;
                string[] words = line.Split();
                // The second word is the name, so "#CHN_NAME: SPEED" yields "SPEED".
                lPorts.Add(words[1]);
            }

            return lPorts;
        }
        public override string FileName
        {
            get;
            set;
        }
        // add a port 
        public override bool AddPort(string PortName)
        {
            // Names are handled without the prefix; Replace removes every occurrence of "EXP_", so
            // "EXP_SPEED" becomes "SPEED".
            if (PortName.StartsWith("EXP_"))
                PortName = PortName.Replace("EXP_", "");
            if (!IsMiscYellowExist("#MiscYellow0"))
                CreateMiscYellow("#MiscYellow0");
            lPorts = GetPorts();
            if (lPorts.Contains(PortName))
                return false;
            // Three writes joined by &&: the channel line goes before the end marker, the count
            // becomes the earlier port count + 1 (2 ports gives 3), and "EXP_<name>" goes above
            // the first line containing "#MiscYellow0". If a step returns false, the later steps
            // are skipped and the earlier writes stay.
            return InsertLineBefore("#ENDMYellow", "#CHN_NAME: " + PortName)
                && UpdateSelectedChannelsNumber(lPorts.Count + 1)
                && InsertLineBefore("#MiscYellow0", "EXP_" + PortName);
        }
        // remove a port 
        public override bool RemovePort(string PortName)
        {
            if (PortName.StartsWith("EXP_"))
                PortName = PortName.Replace("EXP_", "");
            lPorts = GetPorts();
            if (!lPorts.Contains(PortName))
                return false;
            // The reverse of AddPort, with exact-line removals: "#CHN_NAME: <name>" is removed,
            // the count becomes the earlier count - 1, and then "EXP_<name>" is removed. The same
            // short-circuit applies.
            return RemoveLine("#CHN_NAME: " + PortName)
                && UpdateSelectedChannelsNumber(lPorts.Count - 1)
                && RemoveLine("EXP_" + PortName);

        }
        // Get the miscyellow section from .ChannelsPath
        public override List<string> GetMiscYellow(string sIDMiscYellow)
        {
            List<string> lReturn = new List<string>();
            if (SSolverVariablesPathFileName == null || SChannelsPathFileName == null)
                return lReturn;
            using (StreamReader sReading = new StreamReader(SChannelsPathFileName))
            {
                string svariable;

                //read the next line till the end
                while ((svariable = sReading.ReadLine()) != null)
                {
                    // Same block scan as in I_Channels; for this class the block also holds the
                    // count line, which GetPorts skips.
                    if (svariable.Contains(sIDMiscYellow))
                    {
                        svariable = sReading.ReadLine();
                        while (!svariable.Contains("#ENDMYellow"))
                        {
                            lReturn.Add(svariable);
                            svariable = sReading.ReadLine();
                        }
                        return lReturn;
                    }
                }
            }
            return lReturn;
        }
        // create a new MiscYellow
        public override bool CreateMiscYellow(string sIDMiscYellow)
        {
            InsertLineAfter(@"*README_FILE", sIDMiscYellow);
            InsertLineAfter(@"*README_FILE", @"");
            InsertLineAfter(sIDMiscYellow, @"#ENDMYellow");
            // Inserted after the id once the end marker is already there, so the count line lands
            // between them: "*README_FILE", "", id, "#Number of Selected Channels: 0",
            // "#ENDMYellow".
            InsertLineAfter(sIDMiscYellow, @"#Number of Selected Channels: 0");
            return true;

        }
        // insert in an existing MiscYellow 
        public override bool InsertMiscYellow(string sPortName)
        {
            return false;
        }
    }
}
