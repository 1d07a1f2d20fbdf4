/*
 * Turns debug logging on or off for one module. Logging is either fixed on from construction or
 * driven by two flag files in the debug folder: one named after the assembly and a shared
 * all.debug. Start reads the driver version from the assembly, then creates and starts both file
 * watchers. Each change re-evaluates the three sources; when the combined state flips, it prints a
 * console notice, starts the logger if turning on and raises onChanged. Dispose stops the watchers
 * and the logger.
 */
using System;
using System.Reflection;
using SOLNOTEC.Support;
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
    public class SOLNOTECDebugSwitch : IDisposable
    {
        public Action<bool> onChanged;

        public Action<string, Exception> onException;

        public Action<string> onConsole;

        private SOLNOTECLogger logger = new SOLNOTECLogger();

        private bool on;

        private string version = "x.x.x";

        private Assembly assembly;

        private string module;

        private bool atStart;

        private SOLNOTECFileFlag ownFlag;

        private SOLNOTECFileFlag allFlag;

        /// <summary>
        /// With atStart true, logging begins here and stays on, since ProcessFlags ORs atStart in.
        /// Start must still be called for the flag files to be watched.
        /// </summary>
        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
        {
            this.assembly = assembly;
            this.module = module;
            this.atStart = atStart;
            SetOn(atStart);
            if (isOn)
            {
                StartLogging();
            }
        }

        public SOLNOTECLogger Logger
        {
            get
            {
                return logger;
            }
        }

        private void SetLogger(SOLNOTECLogger value)
        {
            logger = value;
        }

        public bool isOn
        {
            get
            {
                return on;
            }
        }

        private void SetOn(bool value)
        {
            on = value;
        }

        public string driverVersion
        {
            get
            {
                return version;
            }
        }

        private void SetDriverVersion(string value)
        {
            version = value;
        }

        public void Dispose()
        {
            onConsole?.Invoke("Dispose");
            ownFlag?.Dispose();
            allFlag?.Dispose();
            Logger?.Stop();
        }

        public void Start()
        {
            string name = assembly.GetName().Name;
            SetDriverVersion(SOLNOTECLicenseFiles.driverVersion(assembly));
            // An assembly without a readable version keeps the x.x.x placeholder in console
            // messages.
            if (driverVersion == string.Empty)
            {
                SetDriverVersion("x.x.x");
            }
            onConsole?.Invoke("debug switch: " + name);
            if (atStart)
            {
                CrestronConsole.PrintLine(module + " " + driverVersion + " ready");
            }
            ownFlag = new SOLNOTECFileFlag("/user/Data/ThirdParty/SOLNOTEC/debug", name);
            allFlag = new SOLNOTECFileFlag("/user/Data/ThirdParty/SOLNOTEC/debug", "all.debug");
            foreach (SOLNOTECFileFlag fileFlag in new SOLNOTECFileFlag[]
            {
                ownFlag,
                    allFlag
            })
            {
                fileFlag.onException = OnFlagException;
                fileFlag.onChanged = OnFlagChanged;
                fileFlag.Start();
            }
        }

        public void Log(string message)
        {
            Logger.Log(message);
        }

        private void ProcessFlags()
        {
            onConsole?.Invoke("ProcessFlags");
            // Logging is on if any source says so. For example, removing the module's own flag
            // while all.debug exists keeps logging on and prints nothing.
            bool debugging = atStart || (ownFlag?.isSet ?? false) || (allFlag?.isSet ?? false);
            if (debugging != isOn)
            {
                CrestronConsole.PrintLine(module + " " + driverVersion + " debug logging " + (debugging ? "ON" : "OFF"));
                SetOn(debugging);
                // Turning off only updates the state and raises onChanged. The logger keeps
                // running until Dispose stops it.
                if (debugging)
                {
                    StartLogging();
                }
                onChanged?.Invoke(debugging);
            }
        }

        private void StartLogging()
        {
            Logger.Start();
            // An existing displayMessage is kept, so a repeated start does not replace a handler
            // set elsewhere.
            if (Logger.displayMessage == null)
            {
                Logger.displayMessage = DisplayMessage;
            }
        }

        private void OnFlagException(string message, Exception ex)
        {
            onException?.Invoke(message, ex);
        }

        private void OnFlagChanged(bool value)
        {
            ProcessFlags();
        }

        private void DisplayMessage(string message)
        {
            CrestronConsole.PrintLine(module + " " + message);
        }
    }
}
