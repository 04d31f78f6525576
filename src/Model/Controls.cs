using System;

using NORSAVEX.Utility;

namespace NORSAVEX.Model
{
    /// <summary>
    /// A firmware component's plug-in.
    /// </summary>
    public interface IFirmwareControl
    {
        bool InitializeDevice();

        bool FinalizeDevice();

        /// <param name="version">The version the firmware list expects in the package.</param>
        FirmwareResult GetPackagedFirmwareInfo(Version version);

        FirmwareResult GetInstalledFirmwareInfo();

        FirmwareResult Install(bool forceUpdate);
    }

    /// <summary>
    /// Turns the firmware components behind the hub on.
    /// </summary>
    public interface ITurnOnControl
    {
        bool TurnOnFirmware();
    }

    /// <summary>
    /// The hub library.
    /// </summary>
    public interface IHubControl
    {
        ReturnTyp Connect(int vendorId, int productId);

        ReturnTyp GetCombinationID(out int combinationId);

        ReturnTyp GetPackageVersion(out Version version);

        ReturnTyp SetPackageVersion(Version version);

        ReturnTyp Disconnect();
    }

    /// <summary>
    /// Builds controls from the libraries of one kind, managed or native.
    /// </summary>
    public interface IFirmwareControlBuilder
    {
        bool IsManaged { get; }

        bool TryCreate(PlatformPath rawData, out ITurnOnControl control, out Exception exception);

        bool TryCreate(PlatformPath rawData, out IFirmwareControl control, out Exception exception);
    }
}
