/*
 * Exercises the CarSim parameter-file helpers against files written into a private temporary
 * folder. SimFileParser reads a simfile and the parsfile it names, while I_Channels and O_Channels
 * add and remove ports. Each change is checked against the exact lines left in the channel file.
 */
using System;
using System.IO;
using Xunit;

namespace CARSIMCONNECT.Tests
{
    public class CarSimUOpenLoaderTests : IDisposable
    {
        private readonly string sFolder;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder,
        /// which Dispose deletes with all its contents.
        /// </summary>
        public CarSimUOpenLoaderTests()
        {
            sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
        }
        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }
        // **************************************************************
        private string WriteFile(string sName, params string[] aLines)
        {
            string sPath = Path.Combine(sFolder, sName);
            File.WriteAllLines(sPath, aLines);
            return sPath;
        }

        [Fact]
        public void SimFileParserFindsVehicleCodeParsfileAndChannels()
        {
            string sParsfile = WriteFile("all.par", "PARSFILE Runs\\Run1.par", "EXIT_PARSFILE IO_Channels\\I_Channels\\Imp1.par",
                "EXIT_PARSFILE IO_Channels\\O_Channels\\Out1.par", "END");
            SimFileParser cParser = new SimFileParser(WriteFile("simfile.sim", "SIMFILE", "DLLFILE Programs/solvers/CarSim64.dll", "INPUT " + sParsfile, "END"));
            // The vehicle code is the DLLFILE name without folder or extension, so
            // Programs/solvers/CarSim64.dll gives CarSim64.
            Assert.Equal("CarSim64", cParser.GetVehicleCode());
            Assert.Equal(sParsfile, cParser.GetExpandedParsfilePath());
            Assert.Equal("IO_Channels\\I_Channels\\Imp1.par", cParser.GetIChannelsRelativePath(sParsfile));
            Assert.Equal("IO_Channels\\O_Channels\\Out1.par", cParser.GetOChannelsRelativePath(sParsfile));
        }

        [Fact]
        public void SimFileParserGivesNullWhereLineIsMissing()
        {
            string sEmpty = WriteFile("empty.sim", "SIMFILE", "END");
            SimFileParser cParser = new SimFileParser(sEmpty);
            Assert.Null(cParser.GetVehicleCode());
            Assert.Null(cParser.GetExpandedParsfilePath());
            Assert.Null(cParser.GetIChannelsRelativePath(sEmpty));
            Assert.Null(cParser.GetOChannelsRelativePath(sEmpty));
            // Each getter should return null rather than throw when its line is absent or the
            // simfile path itself is null.
            Assert.Null(new SimFileParser(null).GetVehicleCode());
        }

        [Fact]
        public void IChannelsAddsListsAndRemovesPorts()
        {
            string sChannels = WriteFile("Imp1.par", "PARSFILE", "*README_FILE Imp1.txt", "END");
            I_Channels cChannels = new I_Channels(WriteFile("Imports.tbl", "NAME\tUNITS", "IMP_STEER_SW\tdeg", "IMP_THROTTLE\t-"), sChannels);
            Assert.Equal(new[] { "IMP_STEER_SW", "IMP_THROTTLE" }, cChannels.GetVariables());

            // AddPort takes names with or without the IMP_ prefix and stores the prefixed form, so
            // a later IMP_STEER_SW is refused as already present.
            Assert.True(cChannels.AddPort("STEER_SW"));
            Assert.True(cChannels.AddPort("IMP_THROTTLE"));
            Assert.False(cChannels.AddPort("IMP_STEER_SW"));
            // Ports go between #MiscYellow0 and #ENDMYellow, just before END and after a blank
            // line, each written as NAME Add 0.0 ! 0.
            Assert.Equal(new[] { "PARSFILE", "*README_FILE Imp1.txt", "", "#MiscYellow0", "IMP_STEER_SW Add 0.0 ! 0",
                "IMP_THROTTLE Add 0.0 ! 0", "#ENDMYellow", "END" }, File.ReadAllLines(sChannels));
            Assert.Equal(new[] { "IMP_STEER_SW", "IMP_THROTTLE" }, cChannels.GetPorts());

            // STEER is not in the imports table yet is still accepted; removing it again leaves
            // the earlier ports unchanged.
            Assert.True(cChannels.AddPort("STEER"));
            Assert.True(cChannels.RemovePort("STEER"));
            Assert.Equal(new[] { "IMP_STEER_SW", "IMP_THROTTLE" }, cChannels.GetPorts());
            Assert.True(cChannels.RemovePort("STEER_SW"));
            // STEER_SW already removed IMP_STEER_SW, so this call finds nothing and gives false.
            Assert.False(cChannels.RemovePort("IMP_STEER_SW"));
            Assert.Equal(new[] { "IMP_THROTTLE" }, cChannels.GetPorts());
        }

        [Fact]
        public void OChannelsKeepsChannelCountAndExportLines()
        {
            string sChannels = WriteFile("Out1.par", "PARSFILE", "*README_FILE Out1.txt", "END");
            O_Channels cChannels = new O_Channels(WriteFile("Outputs.tbl", "NAME\tUNITS", "XCG_TM\tm"), sChannels);

            Assert.True(cChannels.AddPort("EXP_XCG_TM"));
            Assert.True(cChannels.AddPort("YCG_TM"));
            Assert.False(cChannels.AddPort("XCG_TM"));
            // Each output port appears twice: as an EXP_ line before the yellow block, and as a
            // #CHN_NAME line without the prefix inside it, after the channel count.
            Assert.Equal(new[] { "PARSFILE", "*README_FILE Out1.txt", "", "EXP_XCG_TM", "EXP_YCG_TM", "#MiscYellow0",
                "#Number of Selected Channels: 2", "#CHN_NAME: XCG_TM", "#CHN_NAME: YCG_TM", "#ENDMYellow", "END" }, File.ReadAllLines(sChannels));

            Assert.True(cChannels.RemovePort("EXP_XCG_TM"));
            Assert.False(cChannels.RemovePort("XCG_TM"));
            // Removing a port drops both of its lines and lowers the count from 2 to 1.
            Assert.Equal(new[] { "PARSFILE", "*README_FILE Out1.txt", "", "EXP_YCG_TM", "#MiscYellow0",
                "#Number of Selected Channels: 1", "#CHN_NAME: YCG_TM", "#ENDMYellow", "END" }, File.ReadAllLines(sChannels));
        }
    }
}
