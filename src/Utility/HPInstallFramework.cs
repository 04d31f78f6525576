/*
 * Loads the assembly named by TargetAssemblyName, found anywhere under the application base
 * directory, and resolves three of its types by name through reflection when the single instance
 * is built. IsValid becomes true only if the file was found and all three types resolved.
 * TryConverterFrom then reads a firmware info object's properties by name and rebuilds them as a
 * FirmwareResult, converting the nested version object into an FWVersion along the way.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// 提供韌體安裝服務
    /// </summary>
    public class HPInstallFramework
    {
        private const string TargetAssemblyName = "IXVEVO.FirmwareInstall.dll";
        private const string FirmwareInfoTypeName = @"IXVEVO.FirmwareInfo";
        private const string FirmwareVersionTypeName = @"IXVEVO.FirmwareVersion";
        private const string HPResultTypeName = @"IXVEVO.HPFI_RESULT";

        private static HPInstallFramework _instance = new HPInstallFramework();


        public static HPInstallFramework Current
        {
            get { return _instance; }
        }
        public bool IsValid { get; private set; }

        private Assembly _targetAssembly;
        private Type _firmwareInfoType;
        private Type _firmwareVersionType;
        private Type _hpResultType;

        private HPInstallFramework()
        {
            Init();
        }

        private void Init()
        {
            // Only the first match from the recursive search is loaded; if no file is found,
            // IsValid stays false and every conversion fails.
            var targetAssemblyPath = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, TargetAssemblyName, SearchOption.AllDirectories).FirstOrDefault();
            if(string.IsNullOrEmpty(targetAssemblyPath))
            {
                return;
            }

            // LoadFile loads the assembly from this exact path.
            _targetAssembly = Assembly.LoadFile(targetAssemblyPath);
            if(_targetAssembly is null)
                return;

            _firmwareInfoType = _targetAssembly.GetType(FirmwareInfoTypeName);
            _firmwareVersionType = _targetAssembly.GetType(FirmwareVersionTypeName);
            _hpResultType = _targetAssembly.GetType(HPResultTypeName);

            if(_firmwareInfoType == null || _firmwareVersionType == null || _hpResultType == null)
                return;
            IsValid = true;
        }

        #region 方法
        public bool TryConverterFrom(object instance, out FirmwareResult result)
        {
            // Each read runs only if the one before it succeeded, so any missing property stops
            // the chain; the Result value must also map to HPFI_RESULT and the Version value must
            // convert to an FWVersion.
            if(IsValid &&
                _firmwareInfoType.TryGetValue(instance, nameof(FirmwareResult.Name), out string name) &&
                _firmwareInfoType.TryGetValue(instance, nameof(FirmwareResult.Result), out object resultValue) &&
                resultValue.TryGetEnumValue(out HPFI_RESULT resultCode) &&
                _firmwareInfoType.TryGetValue(instance, nameof(FirmwareResult.Version), out object versionValue) &&
                TryConverterFrom(versionValue, out FWVersion version) &&
                _firmwareInfoType.TryGetValue(instance, nameof(FirmwareResult.Date), out DateTime date) &&
                _firmwareInfoType.TryGetValue(instance, nameof(FirmwareResult.ErrorMsg), out string error)
                )
            {
                result = new FirmwareResult(name, resultCode, version, date, error);
                return true;
            }
            else
            {
                // On failure, callers get FirmwareResult.Empty rather than null.
                result = FirmwareResult.Empty;
                return false;
            }
        }
        private bool TryConverterFrom(object instance, out FWVersion version)
        {
            if(_firmwareVersionType.TryGetValue(instance, nameof(FWVersion.VersionValue.Major), out int major) &&
                _firmwareVersionType.TryGetValue(instance, nameof(FWVersion.VersionValue.Minor), out int minor) &&
                _firmwareVersionType.TryGetValue(instance, nameof(FWVersion.VersionValue.Build), out int build) &&
                _firmwareVersionType.TryGetValue(instance, nameof(FWVersion.VersionValue.Revision), out int revision) &&
                _firmwareVersionType.TryGetValue(instance, "Optional", out int optional)
                )
            {
                version = new FWVersion(new Version(major, minor, build, revision), optional);
                return true;
            }
            else
            {
                // Unlike the public overload, a failure here yields null.
                version = null;
                return false;
            }
        }
        #endregion
    }
}
