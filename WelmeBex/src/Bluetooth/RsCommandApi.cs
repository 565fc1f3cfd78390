/*
 * Talks to Bluetooth LE devices through an IBluetoothLE service resolved from Xamarin.Forms
 * DependencyService, and keeps a RibbonModel in step with what the device reports. Some methods
 * read or write a GATT characteristic directly and run their callback when the platform answers.
 * Text commands are built by BLECommand.CreateCommand from a prefix symbol, an id and an optional
 * parameter, encoded as UTF-8 and queued as CommandAction entries for one characteristic. Binary
 * counter commands go to a second service, either as a direct write-then-read chain or as two
 * queued entries. The queue is drained one entry at a time by ExecuteFunction, which uses _state
 * to hold back the next entry until the running one has finished. Notification registrations check
 * fixed payload lengths, decode the integers with BitConverter in the platform's byte order, and
 * pass the values to Action callbacks.
 */
using System;
using System.Threading.Tasks;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Utils;
using System.Collections.Generic;
using System.Text;

namespace WelmeBex.Bluetooth
{
    /// <summary>
    /// Used as a process-wide singleton through ShareInstance, so every caller shares one command
    /// queue and one _state. For most wrappers, the callback runs whether or not the operation
    /// succeeded, and the model is changed only on success. Callers must therefore check res.Status
    /// themselves.
    /// </summary>
    public class RsCommandApi
    {
        /// <summary>
        /// Set once in the constructor and used for every direct read, write and listener
        /// registration. Each queued CommandAction also receives it when it executes.
        /// </summary>
        private IBluetoothLE _BleInteract;
        /// <summary>
        /// Sets the number of fiber slots in a splice log. Array sizes and loop bounds in
        /// ReadFSTXBuffer come from it, but the byte offsets there are literals worked out for 12.
        /// Changing this value alone would misalign the parsing of the 151-byte record.
        /// </summary>
        public const int FS_MAX_FIBER = 12;
        /// <summary>
        /// The constructor is private, so the only instance is the one that ShareInstance creates.
        /// </summary>
        RsCommandApi()
        {
            _BleInteract = Xamarin.Forms.DependencyService.Get<IBluetoothLE>();
        }

        /// <summary>
        /// Stays null until ShareInstance is first read. After that it keeps the same instance for
        /// the rest of the process.
        /// </summary>
        private static RsCommandApi _shareInstance;
        /// <summary>
        /// IDLE means ExecuteFunction may dequeue the next command. EXECUTING is set while one
        /// queued command is being awaited, and the finally block in ExecuteFunction sets it back
        /// to IDLE.
        /// </summary>
        private MachineState _state = MachineState.IDLE;
        /// <summary>
        /// Holds queued CommandAction entries in FIFO order. Only WriteCommand,
        /// WriteCommandCTCounter and ReadCommandCTCounter add entries, and ExecuteFunction takes
        /// them out one at a time.
        /// </summary>
        private System.Collections.Generic.Queue<CommandAction> _commandQueue = new System.Collections.Generic.Queue<CommandAction>();
        /// <summary>
        /// Creates the instance on first access and then returns the same object on every later
        /// access.
        /// </summary>
        public static RsCommandApi ShareInstance
        {
            get
            {
                if (_shareInstance == null)
                {
                    _shareInstance = new RsCommandApi();
                }
                return _shareInstance;
            }
        }

