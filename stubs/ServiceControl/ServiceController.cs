// Stand-in for System.ServiceProcess.ServiceController, whose Mono version throws NotImplementedException.
// Services run here under mono-service; a service is found through the registry value that Windows' service
// control manager keeps too: HKLM\SYSTEM\CurrentControlSet\Services\<service name>\ImagePath (the service's .exe;
// a relative path is taken from the program's folder). Its lock file is mono-service's default, /tmp/<exe file>.lock,
// which holds the service's pid: the service is running while that process lives. Start runs
// "mono-service -l:<lock file> <exe>", Stop sends the pid SIGTERM (mono-service then calls the service's OnStop).
// Only the members that the product calls are here.
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private readonly string m_serviceName;
        private string m_imagePath;
        private int m_pid;

        public ServiceController(string name)
        {
            m_serviceName = name;
        }

        public bool CanStop
        {
            get
            {
                if (m_imagePath == null)
                {
                    Refresh();
                }
                return m_pid != 0;
            }
        }

        public ServiceControllerStatus Status
        {
            get { return CanStop ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void Refresh()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + m_serviceName))
            {
                m_imagePath = (key == null) ? null : key.GetValue("ImagePath") as string;
            }
            if (m_imagePath == null)
            {
                throw new InvalidOperationException("Service " + m_serviceName + " was not found on computer '.'.");
            }
            m_imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_imagePath);
            m_pid = 0;
            try
            {
                int pid = int.Parse(File.ReadAllText(LockFile).Trim());
                if (!Process.GetProcessById(pid).HasExited)
                {
                    m_pid = pid;
                }
            }
            catch (Exception)
            {
                // No lock file, or its process has ended: stopped
            }
        }

        private string LockFile
        {
            get { return "/tmp/" + Path.GetFileName(m_imagePath) + ".lock"; }
        }

        public void Start()
        {
            if (CanStop)
            {
                throw new InvalidOperationException("Service " + m_serviceName + " is already running.");
            }
            File.Delete(LockFile);     // left by a service that did not end through Stop: mono-service refuses to start over it
            Run("mono-service", "-l:\"" + LockFile + "\" -d:\"" + Path.GetDirectoryName(m_imagePath) + "\" \"" + m_imagePath + "\"");
        }

        public void Stop()
        {
            if (!CanStop)
            {
                throw new InvalidOperationException("Service " + m_serviceName + " is not running.");
            }
            Run("kill", m_pid.ToString());
        }

        private static void Run(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
