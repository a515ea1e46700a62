// Stands in for TelvoDor.exe and TELBELORDataManager_Elevate.exe, the suite's launchers of the
// data installer, which this repository lacks: it starts DataInstall.exe from its own folder with
// the arguments it was given and returns its exit code.
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

static class Launcher
{
    static int Main(string[] args)
    {
        string strFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        StringBuilder sbArgs = new StringBuilder();
        foreach (string arg in args)
        {
            if (sbArgs.Length > 0)
                sbArgs.Append(' ');
            sbArgs.Append('"').Append(arg.Replace("\"", "\\\"")).Append('"');
        }
        ProcessStartInfo info = new ProcessStartInfo(Path.Combine(strFolder, "DataInstall.exe"), sbArgs.ToString());
        info.UseShellExecute = false;
        using (Process process = Process.Start(info))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
