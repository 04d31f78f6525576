/*
 * Declares firmware-update enums: UpdateState grades device firmware against a package (current,
 * older, newer) or flags a not-ready device or a bad file, and UpdateCapacityExitCode names the
 * update tool's result codes.
 */
using NORSAVEX.Utility;

namespace NORSAVEX.Model
{
    /// <summary>
    /// 韌體更新狀態
    /// </summary>
    public enum UpdateState
    {
        /// <summary>
        /// 已經是最新韌體
        /// </summary>
        UPTODATE,

        /// <summary>
        /// 需要更新韌體
        /// </summary>
        OUTOFDATE,

        /// <summary>
        /// 韌體版本較新
        /// </summary>
        NEWER,

        /// <summary>
        /// 裝置尚未就緒
        /// </summary>
        DEVICENOTREADY,

        /// <summary>
        /// 韌體檔案錯誤
        /// </summary>
        FILEERROR
    }
    /// <summary>
    /// 韌體更新工具執行結果
    /// </summary>
    public enum UpdateCapacityExitCode
    {
        /// <summary>
        /// Values are explicit so an integer result casts straight to a name; -3 and codes beyond
        /// these stay unnamed after a cast.
        /// </summary>
        ERROR_LOG_INIT_FAILED = -4,
        ERROR_NO_MATCH_DEVICE_LIB = -2,
        UNKNOWN = -1,
        ERROR_SUCCESS = 0,
        ERROR_FAILED = 101,
        ERROR_WRONG_XML_PACKAGE = 102,
        ERROR_WRONG_DLL_PACKAGE = 103,
        ERROR_CANNOT_CONNECT_DEVICE = 104,
        OUTOFDATE_PACKAGE = 105,
        ERROR_TOOL_ALREADY_RUNNING = 106,
        ERROR_CANNOT_DETECT_DEVICE = 107,
        ERROR_FORCE_NOT_MATCH_CONFIG = 108,
        ERROR_NO_FW = 109,
        ERROR_INVALID_PARAMENTERS = 110,
    }

}
