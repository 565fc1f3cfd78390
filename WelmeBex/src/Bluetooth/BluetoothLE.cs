/*
 * Declares the Bluetooth Low Energy contract and the shared enums and callback types around it.
 * Scans report devices through IBleListener, and connection changes reach IConnectListener objects
 * registered per device address as BLEState values. Characteristic reads, writes and change
 * notifications hand back a BLEResult through BLECharacteristicInteractionDelegate. The other
 * enums give named codes for device commands, events, firmware update stages and error bits, and
 * IFirmwareUpdate reports transfer progress for a TopItemsModel.
 */
using System;
using System.Threading;
using WelmeBex.Utils;
using Newtonsoft.Json;
using WelmeBex.Localize;
using WelmeBex.ViewModels;

namespace WelmeBex.Bluetooth
{
    /// <summary>
    /// One callback shape serves reads, writes and change notifications: the outcome arrives as a
    /// BLEResult instead of a return value, so callers carry on inside the delegate.
    /// </summary>
    public delegate void BLECharacteristicInteractionDelegate(BLEResult res);
    /// <summary>
    /// Members have no explicit values, so their numbers follow declaration order: None is 0, and
    /// Connecting, declared after Fail, is 6. Inserting a member shifts the number of every later
    /// one.
    /// </summary>
    public enum BLEState
    {
        None,
        Discovering,
        Discovered,
        Connected,
        Success,
        Fail,
        Connecting,
        Disconnected,
        Received,
        Disconnecting,
        ConnectFail,
        PairFail,
        UnableConnect,
        UnPair
    }
    public enum BLEResponseStatus
    {
        None,
        Success,
        Faile,
        Timeout
    }

    /// <summary>
    /// Implementations are registered per device address with IBluetoothLE.AddListener and dropped
    /// with RemoveListener.
    /// </summary>
    public interface IConnectListener
    {
        void ConnectStateChange(RibbonModel device, BLEState result);
    }

    /// <summary>
    /// Scan results arrive one device at a time, with separate calls to show or hide the location
    /// requirement.
    /// </summary>
    public interface IBleListener
    {
        void DetectedBLEDevice(RibbonModel device);

        // RS require location
        void ShowRequireLocation();
        void HideRequireLocation();
    }

    public interface IBluetoothLE
    {
        bool IsSupportedBLE();
        /// <summary>
        /// Callers that omit deviceType get RS; C# binds default values at each call site, so
        /// changing the default only affects callers that are rebuilt.
        /// </summary>
        void StartLeScan(IBleListener listener, Constants.DeviceType deviceType = Constants.DeviceType.RS);

        void StopLeScan(IBleListener listener, Constants.DeviceType deviceType = Constants.DeviceType.RS);

        bool IsAlreadyPaired(RibbonModel device);
        /// <summary>
        /// Device records are looked up by address string here, while UpdateDeviceInfo stores them
        /// under a caller-given key.
        /// </summary>
        RibbonModel GetDeviceInfo(String address);
        void UpdateDeviceInfo(string key, RibbonModel dv);

        void AddBLEListener(IBleListener listener, Constants.DeviceType deviceType);

        bool IsConnected(String address);

        void RemoveListener(String address, IConnectListener listener);

        void RemoveProfile(String address);

        void CloseAllConnection();

        void CloseConnection(String address);

        void AddListener(String address, IConnectListener listener);

        /// <summary>
        /// Progress is reported to the listener passed in, using BLEState values.
        /// </summary>
        void Pair(RibbonModel device, IConnectListener listener);

        void UnPair(RibbonModel device, bool isWriteDeleteCommand);

        /// <summary>
        /// The target is chosen by service ID and characteristic ID strings, and completion comes
        /// back through the delegate.
        /// </summary>
        void WriteCharacteristics(RibbonModel dv, string serviceID, string characterID, byte[] data,
           BLECharacteristicInteractionDelegate didWriteCommandCallback);

        void ReadCharacteristics(RibbonModel dv, string serviceID, string characterID, BLECharacteristicInteractionDelegate didReadCommandCallback);

        /// <summary>
        /// Unlike reads and writes, this takes no service ID, only the characteristic ID.
        /// </summary>
        void AddCharacteristicChangedListener(RibbonModel dv, string characterID, BLECharacteristicInteractionDelegate callback);
    }

    /// <summary>
    /// Values are explicit and not contiguous (1, 2, 3, then 0x0100 and 0x1111), so match against
    /// members rather than a numeric range.
    /// </summary>
    public enum CuttedEventIdCT
    {
        CuttedEvent = 0x0001,
        BatteryLevelChangedEvent = 0x0002,
        PostionChangedEvent = 0x0003,
        ErrorEvent = 0x0100,
        LogEvent = 0x1111
    }

