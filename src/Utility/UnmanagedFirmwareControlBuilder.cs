/*
 * Wraps native libraries in controls that call exports looked up by the name of each delegate
 * type. Create gets an UnmanagedLibLoader for the library chosen for this process from
 * LibraryManager and passes it to a control's constructor. When a constructor binds a missing
 * export, GetFunction throws EntryPointNotFoundException. Create catches it and returns a null
 * control together with that exception. The firmware control reads the interface version once,
 * then on each call fills the info struct for the process's bitness. The hub and USB controls map
 * the library's codes to ReturnTyp with ToValue.
 */
using System;
using System.ComponentModel.Composition;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// Builds controls from native libraries, calling the exports named after their delegate
    /// types.
    /// </summary>
    [Export(typeof(IFirmwareControlBuilder))]
    public class UnmanagedFirmwareControlBuilder : IFirmwareControlBuilder
    {
        public bool IsManaged => false;

        public bool TryCreate(PlatformPath rawData, out ITurnOnControl control, out Exception exception)
        {
            control = Create(rawData, loader => new UnmanagedTurnOnControl(loader), out exception);
            return control != null;
        }

        public bool TryCreate(PlatformPath rawData, out IFirmwareControl control, out Exception exception)
        {
            control = Create(rawData, loader => new UnmanagedFirmwareControl(loader), out exception);
            return control != null;
        }

        /// <summary>
        /// The hub and USB overloads are not members of IFirmwareControlBuilder. Only code that
        /// holds this concrete type can reach them.
        /// </summary>
        public bool TryCreate(PlatformPath rawData, out IHubControl control, out Exception exception)
        {
            control = Create(rawData, loader => new UnmanagedHubControl(loader), out exception);
            return control != null;
        }

        public bool TryCreate(PlatformPath rawData, out USBLibControl control, out Exception exception)
        {
            control = Create(rawData, loader => new USBLibControl(loader), out exception);
            return control != null;
        }

        /// <summary>
        /// Null when the library does not load or lacks an export the control needs.
        /// </summary>
        private static T Create<T>(PlatformPath rawData, Func<UnmanagedLibLoader, T> create, out Exception exception) where T : class
        {
            try
            {
                // An exception thrown by the loader or by a control's constructor ends as a null
                // control. When TryCreateLoader fails on its own, its exception is passed out
                // unchanged.
                return LibraryManager.Current.TryCreateLoader(rawData.ToPath(), out UnmanagedLibLoader loader, out exception)
                    ? create(loader)
                    : null;
            }
            catch (Exception ex)
            {
                exception = ex;
                return null;
            }
        }

        private class UnmanagedTurnOnControl : ITurnOnControl
        {
            private delegate bool LibTurnOnFirmware();

            private readonly LibTurnOnFirmware _turnOn;

            public UnmanagedTurnOnControl(UnmanagedLibLoader loader)
            {
                // LibTurnOnFirmware has no _X64 or _X86 suffix, so the export is named exactly as
                // the delegate. Binding it in the constructor makes Create fail for a library
                // without it.
                _turnOn = loader.GetFunction<LibTurnOnFirmware>();
            }

            public bool TurnOnFirmware()
            {
                return _turnOn();
            }
        }

        /// <summary>
        /// A native firmware plug-in: each call fills the info struct of the process's bitness.
        /// </summary>
        private class UnmanagedFirmwareControl : IFirmwareControl
        {
            /// <summary>
            /// The name of each delegate, less _X64 or _X86, is the export it binds. Both struct
            /// variants of a call reach one export: HPFI_InstallFirmware_X64 and
            /// HPFI_InstallFirmware_X86 both look up HPFI_InstallFirmware.
            /// </summary>
            private delegate int HPFI_GetInterfaceVersion();
            private delegate HPFI_RESULT HPFI_InitializeDevice();
            private delegate HPFI_RESULT HPFI_FinalizeDevice();
            private delegate HPFI_RESULT HPFI_GetPackagedFirmwareInfo_X64(ref HPFI_FIRMWARE_INFO_X64 info);
            private delegate HPFI_RESULT HPFI_GetPackagedFirmwareInfo_X86(ref HPFI_FIRMWARE_INFO_X86 info);
            private delegate HPFI_RESULT HPFI_GetInstalledFirmwareInfo_X64(ref HPFI_FIRMWARE_INFO_X64 info);
            private delegate HPFI_RESULT HPFI_GetInstalledFirmwareInfo_X86(ref HPFI_FIRMWARE_INFO_X86 info);
            private delegate HPFI_RESULT HPFI_InstallFirmware_X64(ref HPFI_FIRMWARE_INFO_X64 info);
            private delegate HPFI_RESULT HPFI_InstallFirmware_X86(ref HPFI_FIRMWARE_INFO_X86 info);

            private readonly UnmanagedLibLoader _loader;
            private readonly int _interfaceVersion;

            public UnmanagedFirmwareControl(UnmanagedLibLoader loader)
            {
                _loader = loader;
                // Only this export is checked and called at build time. The others are looked up
                // again on each call, so a missing one throws EntryPointNotFoundException from
                // that call, outside the catch in Create.
                _interfaceVersion = loader.GetFunction<HPFI_GetInterfaceVersion>()();
            }

            public bool InitializeDevice()
            {
                return _loader.GetFunction<HPFI_InitializeDevice>()() == HPFI_RESULT.HPFI_RESULT_SUCCESS;
            }

            public bool FinalizeDevice()
            {
                return _loader.GetFunction<HPFI_FinalizeDevice>()() == HPFI_RESULT.HPFI_RESULT_SUCCESS;
            }

            public FirmwareResult GetPackagedFirmwareInfo(Version version)
            {
                // The bitness picks the struct. cbSize is 64-bit in one layout and 32-bit in the
                // other, and the layout must match what a plug-in of that bitness reads.
                if (AssemblyExtension.Is64BitProcess)
                {
                    // The second argument is the force flag, in the same place Install passes
                    // forceUpdate. It is false for a query, and the version expected by the
                    // firmware list goes into the struct.
                    var info = UnmanagedLibHelper.CreateInstance(_interfaceVersion, false, version);
                    return ToResult(_loader.GetFunction<HPFI_GetPackagedFirmwareInfo_X64>()(ref info), info.szName, info.version, info.szErrMsg);
                }
                var infoX86 = UnmanagedLibHelper.CreateInstanceX86(_interfaceVersion, false, version);
                return ToResult(_loader.GetFunction<HPFI_GetPackagedFirmwareInfo_X86>()(ref infoX86), infoX86.szName, infoX86.version, infoX86.szErrMsg);
            }

            public FirmwareResult GetInstalledFirmwareInfo()
            {
                if (AssemblyExtension.Is64BitProcess)
                {
                    var info = UnmanagedLibHelper.CreateInstance(_interfaceVersion);
                    return ToResult(_loader.GetFunction<HPFI_GetInstalledFirmwareInfo_X64>()(ref info), info.szName, info.version, info.szErrMsg);
                }
                var infoX86 = UnmanagedLibHelper.CreateInstanceX86(_interfaceVersion);
                return ToResult(_loader.GetFunction<HPFI_GetInstalledFirmwareInfo_X86>()(ref infoX86), infoX86.szName, infoX86.version, infoX86.szErrMsg);
            }

            public FirmwareResult Install(bool forceUpdate)
            {
                if (AssemblyExtension.Is64BitProcess)
                {
                    var info = UnmanagedLibHelper.CreateInstance(_interfaceVersion, forceUpdate);
                    return ToResult(_loader.GetFunction<HPFI_InstallFirmware_X64>()(ref info), info.szName, info.version, info.szErrMsg);
                }
                var infoX86 = UnmanagedLibHelper.CreateInstanceX86(_interfaceVersion, forceUpdate);
                return ToResult(_loader.GetFunction<HPFI_InstallFirmware_X86>()(ref infoX86), infoX86.szName, infoX86.version, infoX86.szErrMsg);
            }

            /// <summary>
            /// The result code is kept as returned, and the struct's version is read even after a
            /// failure. Result and FWVersion.IsVaild tell those cases apart. Native calls give no
            /// date, so Date stays at its default.
            /// </summary>
            private static FirmwareResult ToResult(HPFI_RESULT result, string name, HPFI_FIRMWARE_VERSION version, string errorMsg)
            {
                var value = new Version(version.major, version.minor, version.build, version.revision);
                return new FirmwareResult(name, result, new FWVersion(value), default(DateTime), errorMsg);
            }
        }

        /// <summary>
        /// The native hub library; each export returns 0 on success.
        /// </summary>
        private class UnmanagedHubControl : IHubControl
        {
            /// <summary>
            /// Each export returns an int code that ToValue maps to ReturnTyp; the library writes
            /// the out parameters.
            /// </summary>
            private delegate int HUB_Connect(int vendorId, int productId);
            private delegate int HUB_GetCombinationID(out int combinationId);
            private delegate int HUB_GetPackageVersion(out HPFI_FIRMWARE_VERSION version);
            private delegate int HUB_SetPackageVersion(HPFI_FIRMWARE_VERSION version);
            private delegate int HUB_Disconnect();

            private readonly UnmanagedLibLoader _loader;

            public UnmanagedHubControl(UnmanagedLibLoader loader)
            {
                _loader = loader;
                // The bound delegate is thrown away. The call only makes Create return null for a
                // library that has no HUB_Connect export.
                loader.GetFunction<HUB_Connect>();
            }

            public ReturnTyp Connect(int vendorId, int productId)
            {
                return _loader.GetFunction<HUB_Connect>()(vendorId, productId).ToValue();
            }

            public ReturnTyp GetCombinationID(out int combinationId)
            {
                return _loader.GetFunction<HUB_GetCombinationID>()(out combinationId).ToValue();
            }

            public ReturnTyp GetPackageVersion(out Version version)
            {
                var result = _loader.GetFunction<HUB_GetPackageVersion>()(out HPFI_FIRMWARE_VERSION value).ToValue();
                // The version is built only on Success. Any other code gives null, even if the
                // library wrote numbers into the struct.
                version = result == ReturnTyp.Success ? new Version(value.major, value.minor, value.build, value.revision) : null;
                return result;
            }

            public ReturnTyp SetPackageVersion(Version version)
            {
                // The struct is passed by value, so the library gets a copy and cannot change the
                // caller's version.
                return _loader.GetFunction<HUB_SetPackageVersion>()(version.ToFWVersion()).ToValue();
            }

            public ReturnTyp Disconnect()
            {
                return _loader.GetFunction<HUB_Disconnect>()().ToValue();
            }
        }
    }
}
