using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// 提供動態函式庫載入服務
    /// </summary>
    public class LibraryManager : IDisposable
    {
        /// <summary>
        /// 無修飾字詞的(建構式)靜態實體，此為 Thread Safe
        /// </summary>
        private static readonly LibraryManager Instance = new LibraryManager();
        /// <summary>
        /// 回傳靜態實體
        /// </summary>
        public static LibraryManager Current
        {
            get { return Instance; }
        }
        private string[] _referenceFiles;
        /// <summary>
        /// 儲存含有 C# 實作的 .Net Assembly 清單
        /// </summary>
        private readonly ConcurrentDictionary<string, Assembly> _assemblyDic = new ConcurrentDictionary<string, Assembly>();
        /// <summary>
        /// 儲存含有 非託管 實作的 Dll 清單
        /// </summary>
        private readonly ConcurrentDictionary<string, UnmanagedLibEntity> _unmanagedLibDic = new ConcurrentDictionary<string, UnmanagedLibEntity>();
        /// <summary>
        /// 私有的建構式
        /// </summary>
        private LibraryManager()
        {
            InitCSharp();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void InitCSharp()
        {
            // The file list is captured once at startup; dlls added later are not resolvable.
            _referenceFiles = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll", SearchOption.AllDirectories);
            // Never unsubscribed, so the handler lives for the process.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            /* 
             * 1. https://msdn.microsoft.com/zh-tw/library/system.reflection.assemblyname(v=vs.110).aspx
             * 2. http://stackoverflow.com/questions/145851/missingmethodexception-on-application-startup-occurring-in-signed-net-assembly
             */
            string name = new AssemblyName(args.Name).Name + ".dll";
            // Matches by file name only, ignoring version and culture. The first match wins when
            // several subdirectories hold the same name.
            string result = _referenceFiles.FirstOrDefault(x => Path.GetFileName(x) == name);
            if(result != null)
            {
                return Assembly.LoadFrom(result);
            }
            // Null lets the runtime go on with its own fallback or its FileNotFoundException.
            return null;
        }

        #region 動態函式庫的載入方法
        /// <summary>
        /// (私有)載入含非託管實作的 Dll
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private bool LoadUnmanagedLibrary(string path, out UnmanagedLibEntity libEntity, out Exception exception)
        {
            bool result = false;
            libEntity = null;
            exception = null;
            try
            {
                //由於只有DLL有LoadLibrary,所以是處理DLL
                if(!_unmanagedLibDic.ContainsKey(path))
                {
                    var libPtr = UnmanagedLibHelper.LoadLibrary(path);
                    if(libPtr != IntPtr.Zero)
                    {
                        var entity = new UnmanagedLibEntity(libPtr, path);
                        // If another thread added the same path first, the new handle is released and
                        // the one added is returned.
                        if(!_unmanagedLibDic.TryAdd(path, entity))
                        {
                            entity.Dispose();
                        }
                        libEntity = _unmanagedLibDic[path];
                        result = true;
                    }
                    else
                    {
                        // Requires SetLastError on the import so the Win32 code is still valid
                        // here.
                        LoggerHost.Current.Logger.Error($"Fail to LoadLibrary, error code: {Marshal.GetLastWin32Error()}, path:{path}");
                    }
                }
                else
                {
                    libEntity = _unmanagedLibDic[path];
                    result = true;
                }
            }
            catch(Exception ex)
            {
                exception = ex;
            }
            return result;
        }
        /// <summary>
        /// (私有)載入含託管實作的 Dll
        /// </summary>
        /// <param name="path">Dll 的路徑</param>
        /// <param name="assembly">成功時則為 <see cref="Assembly"/></param>
        /// <param name="exception">失敗時通常有 <see cref="System.IO.FileNotFoundException"/></param>
        private bool LoadLibrary(string path, out Assembly assembly, out Exception exception)
        {
            bool result = false;
            assembly = null;
            exception = null;
            try
            {
                if(!_assemblyDic.ContainsKey(path)) // 如果字典裡沒有此Dll
                {
                    // Cached by path so repeat requests return the same Assembly without loading
                    // it again.
                    assembly = Assembly.LoadFrom(path);
                    if(assembly != null)
                    {
                        // A lost race is ignored; the assembly just loaded is still returned.
                        _assemblyDic.TryAdd(path, assembly);
                        result = true;
                    }
                    else
                    {
                        LoggerHost.Current.Logger.Error("Fail to LoadLibrary");
                    }
                }
                else
                {
                    assembly = _assemblyDic[path];
                    result = true;
                }
            }
            catch(Exception ex)
            {
                exception = ex;
            }
            return result;
        }
        #endregion

        #region 動態函式庫的建構方法(工廠)
        /// <summary>
        /// 對路徑為 relativepath 的指定 .dll 檔建構一個可以提供 LibTurnOnFirmware_X86 || LibTurnOnFirmware_X64 的「非託管」函式庫載入器
        /// </summary>
        /// <param name="relativepath">相對路徑的指定 .dll 檔名稱</param>
        /// <param name="loader">建構完成時為 LibTurnOnFirmware_X86 || LibTurnOnFirmware_X64</param>
        /// <param name="exception">
        /// 失敗時的包含的錯誤碼<br />
        /// 1. = null 只找到 Dll 名稱，但他找不到是函式庫是 x86 還是 x64<br />
        /// 2. <see cref="Exception"/> 可能會有 FileNotFound 或是 DllNotFound
        /// </param>
        public bool TryCreateLoader(string relativepath, out UnmanagedLibLoader loader, out Exception exception)
        {
            exception = null;
            // Resolution fails without an exception when the path cannot be made full, so
            // exception may be null on false.
            if(relativepath.TryGetFullPath(out string fullpath) && // 找檔案位置
                LoadUnmanagedLibrary(fullpath, out UnmanagedLibEntity libEntity, out exception))
            {
                loader = new UnmanagedLibLoader(libEntity);
                return true;
            }
            else
            {
                loader = null;
                return false;
            }
        }
        /// <summary>
        /// 對路徑為 relativepath 的指定 .dll 檔建構一個可以提供一個或多個 C# 類別的「託管」函式庫載入器
        /// </summary>
        /// <param name="relativepath">相對路徑的指定 .dll 檔名稱</param>
        public bool TryCreateLoader(string relativepath, out LibLoader loader, out Exception exception)
        {
            exception = null;
            if(relativepath.TryGetFullPath(out string fullpath) && // 找檔案位置
                LoadLibrary(fullpath, out Assembly assembly, out exception)) // 找類別
            {
                loader = new LibLoader(assembly);
                return true;
            }
            else
            {
                loader = null;
                return false;
            }
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// 釋放托管資源，與釋放非托管資源
        /// 1. 所有打開的函式的非托管控制代碼(handle)進行釋放
        /// 2. 將字典的內容清掉(並不是必要的)
        /// </summary>
        public void Dispose()
        {
            // Frees every cached native handle; loaders created earlier must not be used
            // afterwards. Managed assemblies cannot be unloaded and stay cached.
            foreach(var item in _unmanagedLibDic.Values)
            {
                item.Dispose();
            }
            _unmanagedLibDic.Clear();
        }
        #endregion
    }
}
