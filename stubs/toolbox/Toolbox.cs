// Stand-in for the TOOLBOX launcher: it creates the named mutex that the OnLane Video edition
// checks for (frmMain) and runs FensaRix.exe, from its own folder, in this same process (Mono's
// named mutexes do not cross processes), passing its arguments on.
using System;
using System.IO;
using System.Threading;

static class Toolbox
{
    [STAThread]
    static int Main(string[] args)
    {
        using (Mutex launcherMutex = new Mutex(false, "{82F1091B-CA75-43BD-B1E1-C870612D5A57}"))
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FensaRix.exe");
            return AppDomain.CurrentDomain.ExecuteAssembly(program, args);
        }
    }
}
