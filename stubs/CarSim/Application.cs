// **************************************************************
// Stand-in for CarSim's COM interop (CarSim is a commercial host
// program and is not rebuilt): only the members that CarSimConnect
// calls, and no class behind them. On Windows the interop made from
// CarSim's own type library takes the place of this library.
// **************************************************************
namespace CarSim
{
    public interface Application
    {
        void Unminimize();
        void Run(string sArg1, string sArg2);
        void StartAnimator();
        void Save();
        void Quit();
    }
}