    public enum CommandType : int
    {
        READ,
        WRITE,
        NONE
    }

    /// <summary>
    /// Codes 14 and 15 are skipped and ReadHistory resumes at 16, so the command numbers do not
    /// form a dense range.
    /// </summary>
    public enum CTCommandEnum : int
    {
        ReadCounter = 1,
        ReadRotationAxisCounter = 2,
        ReadAllCounter = 3,
        ReadTotalSum = 4,
        ReadDefaultAddCounter = 5,
        OverwriteDefaultAddCounter = 6,
        ReWriteCounter = 7,
        ClearCounter = 8,
        ClearCounterForRotaion = 9,
        ClearAllCounter = 10,
        MarkAsDead = 11,
        SendGapsetInfo = 12,
        CheckBladeHeight = 13,
        ReadHistory = 16,
        WriteHistory = 17,
        ClearHistory = 18
    }

    public enum CTReturnCode
    {
        SUCCESS = 0
    }

    public enum UpdateStatus
    {
        Idle,
        OnDfuMode,
        OnInitHostTranfer,
        OnTranferHost,
        DidTranferHost,
        DidLoadNewHost,
        OnInitTransferModule,
        OnTranferStack,
        DidTranferStack,
        OnTranApp,
        DidTranferApp,
        WaitHostTransferAgain
    }

    /// <summary>
    /// OnUpdateProgress passes two position pairs for the target: partIndex of totalPart and
    /// didSendCount of totalCount.
    /// </summary>
    public interface IFirmwareUpdate
    {
        void OnStartTranfer(TopItemsModel target);

        void OnUpdateProgress(TopItemsModel target, int totalPart, int partIndex, int totalCount, int didSendCount);

        void DidFinishUpdate(TopItemsModel target);

        void OnUpdateFail(TopItemsModel target, int partIndx);
    }
    public enum MachineState
    {
        IDLE,
        EXECUTING
    }

    public enum MotorState
    {
        Acceptable,
        NotAcceptable,
        Moving,
        Error
    }

    public enum UserEventIdFS
    {
        ArcEvent = 1,
        ConnectEvent = 2,
        FinishedSpliceEvent = 3,
        MaskChangedEvent = 4
    }

    /// <summary>
    /// Each Block value is ErrorWrite plus 1 to 6 in the low 16 bits; for example, BlockC =
    /// 0x00010000 + 3. Buffer alone has 2 in the upper 16 bits.
    /// </summary>
    public enum FSRXBufferValue : int
    {
        ErrorWrite = 0x00010000,
        BlockA = 0x00010001,
        BlockB = 0x00010002,
        BlockC = 0x00010003,
        BlockD = 0x00010004,
        BlockE = 0x00010005,
        BlockF = 0x00010006,
        Buffer = 0x00020000
    }

    /// <summary>
    /// Each of the 16 members owns one bit from 0x0001 to 0x8000, so one value can carry several
    /// errors: 0x0006 is FERRBIT_CLEAVEANGLE_L | FERRBIT_CLEAVEANGLE_R. Test members with a bitwise
    /// AND.
    /// </summary>
    [Flags]
    public enum ErrorSplicerMem
    {
        FERRBIT_LOSS = 0x0001,
        FERRBIT_CLEAVEANGLE_L = 0x0002,
        FERRBIT_CLEAVEANGLE_R = 0x0004,
        FERRBIT_CLEAVESHAPE_R = 0x0008,
        FERRBIT_CLEAVESHAPE_L = 0x0010,
        FERRBIT_FIBERANGEL = 0x0020,
        FERRBIT_OFFSET_L = 0x0040,
        FERRBIT_BUBBLE = 0x0080,
        FERRBIT_FAT = 0x0100,
        FERRBIT_THIN = 0x0200,
        FERRBIT_TAPER = 0x0400,
        FERRBIT_GAP = 0x0800,
        FERRBIT_SEPARATED = 0x1000,
        FERRBIT_ARCDUST = 0x2000,
        FERRBIT_OFFSET_R = 0x4000,
        FERRBIT_ID = 0x8000,
    }

    public enum UserEventID : int
    {
        NoAction = 0,
        HeaterComplete = 1,
        EcoChanged = 2,
        HeatLevelChanged = 3
    }

    public enum FSLockSetting
    {
        Disable = 0,
        Enable = 1
    }
}