        //Common FSS
        public void ReadDevieName(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the standard GAP Device Name characteristic (0x2A00) in the Generic Access
            // service (0x1800). This call goes straight to the platform and not through the
            // command queue.
            _BleInteract.ReadCharacteristics(dv, "00001800-0000-1000-8000-00805f9b34fb", "00002a00-0000-1000-8000-00805f9b34fb", res =>
            {
                // The model is written only for a successful read with a non-null Result, so a
                // failed read keeps the previous DeviceName. The callback below still runs in both
                // cases.
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.DeviceName = res.Result.ToString();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadAppearance(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the standard GAP Appearance characteristic (0x2A01). Result is handled as text
            // and parsed as a decimal integer.
            _BleInteract.ReadCharacteristics(dv, "00001800-0000-1000-8000-00805f9b34fb", "00002a01-0000-1000-8000-00805f9b34fb", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    // The result is cast through int to ushort, so a value out of range wraps.
                    dv.Appearance = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadManufactureName(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the Manufacturer Name String (0x2A29) from the standard Device Information
            // service (0x180A). The model number, serial number, firmware and software readers
            // below use the same service with other characteristics.
            _BleInteract.ReadCharacteristics(dv, "0000180a-0000-1000-8000-00805f9b34fb", "00002a29-0000-1000-8000-00805f9b34fb", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.ManufacturerName = res.Result.ToString();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadModelNumber(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {

            // Reads the Model Number String characteristic (0x2A24) from Device Information.
            _BleInteract.ReadCharacteristics(dv, "0000180a-0000-1000-8000-00805f9b34fb", "00002a24-0000-1000-8000-00805f9b34fb", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.ModelNumber = res.Result.ToString();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        public void ReadSerialNumber(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the Serial Number String characteristic (0x2A25). WriteSerialNo also updates
            // SerialNumber, but it does so through a queued text command and not through this
            // characteristic.
            _BleInteract.ReadCharacteristics(dv, "0000180a-0000-1000-8000-00805f9b34fb", "00002a25-0000-1000-8000-00805f9b34fb", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.SerialNumber = res.Result.ToString();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadFirmwareRivision(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the Firmware Revision String characteristic (0x2A26).
            _BleInteract.ReadCharacteristics(dv, "0000180a-0000-1000-8000-00805f9b34fb", "00002a26-0000-1000-8000-00805f9b34fb", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.FirmwareRevision = res.Result.ToString();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadSoftwareRivision(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the Software Revision String characteristic (0x2A28).
            _BleInteract.ReadCharacteristics(dv, "0000180a-0000-1000-8000-00805f9b34fb", "00002a28-0000-1000-8000-00805f9b34fb", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.SoftwareRevision = res.Result.ToString();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadBatteryLevel(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the standard Battery Level characteristic (0x2A19) in the Battery service
            // (0x180F).
            _BleInteract.ReadCharacteristics(dv, "0000180f-0000-1000-8000-00805f9b34fb", "00002a19-0000-1000-8000-00805f9b34fb", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    // If Result's text is not a decimal integer, int.Parse throws here. That
                    // happens inside the platform callback, before the caller's callback is
                    // reached.
                    dv.BatteryLevel = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        //BITBONDING
        public void WriteDeleteBonding(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // BitConverter.GetBytes(1) yields four bytes in platform order, for example 01 00 00
            // 00 on a little-endian device. This is the payload written to the bonding
            // characteristic.
            Byte[] data = BitConverter.GetBytes(1);
            // The caller's callback is handed straight to the platform write, so no model field
            // changes here.
            _BleInteract.WriteCharacteristics(dv, "000014af-0169-4677-ad3f-049934943c8d", "100014af-0169-4677-ad3f-049934943c8d", data, callback);
        }

        public void ReadDeviceNickName(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the same characteristic that WriteDeviceNickName writes, so after a successful
            // write the two agree.
            _BleInteract.ReadCharacteristics(dv, "000014af-0169-4677-ad3f-049934943c8d", "200014af-0169-4677-ad3f-049934943c8d", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.DeviceNickName = res.Result.ToString();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void WriteDeviceNickName(RibbonModel dv, string newNickName, BLECharacteristicInteractionDelegate callback)
        {
            // The limit is checked against the UTF-8 byte count, not the character count, so one
            // character that needs three bytes counts as three. If the name is too long, nothing
            // is sent and the callback is never called.
            if (System.Text.Encoding.UTF8.GetBytes(newNickName).Length <= RibbonModel.NICK_NAME_MAX_LENGTH)
            {
                Byte[] data = System.Text.Encoding.UTF8.GetBytes(newNickName);
                _BleInteract.WriteCharacteristics(dv, "000014af-0169-4677-ad3f-049934943c8d", "200014af-0169-4677-ad3f-049934943c8d", data, res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        // DeviceNickName is changed only after the device confirms the write, so a
                        // failed write leaves the old name in the model.
                        dv.DeviceNickName = newNickName;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
        }

        public void WriteSerialNo(RibbonModel dv, string serialNo, BLECharacteristicInteractionDelegate callback)
        {
            // The serial number must encode to exactly SERIAL_NO_MAX_LENGTH bytes. For any other
            // length the method returns without sending and without calling the callback.
            if (System.Text.Encoding.UTF8.GetBytes(serialNo).Length == RibbonModel.SERIAL_NO_MAX_LENGTH)
            {
                // Sent as the "SR" write-setting command through the queue, so the callback runs
                // only after earlier queued commands have finished.
                RunWriteSettingCommand(dv, "SR", serialNo, res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.SerialNumber = serialNo;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
        }

        public void WriteModelName(RibbonModel dv, string modelName, BLECharacteristicInteractionDelegate callback)
        {
            // "CM" and the "MD" command in WriteModelNameCT both set the same ModelName field on
            // success. They differ only in the command id sent to the device.
            RunWriteSettingCommand(dv, "CM", modelName, res =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    dv.ModelName = modelName;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void WriteModelNameCT(RibbonModel dv, string modelName, BLECharacteristicInteractionDelegate callback)
        {
            RunWriteSettingCommand(dv, "MD", modelName, res =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    dv.ModelName = modelName;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadCommonServiceDataAtOne(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads all common-service data in one characteristic. Result is cast straight to
            // byte[] and handed to the model's parser, which fills in the fields.
            _BleInteract.ReadCharacteristics(dv, "000014af-0169-4677-ad3f-049934943c8d", "500014af-0169-4677-ad3f-049934943c8d", res =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    // Unlike the string readers, this path does not check Result for null before
                    // the cast and parse.
                    dv.ParseCommonServericeDataAtOne((byte[])res.Result);
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void RegisterErrorEventHanlde(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Subscribes to change notifications on this characteristic and forwards every
            // notification as it arrives, without filtering or parsing. The registration call
            // takes only the characteristic UUID, not a service UUID.
            _BleInteract.AddCharacteristicChangedListener(dv, "300014af-0169-4677-ad3f-049934943c8d", res =>
            {
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void RegisterBondingTerminationEventHanlde(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Forwards the bonding-termination notifications unparsed, in the same way as
            // RegisterErrorEventHanlde.
            _BleInteract.AddCharacteristicChangedListener(dv, "400014af-0169-4677-ad3f-049934943c8d", res =>
            {
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        //COMMON RS AND CT
        public void RegisterUserOperationEventHanlde(RibbonModel dv, Action<int,int> callback)
        {
            // Each notification must carry exactly four bytes: an Int16 operation count at offset
            // 0 and an Int16 semi-auto count at offset 2. Payloads of any other length are dropped
            // silently, and so are failed notifications.
            _BleInteract.AddCharacteristicChangedListener(dv, "10003c0a-82a0-4294-b234-acebc6cef5b7", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null )
                {
                    byte[] receiveData = (byte[])res.Result;
                    if (receiveData != null && receiveData.Length == 4)
                    {
                        //Operation count
                        byte[] operationCount = new byte[2];
                        Buffer.BlockCopy(receiveData, 0, operationCount, 0, 2);
                        // The count is read as signed, so a raw 0xFFFF becomes -1. On a
                        // little-endian platform the bytes 05 00 02 00 give the callback (5, 2).
                        int operationCountUse = (int)BitConverter.ToInt16(operationCount, 0);

                        //Semi-auto count
                        byte[] semiAutoCount = new byte[2];
                        Buffer.BlockCopy(receiveData, 2, semiAutoCount, 0, 2);
                        int semiAutoCountUse = (int)BitConverter.ToInt16(semiAutoCount, 0);

                        if (callback != null)
                        {
                            callback(operationCountUse, semiAutoCountUse);
                        }
                    }
                }
            });
        }


        public void RegisterUserOperationEventHanldeFS(RibbonModel dv, Action<int,int, int> callback)
        {
            // The event characteristic depends on which of two service classes the device reports.
            // The comparison is case-insensitive because of ToLower. If neither class matches, the
            // listener is registered with the empty UUID.
            string eventCharacteristicUUID = "";
            if (dv.ServiceClassUUID.ToLower().Equals("0000d6e1-924b-45cd-a71b-341d960a24ae"))
            {
                eventCharacteristicUUID = "1000d6e1-924b-45cd-a71b-341d960a24ae";
            }
            else if (dv.ServiceClassUUID.ToLower().Equals("0000469c-36ec-4019-8a6a-88630322baa6"))
            {
                eventCharacteristicUUID = "1000469c-36ec-4019-8a6a-88630322baa6";
            }
            // The callback gets three counters: arc count, single-fiber handling count and
            // multi-fiber handling count, in that order.
            _BleInteract.AddCharacteristicChangedListener(dv, eventCharacteristicUUID, res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    byte[] receiveData = (byte[])res.Result;
                    // The notification payload is 12 bytes, three UInt32 counters. The length
                    // check happens to reuse FS_MAX_FIBER, which is also 12. Values above
                    // Int32.MaxValue become negative, as they are read as signed.
                    if (receiveData != null && receiveData.Length == FS_MAX_FIBER)
                    {
                        //  UInt32  Arc count since cartridge replaced
                        byte[] arcCount = new byte[4];
                        // The three 4-byte fields sit at offsets 0, 4 and 8 of the 12-byte
                        // payload.
                        Buffer.BlockCopy(receiveData, 0, arcCount, 0, 4);
                        int arcCountUse = BitConverter.ToInt32(arcCount, 0);

                        //UInt32 Handling of single-core orbal wire
                        byte[] singleHandlingFiberCount = new byte[4];
                        Buffer.BlockCopy(receiveData, 4, singleHandlingFiberCount, 0, 4);
                        int singleHandlingFiberCountUse = BitConverter.ToInt32(singleHandlingFiberCount, 0);

                        //UInt32 Handling of multi-core orbal wire
                        byte[] multiHandlingFiberCount = new byte[4];
                        Buffer.BlockCopy(receiveData, 8, multiHandlingFiberCount, 0, 4);
                        int multiHandlingFiberCountUse = BitConverter.ToInt32(multiHandlingFiberCount, 0);

                        if (callback != null)
                        {
                            callback(arcCountUse, singleHandlingFiberCountUse, multiHandlingFiberCountUse);
                        }
                    }
                }
            });
        }

        public void ReadRsServiceDataAtOne(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the RS data characteristic and lets the model parse the whole byte array. The
            // callback runs whether or not the read succeeded.
            _BleInteract.ReadCharacteristics(dv, "00003c0a-82a0-4294-b234-acebc6cef5b7", "20003c0a-82a0-4294-b234-acebc6cef5b7", res =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    dv.ParseRSData((byte[])res.Result);
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadFsServiceDataAtOne(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Both UUIDs are picked from the device's service class, in the same way as in
            // RegisterUserOperationEventHanldeFS. The read then targets the data characteristic
            // (prefix 2000) of that service.
            string serviceClassUUID = "";
            string dataCharacteristicUUID = "";
            if (dv.ServiceClassUUID.ToLower().Equals("0000d6e1-924b-45cd-a71b-341d960a24ae"))
            {
                serviceClassUUID = "0000d6e1-924b-45cd-a71b-341d960a24ae";
                dataCharacteristicUUID = "2000d6e1-924b-45cd-a71b-341d960a24ae";
            }
            else if (dv.ServiceClassUUID.ToLower().Equals("0000469c-36ec-4019-8a6a-88630322baa6"))
            {
                serviceClassUUID = "0000469c-36ec-4019-8a6a-88630322baa6";
                dataCharacteristicUUID = "2000469c-36ec-4019-8a6a-88630322baa6";

            }
            _BleInteract.ReadCharacteristics(dv, serviceClassUUID, dataCharacteristicUUID, res =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    // Result is cast to byte[] without a null check and parsed by the model.
                    dv.ParseFSData((byte[])res.Result);
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void WriteFSRXBuffer(RibbonModel dv, byte[] value, BLECharacteristicInteractionDelegate callback)
        {

            // Writes raw bytes to the RX characteristic of the b559 service. This goes straight to
            // the platform and is not queued, so it does not wait for queued text commands.
            _BleInteract.WriteCharacteristics(dv, "0000b559-d71f-4bae-889c-e85c8e9e3693", "1000b559-d71f-4bae-889c-e85c8e9e3693", value, res =>
            {
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        /// <summary>
        /// Reads one splice log record from the TX characteristic and writes it into newLog in
        /// place. newLog.Fibers must hold at least FS_MAX_FIBER entries, because every loop below
        /// indexes slots 0 to 11.
        /// </summary>
        public void ReadFSTXBuffer(RibbonModel dv, FusionSplicerLog newLog, Action callback)
        {

            _BleInteract.ReadCharacteristics(dv, "0000b559-d71f-4bae-889c-e85c8e9e3693", "2000b559-d71f-4bae-889c-e85c8e9e3693", res =>
            {
                // On a failed read, an empty result, a null callback or a null log, the method
                // returns silently. The parameterless callback then never runs, so a caller
                // waiting for it gets no signal that the read failed.
                if (res.Status != BLEResponseStatus.Success || res.Result == null 
                    || callback == null || newLog == null)
                {
                    return;
                }

                byte[] receiveData = (byte[])res.Result;

                // The record must be exactly 151 bytes. Byte layout: 0 year, 2 to 7 date and time,
                // 8 error codes, 32 fiber count, 33 cleave, 57 loss, 81 gap, 105 overlap length,
                // 117 angle, 118 offset core, 119 mode title, 135 comment.
                if (receiveData.Length != 151)
                {
                    return;
                }

                byte[] data = new byte[2];

                //Date time
                Buffer.BlockCopy(receiveData, 0, data, 0, 2);
                // The year is an offset that is added to 2000 when LogDate is built. An
                // out-of-range month, day, hour, minute or second makes the DateTime constructor
                // throw at that point. By then the error codes have already been written into the
                // fibers, and the callback is not reached.
                ushort year = BitConverter.ToUInt16(data, 0);
                byte month = Buffer.GetByte(receiveData, 2);
                byte day = Buffer.GetByte(receiveData, 3);
                byte placeholder = Buffer.GetByte(receiveData, 4);
                byte hour = Buffer.GetByte(receiveData, 5);
                byte minute = Buffer.GetByte(receiveData, 6);
                byte second = Buffer.GetByte(receiveData, 7);

                //Gets the error code
                byte[] errorCode = new byte[FS_MAX_FIBER * 2];
                // Twelve Int16 error codes, two bytes per fiber, occupy bytes 8 through 31.
                Buffer.BlockCopy(receiveData, 8, errorCode, 0, errorCode.Length);

                //parse the error  code.
                for (int i = 0; i < FS_MAX_FIBER; i++)
                {
                    byte[] temp = new byte[2];
                    Buffer.BlockCopy(errorCode, i * 2, temp, 0, 2);
                    short errorCodeNumber = BitConverter.ToInt16(temp, 0);
                    // Each signed code is turned into a per-fiber error value by
                    // Utils.GetErrorIndivFS, in fiber order.
                    newLog.Fibers[i].ErrorIndiv = Utils.Utils.GetErrorIndivFS(errorCodeNumber);
                }


                //SPLICI
                byte count = Buffer.GetByte(receiveData, 32);

                //Update the SPLICE DATE Data
                newLog.LogDate = new DateTime(2000 + year, month, day, hour, minute, second);
                // FiberCount is taken from the single byte at offset 32. The Fibers array is still
                // filled for all twelve slots whatever the count says.
                newLog.FiberCount = count;


                //Update the Cleave number
                byte[] cleaveValue = new byte[FS_MAX_FIBER * 2];
                // Twenty-four one-byte cleave values occupy bytes 33 through 56.
                Buffer.BlockCopy(receiveData, 33, cleaveValue, 0, cleaveValue.Length);
                // Indexes 0 to 11 go to CleaveLeft of fibers 0 to 11, and indexes 12 to 23 go to
                // CleaveRight of the same fibers. Each byte is in tenths, so a raw 15 becomes 1.5.
                for (int i = 0; i < 24; i++)
                {
                    float tempCleaveValue = Buffer.GetByte(cleaveValue, i) / 10f;
                    if (i < FS_MAX_FIBER)
                    {
                        newLog.Fibers[i].CleaveLeft = tempCleaveValue;
                    }
                    else
                    {
                        newLog.Fibers[i - FS_MAX_FIBER].CleaveRight = tempCleaveValue;
                    }
                }


                //Loss Dk
                byte[] loss = new byte[FS_MAX_FIBER * 2];
                // Twelve signed Int16 loss values at bytes 57 to 80, in hundredths. A raw 5
                // becomes 0.05, and negative values stay negative.
                Buffer.BlockCopy(receiveData, 57, loss, 0, loss.Length);
                for (int i = 0; i < FS_MAX_FIBER; i++)
                {
                    byte[] temp = new byte[2];
                    Buffer.BlockCopy(loss, i * 2, temp, 0, 2);
                    newLog.Fibers[i].Loss = BitConverter.ToInt16(temp, 0) / 100f;
                }


                //Gap Dk
                byte[] gap = new byte[FS_MAX_FIBER * 2];
                // Twelve signed Int16 gap values at bytes 81 to 104, stored without scaling.
                Buffer.BlockCopy(receiveData, 81, gap, 0, gap.Length);
                for (int i = 0; i < FS_MAX_FIBER; i++)
                {
                    byte[] temp = new byte[2];
                    Buffer.BlockCopy(gap, i * 2, temp, 0, 2);
                    newLog.Fibers[i].Gap = BitConverter.ToInt16(temp, 0);
                }


                //Gets the overlapping length
                byte[] len = new byte[FS_MAX_FIBER];
                // Twelve one-byte overlap lengths at bytes 105 to 116. They are scaled by a tenth
                // in the loop below.
                Buffer.BlockCopy(receiveData, 105, len, 0, len.Length);

                //UINT8 Fiber Angle Setting (0.1°)
                byte angle = Buffer.GetByte(receiveData, 117);

                //UINT8 Misalignment discharge (0.1μ)
                byte offsetCore = Buffer.GetByte(receiveData, 118);


                //Parsing the overlay length
                for (int i = 0; i < FS_MAX_FIBER; i++)
                {
                    // A raw 7 gives 0.7. The angle at 117 and the core offset at 118 are also
                    // scaled by a tenth, so a raw 15 angle is 1.5.
                    newLog.Fibers[i].OffseCladFINISH = len[i] / 10f;
                }

                //Data set by Parsing angle
                newLog.FiberAngle = angle / 10f;

                //Data set by Parsing OffsetCore
                newLog.OffsetCoreFINISH = offsetCore / 10f;

                //Data set by Parsing Mode title
                string modeTitle = Encoding.GetEncoding("ascii").GetString(receiveData, 119, 16).Replace("\0", string.Empty);

                //Data set by Parsing Comment
                string comment = Encoding.GetEncoding("ascii").GetString(receiveData, 135, 16).Replace("\0", string.Empty);


                //Data set
                newLog.ModeTitle = modeTitle;
                // ModeTitle and Comment come from two 16-byte ASCII fields at offsets 119 and 135,
                // with NUL padding removed. The ASCII decoder turns bytes above 0x7F into '?'.
                newLog.Comment = comment;

                // Runs only after every field of newLog has been set, and it carries no status.
                // Reaching this line is itself the success signal.
                callback.Invoke();
            });
        }

        public void ReadCTServiceDataAtOne(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads the CT data characteristic in one piece and hands the bytes to the model's
            // parser.
            _BleInteract.ReadCharacteristics(dv, "000031b3-3f5c-4990-a64d-e2dff34464ac", "200031b3-3f5c-4990-a64d-e2dff34464ac", res =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    dv.ParseCTData((byte[])res.Result);
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        /// <summary>
        /// The notification must be exactly 16 bytes, made of eight UInt16 values in platform
        /// order. Shorter or longer payloads are ignored.
        /// </summary>
        public void RegisterCuttedEventHanlde(RibbonModel dv, Action<ushort, ushort,ushort,ushort,ushort> callback)
        {
            _BleInteract.AddCharacteristicChangedListener(dv, "100031b3-3f5c-4990-a64d-e2dff34464ac", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    byte[] receiveData = (byte[])res.Result;
                    if (receiveData != null && receiveData.Length == 16)
                    {
                        //Number of Completed Jobs
                        byte[] completedJobs = new byte[2];
                        Buffer.BlockCopy(receiveData, 0, completedJobs, 0, 2);
                        ushort completedJobsUse = BitConverter.ToUInt16(completedJobs, 0);
                        
                        //Number of Total Jobs
                        byte[] totalJobs = new byte[2];
                        Buffer.BlockCopy(receiveData, 2, totalJobs, 0, 2);
                        ushort totalJobsUse = BitConverter.ToUInt16(totalJobs, 0);

                        //Number of Daily Jobs
                        byte[] dailyJobs = new byte[2];
                        Buffer.BlockCopy(receiveData, 4, dailyJobs, 0, 2);
                        ushort dailyJobsUse = BitConverter.ToUInt16(dailyJobs, 0);

                        //Temperature setting status
                        byte[] temparatureStatus = new byte[2];
                        Buffer.BlockCopy(receiveData, 6, temparatureStatus, 0, 2);
                        ushort temparatureStatusUse = BitConverter.ToUInt16(temparatureStatus, 0);

                        //Ambient temperature
                        byte[] ambientTemparature = new byte[2];
                        Buffer.BlockCopy(receiveData, 8, ambientTemparature, 0, 2);
                        ushort ambientTemparatureUse = BitConverter.ToUInt16(ambientTemparature, 0);

                        //Blade temperature
                        byte[] bladeTemparature = new byte[2];
                        Buffer.BlockCopy(receiveData, 10, bladeTemparature, 0, 2);
                        UInt16 bladeTemparatureUse = BitConverter.ToUInt16(bladeTemparature, 0);

                        //Blade position
                        byte[] bladePosition = new byte[2];
                        Buffer.BlockCopy(receiveData, 12, bladePosition, 0, 2);
                        UInt16 bladePositionUse = BitConverter.ToUInt16(bladePosition, 0);

                        //Blade height
                        byte[] bladeHeigth = new byte[2];
                        Buffer.BlockCopy(receiveData, 14, bladeHeigth, 0, 2);
                        UInt16 bladeHeigthUse = BitConverter.ToUInt16(bladeHeigth, 0);

                        if (callback != null)
                        {
                            // The callback receives the first five decoded values in payload
                            // order: completed, total and daily job counts, temperature setting
                            // status, and ambient temperature.
                            callback(completedJobsUse, totalJobsUse, dailyJobsUse, temparatureStatusUse, ambientTemparatureUse);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Goes through CommandCTCounter, a direct write followed by a read, and not through the
        /// command queue. If the write fails, the callback is never invoked.
        /// </summary>
        public void ReadAllCounter(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.ReadAllCounter, null);
            CommandCTCounter(dv, dataToWrite, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                // The response is 98 bytes: a 2-byte status code, then 96 bytes of counters. Those
                // are 16 rotation positions times three height levels times two bytes. Any other
                // length produces no callback.
                if (receiveData != null && receiveData.Length == 98)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    List<Models.Counter> counterList = new List<Models.Counter>();

                    // Within the 96 counter bytes, the low-level block fills 0 to 31, the middle
                    // block 32 to 63 and the high block 64 to 95. Each block holds one UInt16 for
                    // each of the 16 positions.
                    byte[] counterData = new byte[16 * 6];
                    Buffer.BlockCopy(receiveData, 2, counterData, 0, 16 * 6);

                    for (int i = 0; i < 16; i++)
                    {
                        Models.Counter temp = new Models.Counter();
                        byte[] low = new byte[2];
                        Buffer.BlockCopy(counterData, i * 2, low, 0, 2);
                        UInt16 lowValue = System.BitConverter.ToUInt16(low, 0);
                        // Bit 15 is a flag and bits 0..14 are the count. For example, 0x8005 gives
                        // Low = 5 and Limited (shown red).
                        temp.Low = Convert.ToUInt16(lowValue & 0x7fff);
                        // low[1] is the high byte on a little-endian platform, so 0x80 in it is
                        // bit 15. A raw value of 0 is UnUsed even though its flag bit is clear.
                        temp.ColorLow = lowValue == 0 ? Models.ColorBlade.UnUsed : (low[1] & 0x80) == 0x80 ? Models.ColorBlade.Limited : Models.ColorBlade.NotLimit;

                        byte[] middle = new byte[2];
                        // For position i, the middle-level entry is at i*2+32. For example,
                        // position 3 reads bytes 38 and 39 of counterData.
                        Buffer.BlockCopy(counterData, i * 2 + 16 * 2, middle, 0, 2);
                        UInt16 middleValue = System.BitConverter.ToUInt16(middle, 0);
                        temp.Middle = Convert.ToUInt16(middleValue & 0x7fff);
                        temp.ColorMiddle = middleValue == 0 ? Models.ColorBlade.UnUsed : (middle[1] & 0x80) == 0x80 ? Models.ColorBlade.Limited : Models.ColorBlade.NotLimit;

                        byte[] high = new byte[2];
                        // For position i, the high-level entry is at i*2+64, so position 3 reads
                        // bytes 70 and 71.
                        Buffer.BlockCopy(counterData, i * 2 + 16 * 2 * 2, high, 0, 2);
                        UInt16 highValue = System.BitConverter.ToUInt16(high, 0);
                        temp.High = Convert.ToUInt16(highValue & 0x7fff);
                        temp.ColorHigh = highValue == 0 ? Models.ColorBlade.UnUsed : (high[1] & 0x80) == 0x80 ? Models.ColorBlade.Limited : Models.ColorBlade.NotLimit;

                        // The list keeps position order 0 to 15, and each Counter holds that
                        // position's low, middle and high values.
                        counterList.Add(temp);
                    }

                    // The device status code overrides the transport status. Any nonzero code is
                    // reported as Faile, and Result becomes the parsed list in either case.
                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;
                    res.Result = counterList;


                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });
        }

        public void ReadRotaionAxisCounter(RibbonModel dv, int rotatePos, BLECharacteristicInteractionDelegate callback)
        {
            // rotatePos is cast to ushort, so a negative or oversized int wraps before it is sent.
            // The reply is a single Counter, not a list.
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.ReadRotationAxisCounter, new ushort[] { (ushort)rotatePos });

            CommandCTCounter(dv, dataToWrite, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                // The reply is 8 bytes: the status code, then low, middle and high entries at
                // offsets 2, 4 and 6. They use the same flag and count rules as ReadAllCounter.
                if (receiveData != null && receiveData.Length == 8)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);


                    Models.Counter counter = new Models.Counter();

                    byte[] low = new byte[2];
                    Buffer.BlockCopy(receiveData, 2, low, 0, 2);
                    UInt16 lowValue = System.BitConverter.ToUInt16(low, 0);
                    counter.Low = Convert.ToUInt16(lowValue & 0x7fff);
                    counter.ColorLow = lowValue == 0 ? Models.ColorBlade.UnUsed : (low[1] & 0x80) == 0x80 ? Models.ColorBlade.Limited : Models.ColorBlade.NotLimit;

                    byte[] middle = new byte[2];
                    Buffer.BlockCopy(receiveData, 4, middle, 0, 2);
                    UInt16 middleValue = System.BitConverter.ToUInt16(middle, 0);
                    counter.Middle = Convert.ToUInt16(middleValue & 0x7fff);
                    counter.ColorMiddle = middleValue == 0 ? Models.ColorBlade.UnUsed : (middle[1] & 0x80) == 0x80 ? Models.ColorBlade.Limited : Models.ColorBlade.NotLimit;

                    byte[] high = new byte[2];
                    Buffer.BlockCopy(receiveData, 6, high, 0, 2);
                    UInt16 highValue = System.BitConverter.ToUInt16(high, 0);
                    counter.High = Convert.ToUInt16(highValue & 0x7fff);
                    counter.ColorHigh = highValue == 0 ? Models.ColorBlade.UnUsed : (high[1] & 0x80) == 0x80 ? Models.ColorBlade.Limited : Models.ColorBlade.NotLimit;

                    // A nonzero device status becomes Faile, but Result is still replaced with the
                    // parsed Counter.
                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;
                    res.Result = counter;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });
        }

        public void ReadDefaultAddCounter(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // The reply is 4 bytes: the status, then one UInt16 default count. On success, Result
            // becomes that count as a ushort.
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.ReadDefaultAddCounter, null);
            CommandCTCounter(dv, dataToWrite, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                if (receiveData != null && receiveData.Length == 4)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    byte[] defaultCountValue = new byte[2];
                    Buffer.BlockCopy(receiveData, 2, defaultCountValue, 0, 2);
                    UInt16 defaultCountValueUse = System.BitConverter.ToUInt16(defaultCountValue, 0);


                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;
                    res.Result = defaultCountValueUse;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });
        }

        public void OverwriteDefaultAddCounter(RibbonModel dv, int defaultAddCount, BLECharacteristicInteractionDelegate callback)
        {
            // The new default count is cast to ushort before encoding, so values outside 0 to
            // 65535 wrap.
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.OverwriteDefaultAddCounter, new ushort[] { (ushort)defaultAddCount });
            CommandCTCounter(dv, dataToWrite, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                // Only a 2-byte status reply is accepted. Result is left as the raw reply bytes,
                // and only Status is rewritten.
                if (receiveData != null && receiveData.Length == 2)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });

        }

        public void ClearAllCounter(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.ClearAllCounter, null);
            CommandCTCounter(dv, dataToWrite, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                // Same status-only handling as OverwriteDefaultAddCounter: one 2-byte code, where
                // zero means success.
                if (receiveData != null && receiveData.Length == 2)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });
        }

        public void IsErosionOfBlade(RibbonModel dv, int rotatePos, int heightPos, BLECharacteristicInteractionDelegate callback)
        {
            // Asks for one counter, selected by rotation and height position, using the
            // ReadCounter command.
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.ReadCounter, new ushort[] { (ushort)rotatePos, (ushort)heightPos });
            CommandCTCounter(dv, dataToWrite, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                if (receiveData != null && receiveData.Length == 4)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    byte[] data = new byte[2];
                    Buffer.BlockCopy(receiveData, 2, data, 0, 2);
                    // Result becomes a bool taken from bit 15 of the returned value. The high byte
                    // in data[1] carries that bit on a little-endian platform, so the bytes 05 80
                    // give true.
                    res.Result = (data[1] & 0x80) == 0x80;

                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });
        }

        /// <summary>
        /// Uses the same ReadAllCounter request and 98-byte reply as ReadAllCounter. Instead of
        /// building Counter objects, it counts how many of the 48 entries have their flag bit set.
        /// </summary>
        public void GetCountErosionOfBlade(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.ReadAllCounter, null);
            CommandCTCounter(dv, dataToWrite, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                if (receiveData != null && receiveData.Length == 98)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    int count = 0;

                    byte[] counterData = new byte[16 * 6];
                    Buffer.BlockCopy(receiveData, 2, counterData, 0, 16 * 6);

                    for (int i = 0; i < 16; i++)
                    {
                        byte[] low = new byte[2];
                        Buffer.BlockCopy(counterData, i * 2, low, 0, 2);
                        // A raw value of 0 has the flag clear, so unused entries are never
                        // counted. The result therefore ranges from 0 to 48.
                        if ((low[1] & 0x80) == 0x80)
                        {
                            count++;
                        }

                        byte[] middle = new byte[2];
                        Buffer.BlockCopy(counterData, i * 2 + 16 * 2, middle, 0, 2);
                        if ((middle[1] & 0x80) == 0x80)
                        {
                            count++;
                        }

                        byte[] high = new byte[2];
                        Buffer.BlockCopy(counterData, i * 2 + 16 * 2 * 2, high, 0, 2);
                        if ((high[1] & 0x80) == 0x80)
                        {
                            count++;
                        }
                    }

                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;
                    res.Result = count;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });
        }


        public void ReWriteCounter(RibbonModel dv, int rotatePos, int heightPos, int countsToSet, BLECharacteristicInteractionDelegate callback)
        {
            // Unlike the other counter commands, this one uses two separate queued entries: a
            // write with no callback, then a read. Because the queue is FIFO, the read runs only
            // after the write has finished, but the write's own status is never seen.
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.ReWriteCounter, new ushort[] { (ushort)rotatePos, (ushort)heightPos, (ushort)countsToSet });
            WriteCommandCTCounter(dv, dataToWrite, null);

            ReadCommandCTCounter(dv, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                // The reply is 4 bytes: the status, then the count now stored on the device. That
                // count becomes Result.
                if (receiveData != null && receiveData.Length == 4)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    byte[] count = new byte[2];
                    Buffer.BlockCopy(receiveData, 2, count, 0, 2);
                    UInt16 countUse = System.BitConverter.ToUInt16(count, 0);

                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;
                    res.Result = countUse;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });

        }

        public void MarkAsDead(RibbonModel dv, int rotatePos, int heightPos, BLECharacteristicInteractionDelegate callback)
        {
            byte[] dataToWrite = BLECommand.CreateDataCTCounter((ushort)CTCommandEnum.MarkAsDead, new ushort[] { (ushort)rotatePos, (ushort)heightPos });
            // Queued the same way as ReWriteCounter, so the result seen by the callback comes from
            // the separate read that follows.
            WriteCommandCTCounter(dv, dataToWrite, null);

            ReadCommandCTCounter(dv, res =>
            {
                byte[] receiveData = (byte[])res.Result;

                // Accepts only the 2-byte status reply. Any other length produces no callback.
                if (receiveData != null && receiveData.Length == 2)
                {
                    byte[] statusCode = new byte[2];
                    Buffer.BlockCopy(receiveData, 0, statusCode, 0, 2);
                    UInt16 statusCodeUse = System.BitConverter.ToUInt16(statusCode, 0);

                    res.Status = statusCodeUse == 0 ? BLEResponseStatus.Success : BLEResponseStatus.Faile;

                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });

        }

        /// <summary>
        /// Chains a write to the command characteristic with a read of the reply characteristic,
        /// using the platform callbacks directly. It does not touch _commandQueue or _state. The
        /// read is issued only when the write reports Success, so on a failed write the callback is
        /// never called.
        /// </summary>
        public void CommandCTCounter(RibbonModel dv, byte[] value, BLECharacteristicInteractionDelegate callback)
        {
            _BleInteract.WriteCharacteristics(dv, "000031b3-3f5c-4990-a64d-e2dff34464ac", "300031b3-3f5c-4990-a64d-e2dff34464ac", value, resWrite =>
            {
                if (resWrite.Status == BLEResponseStatus.Success)
                {
                    _BleInteract.ReadCharacteristics(dv, "000031b3-3f5c-4990-a64d-e2dff34464ac", "400031b3-3f5c-4990-a64d-e2dff34464ac", res =>
                    {
                        if (callback != null)
                        {
                            callback(res);
                        }
                    });
                }
            });
        }




        //RS
        //RS ONLY BEGIN

        public void GetLockStatus(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Unlike ReadLockStatus, this variant stores the lock state through a ushort cast.
            RunGetInfoCommand(dv, "ISLOCKED", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    // The text result is parsed as int and then cast to ushort before it is stored
                    // in IsLocked.
                    dv.IsLocked = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void GetHeaterStatus(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // All getters in this group use the "=" get-info prefix through RunGetInfoCommand. The
            // ids only need to be unique within that prefix: "HT" and "AT" also appear under other
            // prefixes with other meanings.
            RunGetInfoCommand(dv, "HS", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.HeaterStatus = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        public void GetHeaterTemperature(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunGetInfoCommand(dv, "HT", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.HeaterTemperature = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        public void GetAmbientTemperature(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunGetInfoCommand(dv, "AT", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    // This value goes through short rather than ushort, so a reply of "-5" is
                    // stored as -5.
                    dv.AmbientTemperature = (short)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        public void GetBladeGap(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunGetInfoCommand(dv, "BW", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.Thickness = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        public void GetShippmentDate(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunGetInfoCommand(dv, "SD", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    // The value is parsed as int and then cast to ulong. Replies beyond the int
                    // range make int.Parse throw, and a negative reply becomes a very large
                    // unsigned value.
                    dv.ShippmentDate = (ulong)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        public void GetLidStatus(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunGetInfoCommand(dv, "LS", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.LidStatus = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void GetEasyLockStatus(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunGetInfoCommand(dv, "LOCKDATA", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    // The reply is split on '|'. Field 2 is the active flag, and when it is not
                    // "0", field 0 is the limit date, field 1 the duration and field 3 the lock
                    // state. Fewer than three fields, or fewer than four when active, throws
                    // IndexOutOfRangeException.
                    string[] stringParts = res.Result.ToString().Split('|');
                    if (stringParts[2].Equals("0"))
                    {
                        dv.IsActive = false;
                    }else
                    {
                        dv.LimitDate = stringParts[0];
                        // The effective time comes from the last four characters of field 0 with a
                        // colon inserted after two, so a field ending in "1230" gives "12:30".
                        // Field 0 must therefore be at least four characters long.
                        dv.EffectiveTime = stringParts[0].Substring(stringParts[0].Length - 4).Insert(2, ":");
                        dv.Duration = int.Parse(stringParts[1]);
                        dv.IsActive = true;
                        dv.IsLocked = int.Parse(stringParts[3]);
                    }
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        //RS SETTING RS ONLY BEGIN
        
        public void WritePowerOffTime(RibbonModel dv, int minute, BLECharacteristicInteractionDelegate callback)
        {
            // The bounds come from WriteSettingCommandID. A value out of range throws right away,
            // before anything is queued, so the callback never runs.
            if (minute >= WriteSettingCommandID.POWER_OFF_TIME_MIN && minute <= WriteSettingCommandID.POWER_OFF_TIME_MAX)
            {
                RunWriteSettingCommand(dv, "OF", minute.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.PowerOffTime = (ushort)minute;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception("Minute only valid in range 0~60");
            }
        }
        public void WriteBuzzerFlags(RibbonModel dv, BuzzerSettingPopupViewModel newSetting, BLECharacteristicInteractionDelegate callback)
        {
            string stringUpdateFlag = string.Empty;
            // Builds an 8-character string of '0' and '1' flags. The first position is always '0',
            // and the rest follow in a fixed order. For example, only AtPowerOn and BuzzerEnable
            // set gives "01000001".
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, "0");
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, newSetting.AtPowerOn ? "1" : "0");
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, newSetting.AtPowerOff ? "1" : "0");
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, newSetting.AtEndOfHeating ? "1" : "0");
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, newSetting.WhenTheAutoShutdownFunction ? "1" : "0");
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, newSetting.WhenBatteryChargeFunctionStart ? "1" : "0");
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, newSetting.WhenBatteryChargeFunctionEnd ? "1" : "0");
            stringUpdateFlag = string.Format("{0}{1}", stringUpdateFlag, newSetting.BuzzerEnable ? "1" : "0");

            RunWriteSettingCommand(dv, "BF", stringUpdateFlag, res =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    // Reserved is set to false to match the leading '0' that was sent. The model's
                    // event flags are copied from newSetting, and then UpdateBuzzerFlags is
                    // called.
                    dv.Reserved = false;
                    dv.AtPowerOn = newSetting.AtPowerOn;
                    dv.AtPowerOff = newSetting.AtPowerOff;
                    dv.AtEndOfHeating = newSetting.AtEndOfHeating;
                    dv.WhenTheAutoShutdownFunction = newSetting.WhenTheAutoShutdownFunction;
                    dv.WhenBatteryChargeFunctionStart = newSetting.WhenBatteryChargeFunctionStart;
                    dv.WhenBatteryChargeFunctionEnd = newSetting.WhenBatteryChargeFunctionEnd;
                    dv.UpdateBuzzerFlags();
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void WriteBuzzerVolume(RibbonModel dv, int newVolumeLevel,BLECharacteristicInteractionDelegate callback)
        {
            // Volume levels from BUZZER_VOLUME_OFF to BUZZER_VOLUME_MAX are sent as a decimal
            // string under "BV". Anything else throws before queuing.
            if (newVolumeLevel >= WriteSettingCommandID.BUZZER_VOLUME_OFF && newVolumeLevel <= WriteSettingCommandID.BUZZER_VOLUME_MAX)
            {

                RunWriteSettingCommand(dv, "BV", newVolumeLevel.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.BuzzerVolume = (ushort)newVolumeLevel;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception("volume only valid in range 0~10");
            }
        }

        public void WriteHeatLevel(RibbonModel dv, int newHeatLevel, BLECharacteristicInteractionDelegate callback)
        {
            // Heat levels outside HEAT_LEVEL_MIN to HEAT_LEVEL_MAX throw before queuing. Valid
            // ones are sent as "HL".
            if (newHeatLevel >= WriteSettingCommandID.HEAT_LEVEL_MIN && newHeatLevel <= WriteSettingCommandID.HEAT_LEVEL_MAX)
            {

                RunWriteSettingCommand(dv, "HL", newHeatLevel.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.HeatTempuratureLevel = (ushort)newHeatLevel;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception("heat level only valid in range 0~3");
            }
        }

        public void WritePreHeatTemparature(RibbonModel dv, int newPreheatTemparature, BLECharacteristicInteractionDelegate callback)
        {
            if (newPreheatTemparature >= WriteSettingCommandID.PRE_HEAT_LEVEL_MIN && newPreheatTemparature <= WriteSettingCommandID.PRE_HEAT_LEVEL_MAX)
            {
                // "HH" under the "#" write-setting prefix sets the pre-heat temperature. The same
                // id under the "&" execute prefix is HaltHeating, so only the prefix tells them
                // apart.
                RunWriteSettingCommand(dv, "HH", newPreheatTemparature.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.PreHeatTempuratureLevel = (ushort)newPreheatTemparature;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception("preheate only valid in range 0~10");
            }
        }

        public void WriteEcoMode(RibbonModel dv, int newMode, BLECharacteristicInteractionDelegate callback)
        {
            // Accepts only values from the PREHEATE constant to the ECO constant.
            if (newMode >= WriteSettingCommandID.PREHEATE && newMode <= WriteSettingCommandID.ECO)
            {

                RunWriteSettingCommand(dv, "EC", newMode.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.EcoMode = (ushort)newMode;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception("Eco mode only valid in range 0~1");
            }
        }

        public void WriteRegularCompletionTime(RibbonModel dv, int newRegularCompleteTime, BLECharacteristicInteractionDelegate callback)
        {
            // The lower bound here is the literal 1, not a WriteSettingCommandID constant. The
            // upper bound is COMPLETE_TIME_MAX.
            if (newRegularCompleteTime >= 1 && newRegularCompleteTime <= WriteSettingCommandID.COMPLETE_TIME_MAX)
            {
                // "HT" under the "#" prefix is the regular completion time. The same id under "="
                // is read by GetHeaterTemperature.
                RunWriteSettingCommand(dv, "HT", newRegularCompleteTime.ToString(), res =>
                 {
                     if (res.Status == BLEResponseStatus.Success)
                     {
                         dv.RegularCompleteTime = (ushort)newRegularCompleteTime;
                     }
                     if (callback != null)
                     {
                         callback(res);
                     }
                 });
            }
            else
            {
                throw new Exception("Regular Completion time valid only -1~60");
            }
        }

        public void WriteBladeWarning(RibbonModel dv, int newBladeWarningValue, BLECharacteristicInteractionDelegate callback)
        {
            // Only a lower bound is checked. The value is stored as uint on success, while
            // ReadBladeWarning stores the read-back value through a ushort cast.
            if (newBladeWarningValue >= WriteSettingCommandID.BLADE_WARNING_MIN)
            {
                RunWriteSettingCommand(dv, "WB", newBladeWarningValue.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.BladeWarning = (uint)newBladeWarningValue;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception(" Blade warning have to gratter than 0");
            }
        }

        public void WriteBatteryWarningThreshold(RibbonModel dv, int newValue, BLECharacteristicInteractionDelegate callback)
        {
            // Values outside the threshold constants throw before anything is queued.
            if (newValue >= WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MIN && newValue <= WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MAX)
            {
                RunWriteSettingCommand(dv, "WV", newValue.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.BatteryWarningThershold = (ushort)newValue;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception("Invalide value");
            }
        }

        public void WriteHeatTimeExtension(RibbonModel dv, int newValue, BLECharacteristicInteractionDelegate callback)
        {
            // Same range-then-queue pattern under "HE". The model is updated only if the device
            // reports success.
            if (newValue >= WriteSettingCommandID.HEAT_TIME_EXTENSION_MIN && newValue <= WriteSettingCommandID.HEAT_TIME_EXTENSION_MAX)
            {
                RunWriteSettingCommand(dv, "HE", newValue.ToString(), res =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        dv.HeatTimeExtension = (ushort)newValue;
                    }
                    if (callback != null)
                    {
                        callback(res);
                    }
                });
            }
            else
            {
                throw new Exception("Invalide value");
            }
        }

        public void ReadPowerOffTime(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // The read-setting methods use the "%" prefix with no parameter. Each one parses the
            // text reply as a decimal integer into the matching model field.
            RunReadSettingCommand(dv, "OF", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.PowerOffTime = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }
        public void ReadBuzzerFlags(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "BF", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    // The buzzer flag reply is passed to the model as a string, without parsing
                    // here.
                    dv.UpdateBuzzerSetting(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadBuzzerVolume(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "BV", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.BuzzerVolume = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadHeatLevel(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "HL", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.HeatTempuratureLevel = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadPreHeatTemparature(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "HH", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.PreHeatTempuratureLevel = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadMode(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Reads back the value that WriteEcoMode sets through the same "EC" id.
            RunReadSettingCommand(dv, "EC", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.EcoMode = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadRegularCompletionTime(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "HT", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.RegularCompleteTime = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadStripCount(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // "SC" and "ST" have no write-setting counterpart in this class. The strip count is
            // cleared only through ClearStripCount.
            RunReadSettingCommand(dv, "SC", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.StripCount = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadTotalStripCount(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "ST", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.TotalStripCount = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadBladeWarning(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "WB", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.BladeWarning = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadBatteryWarningThreshold(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "WV", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.BatteryWarningThershold = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadHeatTimeExtension(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "HE", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.HeatTimeExtension = (ushort)int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void LedInspectionConfirm(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // The "%" read form of the "CHI" id. LedInspection sends the same id with the "&"
            // execute prefix. The reply is passed to the callback untouched.
            RunReadSettingCommand(dv, "CHI", callback);
        }

        public void MotorInspectionConfirm(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "COI", callback);
        }

        public void BladePositionAdjustmentConfirm(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunReadSettingCommand(dv, "AS", callback);
        }
        //RS SETTING RS ONLY END

        public void ReadLockStatus(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Stores the parsed integer directly in IsLocked, while GetLockStatus sends the same
            // "ISLOCKED" id but casts through ushort first.
            RunGetInfoCommand(dv, "ISLOCKED", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    dv.IsLocked = int.Parse(res.Result.ToString());
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void ReadLockData(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Unlike most wrappers here, the callback runs only on success with a non-null result.
            // A failed read produces no callback at all.
            RunGetInfoCommand(dv, "LOCKDATA", res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    if (callback != null)
                    {
                        callback(res);
                    }
                }
            });
        }
        //RS ACTION BEGIN
       
        //RS ONLY BEGIN
        public void StartHeating(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Execute commands take no parameter and are queued with the "&" prefix. Their replies
            // go to the callback unchanged.
            RunExecuteCommand(dv, "SH", callback);
        }
        
        public void HaltHeating(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "HH", callback);
        }

        public void PowerOff(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "PO", callback);
        }

        public void StartBuzzer(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "SB", callback);
        }

        public void HaltBuzzer(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "HB", callback);
        }

        public void AcceptTermination(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "AT", callback);
        }

        public void ClearStripCount(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "CL", res =>
            {
                // The count is reset only when the reply text is exactly "ACK", compared
                // case-sensitively. Other success replies leave StripCount as it was.
                if (res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.StripCount = 0;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void RestoreToInitialShippingStatus(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "INIT", callback);
        }

        public void ClearARC(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "CLARCCNT", res =>
            {
                // ArcCount is reset under the same exact "ACK" rule as ClearStripCount.
                if (res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.ArcCount = 0;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void BladeRotationRight(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "MS", callback);
        }

        public void BladeRotationLeft(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "MR", callback);
        }
        public void LedInspection(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "CHI", callback);
        }

        public void MotorInspection(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "COI", callback);
        }

        public void BladePositionAdjustment(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "AS", callback);
        }

        public void UpdateBladeHeight(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            RunExecuteCommand(dv, "BH", callback);
        }
        //RS ONLY END

        public void CreateEaseLockPassword(RibbonModel dv, string currentPassword, string password, string effectDate, string effectTime, int duration, BLECharacteristicInteractionDelegate callback)
        {
            // Replaces the last four characters of effectDate with effectTime. An effectDate
            // shorter than four characters throws ArgumentOutOfRangeException before anything is
            // sent.
            string limitDate = effectDate.Substring(0, effectDate.Length - 4) + effectTime;
            // The parameter sent is current password, new password, the literal 1, limit date and
            // duration, joined with '|'.
            string paramsPass = currentPassword + "|" + password + "|" + 1 + "|" + limitDate + "|" + duration;
            RunWriteActionCommand(dv, "LOCKDATA", paramsPass, res =>
            {
                if(res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.Password = password;
                    dv.LimitDate = limitDate;
                    // effectTime is stored exactly as passed, without the colon that
                    // GetEasyLockStatus inserts.
                    dv.EffectiveTime = effectTime;
                    dv.Duration = duration;
                    dv.IsActive = true;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void UnlockFSDevice(RibbonModel dv, string password, BLECharacteristicInteractionDelegate callback)
        {
            // Sends the password with the "PASS" action. Only an exact "ACK" reply clears IsLocked
            // to 0.
            RunWriteActionCommand(dv, "PASS", password, res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.IsLocked = 0;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        public void DisableLockSetting(RibbonModel dv, string password, BLECharacteristicInteractionDelegate callback)
        {
            // Sends the password followed by "|0" under "LOCK". An "ACK" reply marks the lock
            // setting inactive.
            RunWriteActionCommand(dv, "LOCK", password + "|" + 0, res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.IsActive = false;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });

        }

        public void ChangePasswordLock(RibbonModel dv, string password, string newpassword, string limitDate, string effectTime, int duration, BLECharacteristicInteractionDelegate callback)
        {
            string limitDateUse = limitDate.Substring(0, limitDate.Length - 4);
            // Built like CreateEaseLockPassword: the last four characters of limitDate are swapped
            // for effectTime, with the literal 1 between the new password and the date.
            string paramsPass = password + "|" + newpassword + "|" + 1 + "|" + limitDateUse + effectTime + "|" + duration;
            RunWriteActionCommand(dv, "LOCKDATA", paramsPass, res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.Password = newpassword;
                    dv.LimitDate = limitDate;
                    dv.Duration = duration;
                    dv.EffectiveTime = effectTime;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });

        }

        public void ChangeEffectDate(RibbonModel dv, string password, BLECharacteristicInteractionDelegate callback)
        {

            // Sends the password stored in the model, then the new one. The stored password must
            // already be set by an earlier successful lock-data command.
            RunWriteActionCommand(dv, "NEWPASS", dv.Password + "|" + password, res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.Password = password;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });

        }

        public void ChangeLockTime(RibbonModel dv, string password, int duration, BLECharacteristicInteractionDelegate callback)
        {
            // Sends the password and the new duration in minutes under "UNLOCKMIN". The model's
            // Duration changes only on "ACK".
            RunWriteActionCommand(dv, "UNLOCKMIN", password + "|" + duration, res =>
            {
                if (res.Status == BLEResponseStatus.Success && res.Result != null && res.Result.ToString().Equals("ACK"))
                {
                    dv.Duration = duration;
                }
                if (callback != null)
                {
                    callback(res);
                }
            });

        }
        //RS ACTION END

        private void RunGetInfoCommand(RibbonModel dv, string commandID, BLECharacteristicInteractionDelegate callback)
        {
            // The prefix symbol selects the command family: "=" for get-info, "#" for
            // write-setting, "%" for read-setting, and "&" for both actions with a parameter and
            // executes without one.
            string commandText = BLECommand.CreateCommand("=", commandID, null);
            WriteCommand(dv, commandText, callback);
        }

        private void RunWriteSettingCommand(RibbonModel dv, string commandID, string param, BLECharacteristicInteractionDelegate callback)
        {
            string commandText = BLECommand.CreateCommand("#", commandID, param);
            WriteCommand(dv, commandText, callback);
        }

        private void RunWriteActionCommand(RibbonModel dv, string commandID, string param, BLECharacteristicInteractionDelegate callback)
        {
            // Shares the "&" prefix with RunExecuteCommand. The two differ only in whether a
            // parameter is passed.
            string commandText = BLECommand.CreateCommand("&", commandID, param);
            WriteCommand(dv, commandText, callback);
        }

        private void RunReadSettingCommand(RibbonModel dv, string commandID, BLECharacteristicInteractionDelegate callback)
        {
            string commandText = BLECommand.CreateCommand("%", commandID, null);
            WriteCommand(dv, commandText, callback);
        }

        private void RunExecuteCommand(RibbonModel dv, string commandID, BLECharacteristicInteractionDelegate callback)
        {
            string commandText = BLECommand.CreateCommand("&", commandID, null);
            WriteCommand(dv, commandText, callback);
        }

        private void WriteCommand(RibbonModel dv, string command, BLECharacteristicInteractionDelegate callback)
        {
            // convert a string to an UTF-8 encoded byte array
            byte[] byteValue = System.Text.Encoding.UTF8.GetBytes(command);
            // Every text command goes to the same characteristic of the d505 service as a WRITE
            // CommandAction. The BLEResult of that write, whatever it holds, is what the caller's
            // callback receives.
            CommandAction commandAction = new CommandAction(dv, "0000d505-1623-455e-9c02-07c04640b377", "1000d505-1623-455e-9c02-07c04640b377",
                   byteValue, callback, CommandType.WRITE, 2000);
            // Because the command is only queued, this method returns at once. The callback runs
            // later, after all earlier queued entries have finished.
            EnqueueNewCommand(commandAction);
        }

        private void WriteCommandCTCounter(RibbonModel dv, byte[] data, BLECharacteristicInteractionDelegate callback)
        {
            // Queued counterpart of the write half of CommandCTCounter, aimed at the same 3000
            // command characteristic.
            CommandAction commandAction = new CommandAction(dv, "000031b3-3f5c-4990-a64d-e2dff34464ac", "300031b3-3f5c-4990-a64d-e2dff34464ac",
                    data, callback, CommandType.WRITE, 2000);
            EnqueueNewCommand(commandAction);
        }

        private void ReadCommandCTCounter(RibbonModel dv, BLECharacteristicInteractionDelegate callback)
        {
            // Queued READ of the 4000 reply characteristic with no payload. It is used after
            // WriteCommandCTCounter, so queue order puts it after the write.
            CommandAction commandAction = new CommandAction(dv, "000031b3-3f5c-4990-a64d-e2dff34464ac", "400031b3-3f5c-4990-a64d-e2dff34464ac",
                    null, callback, CommandType.READ, 2000);
            EnqueueNewCommand(commandAction);
        }
        private void EnqueueNewCommand(CommandAction newCommand)
        {
            _commandQueue.Enqueue(newCommand);
            // ExecuteFunction is started without await. Each enqueue starts a drain attempt, and
            // attempts that find a command already running or an empty queue just return.
            ExecuteFunction();
        }

        private async Task ExecuteFunction()
        {
            // Each attempt waits 200 ms before it checks the queue, whether it came from an
            // enqueue or from the finally block below.
            await System.Threading.Tasks.Task.Delay(200);
            // Only an attempt that sees IDLE dequeues. That keeps queued commands running one at a
            // time and in FIFO order.
            if (_commandQueue.Count > 0 && _state == MachineState.IDLE)
            {
                CommandAction function = _commandQueue.Dequeue();
                _state = MachineState.EXECUTING;
                try
                {
                    // The command runs against the shared BLE service, and its result is passed to
                    // the entry's callback. An exception from either is written to Debug output
                    // and swallowed.
                    BLEResult result = await function.Execute(_BleInteract);
                    if (function._callback != null)
                    {
                        function._callback.Invoke(result);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                }
                finally
                {
                    // Clearing the callback and returning to IDLE in finally lets the queue
                    // continue even after an exception. The unawaited recursive call then picks up
                    // the next entry.
                    function._callback = null;
                    _state = MachineState.IDLE;
                    ExecuteFunction();
                }
            }
        }

        /// <summary>
        /// Drops every pending entry, and their callbacks never run. It also forces IDLE even if a
        /// command is still being awaited, so a newly queued command can start before that one
        /// completes.
        /// </summary>
        public void ClearCommandQueue()
        {
            lock (_commandQueue)
            {
                _commandQueue.Clear();
            }
            _state = MachineState.IDLE;
        }
    }
}
