/*
 * Wraps a .NET plug-in library in a control that forwards each interface call to the plug-in by
 * name. TryCreateInstance gets a loader for the path chosen for this process from LibraryManager.
 * It then takes the first public concrete class that has the probe method and wraps it in one
 * ManagedControl, which serves both interfaces. The probe is TurnOnFirmware with no arguments, or
 * Install with one bool.
 */
using System;
using System.ComponentModel.Composition;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// Builds controls from .NET plug-ins, whose methods are called by name.
    /// </summary>
    [Export(typeof(IFirmwareControlBuilder))]
    public class ManagedFirmwareControlBuilder : IFirmwareControlBuilder
    {
        public bool IsManaged => true;

        public bool TryCreate(PlatformPath rawData, out ITurnOnControl control, out Exception exception)
        {
            // Matching TurnOnFirmware with no arguments is the only check on the class; its other
            // methods are looked up only when they are called.
            control = TryCreateInstance(rawData, nameof(ITurnOnControl.TurnOnFirmware), new object[0], out exception);
            return control != null;
        }

        public bool TryCreate(PlatformPath rawData, out IFirmwareControl control, out Exception exception)
        {
            // Install is not run here; the true only supplies the argument type to match. The
            // class found must also answer the other IFirmwareControl calls by name.
            control = TryCreateInstance(rawData, nameof(IFirmwareControl.Install), new object[] { true }, out exception);
            return control != null;
        }

        private static ManagedControl TryCreateInstance(PlatformPath rawData, string methodName, object[] paramters, out Exception exception)
        {
            object instance = null;
            // The && stops early, so no class is searched when the loader fails. Either failure
            // gives null. The exception comes from TryCreateLoader alone.
            return LibraryManager.Current.TryCreateLoader(rawData.ToPath(), out LibLoader loader, out exception)
                && loader.TryCreateInstance(methodName, paramters, out instance)
                ? new ManagedControl(instance)
                : null;
        }

        /// <summary>
        /// Calls the plug-in's methods of the same names and reads their results through the
        /// plug-in SDK.
        /// </summary>
        private class ManagedControl : IFirmwareControl, ITurnOnControl
        {
            private readonly object _instance;

            public ManagedControl(object instance)
            {
                _instance = instance;
            }

            public bool InitializeDevice()
            {
                // Anything but a boxed true, null included, reads as false; the same rule holds
                // for FinalizeDevice and TurnOnFirmware.
                return Invoke(nameof(InitializeDevice)) is bool result && result;
            }

            public bool FinalizeDevice()
            {
                return Invoke(nameof(FinalizeDevice)) is bool result && result;
            }

            public bool TurnOnFirmware()
            {
                return Invoke(nameof(TurnOnFirmware)) is bool result && result;
            }

            public FirmwareResult GetPackagedFirmwareInfo(Version version)
            {
                return ToResult(Invoke(nameof(GetPackagedFirmwareInfo), version));
            }

            public FirmwareResult GetInstalledFirmwareInfo()
            {
                return ToResult(Invoke(nameof(GetInstalledFirmwareInfo)));
            }

            public FirmwareResult Install(bool forceUpdate)
            {
                return ToResult(Invoke(nameof(Install), forceUpdate));
            }

            private object Invoke(string methodName, params object[] paramters)
            {
                // TryInvoke's own success flag is dropped, so callers see only the result object.
                _instance.GetType().TryInvoke(_instance, methodName, paramters, out object result);
                return result;
            }

            private static FirmwareResult ToResult(object info)
            {
                // Gives FirmwareResult.Empty when the result cannot be read.
                HPInstallFramework.Current.TryConverterFrom(info, out FirmwareResult result);
                // A result that cannot be converted arrives as FirmwareResult.Empty, whose Result
                // is HPFI_RESULT_FAILED. Callers therefore see a failure rather than null.
                return result;
            }
        }
    }
}
