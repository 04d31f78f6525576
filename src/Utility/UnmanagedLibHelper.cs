using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// 提供非託管函式庫服務
    /// </summary>
    public static class UnmanagedLibHelper
    {
        /// <summary>
        /// 載入指定 Dll
        /// </summary>
        /// <param name="path">Dll 路徑</param>
        /// <returns>
        /// 如果成功載入<br />
        /// IntPtr :       Dll 的記憶體位置(類別 IntPtr 是 int 的一個別名)<br />
        /// IntPtr.Zero :  表示空的 IntPtr<br />
        /// IntPtr.Size :  判斷作業平台是 (4)X86 或是 (8)X64<br />
        /// <br />
        /// 如果沒成功載入<br />
        /// eg. System.BadImageFormatException: 在您嘗試載入為 x64 Process 時出現，而目標 module (MyDll.dll)是 x86 的<br />
        /// eg. System.DllNotFoundException:    指定路徑中找不到函式庫(MyDll.dll)
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]    //DllImport是將非託管dll指定給託管的c#來讀取
        public static extern IntPtr LoadLibrary(string path);
        /// <summary>
        /// 將指定 Dll 中,所有 Exports 進行搜尋
        /// </summary>
        /// <param name="lib">呼叫 LoadLibrary 獲得的回傳值(指標)</param>
        /// <param name="funcName">想要搜尋的函式名稱</param>
        /// <returns>
        /// 如果有找到指定函式<br />
        /// IntPtr: 指定函式的記憶體位置<br />
        /// IntPtr.Zero:回傳零代表沒有找到函式了
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]    //DllImport是將非託管dll指定給託管的c#來讀取
        public static extern IntPtr GetProcAddress(IntPtr lib, String funcName);
        /// <summary>
        /// 回傳此函式是否執行成功
        /// </summary>
        /// <param name="lib"></param>
        /// <returns>
        /// 情形1.如果Dll的記憶體位置是有效的，要釋放該記憶體中的所有 exports 所使用的記憶體<br />
        /// 情形2.如果Dll的記憶體位置是非有效的，會印出 System.ArgumentException: 代碼控制代碼無效
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]    //DllImport是將非託管dll指定給託管的c#來讀取
        public static extern bool FreeLibrary(IntPtr lib);
        /// <summary>
        /// 取得指定的標準裝置(標準輸入、標準輸出或標準錯誤)的控制代碼。這個函式也適用於控制台。
        /// </summary>
        /// <param name="nStdHandle">需返回句柄的裝置。</param>
        /// <returns>
        /// 成功之後會返回指定裝置的控制代碼<br />
        /// 如果出現異常情況: 當函式執行出現異常時，函式返回INVALID_HANDLE_VALUE
        /// </returns>
        /// <see cref="https://msdn.microsoft.com/en-us/library/windows/desktop/ms683231(v=vs.85).aspx"/>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetStdHandle(Int32 nStdHandle);


        /// <summary>
        /// Window handle, wParam, lParam and the result are pointer-sized, as in a 64-bit process.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hwnd, Int32 MSG, IntPtr wParam, IntPtr lParam);

        #region X64
        /// <summary>
        /// Builds the 64-bit firmware info struct with cbSize set for the requested interface
        /// version.
        /// </summary>
        public static HPFI_FIRMWARE_INFO_X64 CreateInstance(int interfaceVersion, bool forceInstall = false, Version version = null)
        {
            var result = new HPFI_FIRMWARE_INFO_X64();
            // cbSize lets the native side tell which struct layout the caller uses.
            result.cbSize = (UInt64)Marshal.SizeOf(typeof(HPFI_FIRMWARE_INFO_X64));

            switch(interfaceVersion)
            {
                case 1:
                    // Interface version 1 reports a size 4 bytes smaller and leaves bForceInstall
                    // unset, so bForceInstall must stay the field that the shorter size leaves
                    // off.
                    result.cbSize -= (UInt64)Marshal.SizeOf(typeof(Int32));
                    break;
                default:
                    result.bForceInstall = Convert.ToInt32(forceInstall);
                    break;
            }
            if(version != null)
            {
                result.version = version.ToFWVersion();
            }
            // Strings are set to empty so none is marshalled as null.
            result.szErrMsg = string.Empty;
            result.szName = string.Empty;
            return result;
        }
        #endregion

        #region X86
        /// <summary>
        /// 32-bit counterpart of CreateInstance; the two must stay in step.
        /// </summary>
        public static HPFI_FIRMWARE_INFO_X86 CreateInstanceX86(int interfaceVersion, bool forceInstall = false, Version version = null)
        {
            var result = new HPFI_FIRMWARE_INFO_X86();
            result.cbSize = (uint)Marshal.SizeOf(typeof(HPFI_FIRMWARE_INFO_X86));
            switch(interfaceVersion)
            {
                case 1:
                    // Same 4-byte reduction for interface version 1.
                    result.cbSize -= (UInt32)Marshal.SizeOf(typeof(Int32));
                    break;
                default:
                    result.bForceInstall = Convert.ToInt32(forceInstall);
                    break;
            }
            if(version != null)
            {
                result.version = version.ToFWVersion();
            }
            result.szErrMsg = string.Empty;
            result.szName = string.Empty;
            return result;
        }
        #endregion




        public static string TrimPlatformSuffix(this Type type)
        {
            // Removes only a trailing "_X64" or "_X86". Example: "HPFI_FIRMWARE_INFO_X86" becomes
            // "HPFI_FIRMWARE_INFO".
            return Regex.Replace(type.Name, "_X(64|86){1}$", string.Empty);
        }
    }
}
