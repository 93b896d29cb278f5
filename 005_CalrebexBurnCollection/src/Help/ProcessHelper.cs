/*
 * Ends a process by id, searching either among processes with a given name or among all running
 * processes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Calrebex.BurnCollection.Core;

namespace Calrebex.BurnCollection.Help
{
    public class ProcessHelper
    {
        public static bool KillProcess(string processName, int id)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process process in processes)
                {
                    if (process.Id == id)
                    {
                        // Kills the process and returns true only when CloseMainWindow returns
                        // false. When the close message is posted, the loop falls through and the
                        // method returns false. Exceptions also give false.
                        if (process.CloseMainWindow() == false)
                        {
                            process.Kill();
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool KillProcess(int id)
        {
            // This overload has no exception handling, so failures from Kill reach the caller.
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.Id == id)
                {
                    process.Kill();
                    return true;
                }
            }
            return false;
        }
    }
}
