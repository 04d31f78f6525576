/*
 * Declares view-model enums for firmware workflow steps and task status levels.
 */
using System.Windows;

namespace NORSAVEX.ViewModel
{
    public enum FirmwareAction
    {
        Init,
        PackagedVersion,
        InstalledVersion,
        Install,
        Finalize
    }
    public enum TaskStatus
    {
        Normal,
        Warming,
        Error
    }
}
