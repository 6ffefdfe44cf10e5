// Stand-in for the Windows service control manager (System.ServiceProcess), which Mono does not
// provide in working form. Services are kept in the folder named by the environment variable
// BC_SERVICE_DIR (default: bc-services in the temporary folder): ServiceInstaller.Install records
// "<name>.service" with the service's program; ServiceController.Start runs that program with
// mono (its output going to "<name>.out"); ServiceBase.Run calls OnStart, records "<name>.run" (process id and the loopback port it
// listens on) and hands each command that ServiceController.ExecuteCommand or Stop sends to
// OnCustomCommand or OnStop. Status is Running while that process lives.
// Mono's System.Configuration.Install.Installer does nothing in Install, Commit and Uninstall,
// so ServiceInstaller raises the installer events itself, as the framework's Installer does.
// ServiceProcessInstaller only holds the account; on this host the service runs as the user.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public enum ServiceAccount
    {
        LocalSystem = 2
    }

    internal static class ServiceRegistry
    {
        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("BC_SERVICE_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "bc-services");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string ProgramFile(string serviceName)
        {
            return Path.Combine(Folder, serviceName + ".service");
        }

        public static string RunFile(string serviceName)
        {
            return Path.Combine(Folder, serviceName + ".run");
        }

        /// <summary>
        /// The loopback port of the running service, or 0 when it does not run.
        /// </summary>
        public static int RunningPort(string serviceName)
        {
            try
            {
                string[] run = File.ReadAllText(RunFile(serviceName)).Split(' ');
                Process process = Process.GetProcessById(int.Parse(run[0]));
                return process.HasExited ? 0 : int.Parse(run[1]);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends one command line to the running service and waits until it was handled.
        /// </summary>
        public static void Send(string serviceName, string command)
        {
            int port = RunningPort(serviceName);
            if (port == 0)
            {
                throw new InvalidOperationException("Cannot control " + serviceName + " service on computer '.'.");
            }
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.WriteLine(command);
                writer.Flush();
                new StreamReader(stream).ReadLine();
            }
        }
    }

    public class ServiceInstaller : Installer
    {
        public string ServiceName { get; set; }

        /// <summary>
        /// Records the service with the program being installed (InstallUtil's "assemblypath").
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            OnBeforeInstall(stateSaver);
            base.Install(stateSaver);
            string program = Context != null ? Context.Parameters["assemblypath"] : null;
            if (string.IsNullOrEmpty(program))
            {
                program = GetType().Assembly.Location;
            }
            File.WriteAllText(ServiceRegistry.ProgramFile(ServiceName), program);
            OnAfterInstall(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {
            OnCommitting(savedState);
            base.Commit(savedState);
            OnCommitted(savedState);
        }

        /// <summary>
        /// Stops the service if it runs and removes it.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            OnBeforeUninstall(savedState);
            base.Uninstall(savedState);
            OnAfterUninstall(savedState);
            if (ServiceRegistry.RunningPort(ServiceName) != 0)
            {
                ServiceRegistry.Send(ServiceName, "stop");
            }
            File.Delete(ServiceRegistry.ProgramFile(ServiceName));
        }
    }

    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }
    }

    public class ServiceController : IDisposable
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get { return ServiceRegistry.RunningPort(serviceName) != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void Refresh()
        {
        }

        public void Start()
        {
            string programFile = ServiceRegistry.ProgramFile(serviceName);
            if (!File.Exists(programFile))
            {
                throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
            }
            if (Status == ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("An instance of the service is already running.");
            }
            // Like a Windows service, it has no console: its output goes to "<name>.out".
            string outFile = Path.Combine(ServiceRegistry.Folder, serviceName + ".out");
            ProcessStartInfo start = new ProcessStartInfo("/bin/sh", "-c 'exec mono \"$0\" </dev/null >>\"$1\" 2>&1' \""
                + File.ReadAllText(programFile).Trim() + "\" \"" + outFile + "\"");
            start.UseShellExecute = false;
            Process.Start(start);
        }

        public void Stop()
        {
            ServiceRegistry.Send(serviceName, "stop");
        }

        public void ExecuteCommand(int command)
        {
            ServiceRegistry.Send(serviceName, command.ToString());
        }

        public void Dispose()
        {
        }
    }

    public class ServiceBase : Component
    {
        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnCustomCommand(int command)
        {
        }

        /// <summary>
        /// Runs the service until it is stopped.
        /// </summary>
        public static void Run(ServiceBase service)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string[] commandLine = Environment.GetCommandLineArgs();
            string[] args = new string[commandLine.Length - 1];
            Array.Copy(commandLine, 1, args, 0, args.Length);
            service.OnStart(args);
            string runFile = ServiceRegistry.RunFile(service.ServiceName);
            File.WriteAllText(runFile, Process.GetCurrentProcess().Id + " " + ((IPEndPoint)listener.LocalEndpoint).Port);
            bool running = true;
            while (running)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    string command = new StreamReader(stream).ReadLine();
                    int customCommand;
                    if ("stop".Equals(command))
                    {
                        service.OnStop();
                        File.Delete(runFile);
                        running = false;
                    }
                    else if (int.TryParse(command, out customCommand))
                    {
                        service.OnCustomCommand(customCommand);
                    }
                    StreamWriter writer = new StreamWriter(stream);
                    writer.WriteLine("done");
                    writer.Flush();
                }
            }
            listener.Stop();
        }
    }
}
