/*
 * Drives a firmware update of one selected device over BLE as a singleton state machine and
 * reports to registered listeners. The host section goes first: UpdateFirmware sends an init
 * write, TransferHost writes the 32-byte host blocks one by one, and then a confirm and a load
 * command finish it before listeners get DidFinishUpdate. Stack and app use a second path: a write
 * sets the status OnDfuMode, and the next Discovered event starts the stack blocks, a confirm,
 * then the app blocks. _status is shared by all of it; BLE callbacks set it and connection changes
 * check it, so a dropped link during host transfer parks the update until the device is discovered
 * again. Call SetDeviceTarget and SetFirmware before UpdateFirmware.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using System.Threading.Tasks;
using System.Threading;

using static WelmeBex.Utils.Constants;

namespace WelmeBex.Bluetooth
{
    public class RsFirmwareUpdate
    {
        /// <summary>
        /// Created lazily on first ShareIntance access.
        /// </summary>
        private static RsFirmwareUpdate _shareIntance;

        IBluetoothLE _BleInteract;

        FirmwareUpdateData _firmware;
        TopItemsModel _targetDevice;
        DeviceType _deveiceType;

        /// <summary>
        /// Current step. It starts at Idle and Clear resets it to Idle, the only state in which
        /// UpdateFirmware acts.
        /// </summary>
        UpdateStatus _status;

        /// <summary>
        /// Consecutive failed writes of the current host block; each success and each Clear reset
        /// it.
        /// </summary>
        int _faileTransferBlockCount;
        const int MaxRetryCount = 5;

        /// <summary>
        /// _entityControlCTS stops the host chain and is cancelled by Clear; _smartModuleCTS is
        /// made fresh for each stack or app pass.
        /// </summary>
        CancellationTokenSource _smartModuleCTS;
        CancellationTokenSource _entityControlCTS;

        /// <summary>
        /// Keyed by string, so a caller that adds again with the same key replaces its earlier
        /// listener.
        /// </summary>
        Dictionary<string, IFirmwareUpdate> _listeners = new Dictionary<string, IFirmwareUpdate>();

        public static RsFirmwareUpdate ShareIntance
        {
            get
            {
                if (_shareIntance == null)
                {
                    _shareIntance = new RsFirmwareUpdate();
                }
                return _shareIntance;
            }
        }

        RsFirmwareUpdate()
        {
            _BleInteract = DependencyService.Get<IBluetoothLE>();
        }

        /// <summary>
        /// Clear(true) detaches from the previous target first. The -= before the += keeps a single
        /// subscription even if the same device is set twice.
        /// </summary>
        public void SetDeviceTarget(TopItemsModel dv)
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " SetDeviceTarget " + dv.NickName);
            Clear(true);
            _targetDevice = dv;
            _targetDevice.DidconenctionStateChanged -= ConenctionSateChangeListener;
            _targetDevice.DidconenctionStateChanged += ConenctionSateChangeListener;
        }

        public void SetFirmware(FirmwareUpdateData firmware)
        {
            _firmware = firmware;
        }

        public void SetDeviceType(DeviceType deveiceType)
        {
            _deveiceType = deveiceType;
        }

        /// <summary>
        /// Calls while a transfer is running or waiting for rediscovery are ignored. A missing
        /// target, firmware or ribbon model also does nothing.
        /// </summary>
        public void UpdateFirmware()
        {
            if (_status == UpdateStatus.Idle)
            {
                if (_targetDevice != null && _firmware != null && _targetDevice.GetRibbonModel() != null)
                {
                    // A target that lost its link since it was selected gets no reply to any
                    // write, so it fails on part 1 and waits, as a link loss during the transfer
                    // does, to start again on its next discovery.
                    if (_targetDevice.ConnectionState != BLEState.Discovered)
                    {
                        OnUpdateFailCallback(1);
                        _status = UpdateStatus.WaitHostTransferAgain;
                        return;
                    }
                    StartUpdateHost(_targetDevice.GetRibbonModel(), _firmware);

                }
            }
        }

        public void AddListener(string key, IFirmwareUpdate listener)
        {
            if (_listeners.ContainsKey(key))
            {
                _listeners.Remove(key);
            }

            _listeners.Add(key, listener);
        }

        public void RemoveListener(string key)
        {
            if (_listeners.ContainsKey(key))
            {
                _listeners.Remove(key);
            }
        }

        private void OnStartUpdateCallback()
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " OnStartUpdateCallback " + _targetDevice.NickName);
            if (_listeners != null)
            {
                foreach (IFirmwareUpdate listner in _listeners.Values)
                {
                    listner.OnStartTranfer(_targetDevice);
                }

            }
        }

        private void OnTransferProcessCallback(int totalpart, int partIndex, int totalCount, int didSendCount)
        {
            // The logged percentage uses integer math: 5 of 32 blocks logs 15%.
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " OnTransferProcessCallback " + _targetDevice.NickName + "  " + didSendCount * 100 / totalCount + "%");
            if (_listeners != null)
            {
                foreach (IFirmwareUpdate listner in _listeners.Values)
                {
                    listner.OnUpdateProgress(_targetDevice, totalpart, partIndex, totalCount, didSendCount);
                }

            }
        }

        /// <summary>
        /// Clear(true) runs before listeners are told, so status is already Idle and connection
        /// events no longer reach this class. _targetDevice is kept, so listeners still receive it.
        /// </summary>
        private void DidUpdateFirmwareCallback()
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " DidUpdateFirmwareCallback ");
            Clear(true);

            if (_listeners != null)
            {
                foreach (IFirmwareUpdate listner in _listeners.Values)
                {
                    listner.DidFinishUpdate(_targetDevice);
                }
            }
        }

        private void OnUpdateFailCallback(int partIndex)
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " OnUpdateFailDeviceTargetCallback ");

            if (_listeners != null)
            {
                foreach (IFirmwareUpdate listner in _listeners.Values)
                {
                    listner.OnUpdateFail(_targetDevice, partIndex);
                }
            }
        }

        /// <summary>
        /// Starts the stack and app path only on a discovered link; the rest continues from
        /// ConenctionSateChangeListener.
        /// </summary>
        private async Task UpdateSmartModule()
        {
            if (_targetDevice.ConnectionState == BLEState.Discovered)
            {
                EnterDfuMode(_targetDevice);
            }
        }

        private void InitModuleTransfer(TopItemsModel dv, Action<BLEResult> callback)
        {
            if (dv == null || dv.GetRibbonModel() == null)
            {
                return;
            }

            byte[] initValue = new byte[1];

            // Writes one zero byte to the f7bf3564 characteristic. Only a successful reply moves
            // status to OnInitTransferModule, and the callback runs either way.
            _BleInteract.WriteCharacteristics(dv.GetRibbonModel(), "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0", "f7bf3564-fb6d-4e53-88a4-5e37e0326063", initValue, (BLEResult res) =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    _status = UpdateStatus.OnInitTransferModule;
                }

                if (callback != null)
                {
                    callback(res);
                }
            });
        }

        private void TransferModule(TopItemsModel dv)
        {
            InitModuleTransfer(dv, (BLEResult res) =>
            {
                // Stack and app writes start only after the init write succeeds; on failure
                // nothing more happens here.
                if (res.Status == BLEResponseStatus.Success)
                {
                    TranferStackAndAppData(_targetDevice);
                }
            });
        }

        private void EnterDfuMode(TopItemsModel dv)
        {
            if (dv == null || dv.GetRibbonModel() == null)
            {
                return;
            }

            byte[] dfuCommnad = new byte[1];

            // Status becomes OnDfuMode whatever the reply, so the next Discovered event starts the
            // module transfer.
            _BleInteract.WriteCharacteristics(dv.GetRibbonModel(), "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0", "f7bf3564-fb6d-4e53-88a4-5e37e0326063", dfuCommnad, (BLEResult res) =>
            {
                _status = UpdateStatus.OnDfuMode;
            });
        }

        /// <summary>
        /// Runs on each connection change of the target. Discovered resumes a paused step. A lost
        /// or failed link during host init or host transfer fails part 1 and parks the update.
        /// </summary>
        void ConenctionSateChangeListener()
        {
            if (_targetDevice.ConnectionState == BLEState.Discovered)
            {
                if (_status == UpdateStatus.OnDfuMode)
                {
                    // TransferModule runs on a pool thread after 1 s, so this handler returns
                    // without waiting.
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        TransferModule(_targetDevice);
                    });
                }
                else if (_status == UpdateStatus.WaitHostTransferAgain)
                {
                    DependencyService.Get<INativeApp>().WriteLog("Firmware", " status WaitHostTransferAgain  RE transfer host again");
                    // Status must be Idle first, since UpdateFirmware ignores any other state.
                    _status = UpdateStatus.Idle;
                    UpdateFirmware();
                }
            }
            else if (_targetDevice.ConnectionState == BLEState.Disconnected || _targetDevice.ConnectionState == BLEState.ConnectFail || _targetDevice.ConnectionState == BLEState.PairFail || _targetDevice.ConnectionState == BLEState.Fail)
            {
                if (_status == UpdateStatus.OnInitHostTranfer
                    || _status == UpdateStatus.OnTranferHost)
                {
                    // Clear(false) cancels the host token so the running block chain stops at its
                    // next step, and it keeps this subscription for the rediscovery. Clear resets
                    // status to Idle, so WaitHostTransferAgain is set after it.
                    Clear(false);
                    OnUpdateFailCallback(1);
                    _status = UpdateStatus.WaitHostTransferAgain;
                    DependencyService.Get<INativeApp>().WriteLog("Firmware", " status WaitHostTransferAgain ");
                }
            }
        }

        private async Task TranferStackAndAppData(TopItemsModel rs)
        {
            // Waits 500 ms and makes a new token for each pass. It runs once for the stack section
            // and again for the app section.
            await Task.Delay(500);
            _smartModuleCTS = new CancellationTokenSource();

            // The status picks the section: OnDfuMode or OnInitTransferModule sends stack, and DidTranferStack sends app.
            if (_status == UpdateStatus.OnDfuMode || _status == UpdateStatus.OnInitTransferModule)
            {
                await TransferStackData(rs, _firmware.StackBlocks, _smartModuleCTS.Token, 0);
            }
            else if (_status == UpdateStatus.DidTranferStack)
            {
                await TransferAppData(rs, _firmware.AppBlocks, _smartModuleCTS.Token, 0);
            }
        }

        /// <summary>
        /// Writes block stackBlockIndex, waits 400 ms and starts the next index without awaiting
        /// it. A write that doesn't succeed ends the chain there. Past the last block it sends the
        /// confirm: success sets DidTranferStack and re-enters TranferStackAndAppData for the app
        /// section, and failure restarts the module path.
        /// </summary>
        private async Task TransferStackData(TopItemsModel dv, List<BlockData> stackBlocks, System.Threading.CancellationToken ct, int stackBlockIndex)
        {
            await Task.Run(async () =>
            {
                if (stackBlockIndex < stackBlocks.Count)
                {
                    byte[] blockData = stackBlocks[stackBlockIndex].Data;
                    BLEResult res = await WriteBlockData(dv.GetRibbonModel(), blockData, "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0", "984227f3-34fc-4045-a5d0-2c581f81a153");
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        await Task.Delay(400);
                        int nextIndex = stackBlockIndex + 1;
                        TransferStackData(dv, stackBlocks, ct, nextIndex);
                    }
                }
                else
                {
                    BLEResult confirmRes = await DidSendModuleDataConfirm(dv.GetRibbonModel());
                    if (confirmRes.Status != BLEResponseStatus.Success)
                    {
                        ReTranferModule(dv);
                    }
                    else
                    {
                        _status = UpdateStatus.DidTranferStack;
                        await TranferStackAndAppData(dv);
                    }
                }
            });
        }

        /// <summary>
        /// Works like the stack path but awaits each next block and waits nothing between writes.
        /// After the last block, only a failed confirm acts, by restarting the module path.
        /// </summary>
        private async Task TransferAppData(TopItemsModel dv, List<BlockData> appBlocks, System.Threading.CancellationToken ct, int appBlockIndex)
        {
            if (appBlockIndex < appBlocks.Count)
            {
                byte[] blockData = appBlocks[appBlockIndex].Data;
                BLEResult res = await WriteBlockData(dv.GetRibbonModel(), blockData, "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0", "984227f3-34fc-4045-a5d0-2c581f81a153");
                if (res.Status == BLEResponseStatus.Success)
                {
                    int nextIndex = appBlockIndex + 1;
                    await TransferAppData(dv, appBlocks, ct, nextIndex);
                }
            }
            else
            {
                BLEResult confirmRes = await DidSendModuleDataConfirm(dv.GetRibbonModel());
                if (confirmRes.Status != BLEResponseStatus.Success)
                {
                    ReTranferModule(dv);
                }
            }
        }

        /// <summary>
        /// Resetting to OnDfuMode makes the retry begin again with a new init write and then stack
        /// blocks from index 0.
        /// </summary>
        private void ReTranferModule(TopItemsModel dv)
        {
            _status = UpdateStatus.OnDfuMode;
            TransferModule(dv);
        }

        private Task<BLEResult> DidSendModuleDataConfirm(RibbonModel dv)
        {
            // Writes a single byte of 3 to the f7bf3564 characteristic; the task ends with the
            // write's result.
            byte[] didSendDataConfirmComand = new byte[] { 3 };

            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            _BleInteract.WriteCharacteristics(dv, "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0", "f7bf3564-fb6d-4e53-88a4-5e37e0326063", didSendDataConfirmComand, (BLEResult res) =>
            {
                tcs.SetResult(res);
            });
            return tcs.Task;
        }

        public void CancelUpdateHost()
        {
            Clear(true);
        }

        /// <summary>
        /// Resets status to Idle and the failure count and cancels the host token. With
        /// removeListener true it also detaches from the target's connection events. It is called
        /// with false where the update may resume on rediscovery.
        /// </summary>
        public void Clear(bool removeListener)
        {
            if (_targetDevice != null & removeListener)
            {
                _targetDevice.DidconenctionStateChanged -= ConenctionSateChangeListener;
            }
            _faileTransferBlockCount = 0;
            _status = UpdateStatus.Idle;
            if (_entityControlCTS != null)
            {
                _entityControlCTS.Cancel();
            }
        }

        //all operation
        private async Task StartUpdateHost(RibbonModel dv, FirmwareUpdateData firmware)
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " StartUpdateHost " + dv.DeviceNickName);
            OnStartUpdateCallback();
            // Listeners hear OnStartTranfer before the init write, so a failed init reports a part
            // 1 failure right after the start.
            BLEResult initres = await InitHostTransfer(dv);
            if (initres.Status == BLEResponseStatus.Success)
            {
                // A new token for each host run; Clear cancels only the latest one.
                _entityControlCTS = new CancellationTokenSource();

                TransferHost(dv, firmware, 0, _entityControlCTS.Token);
            }
            else
            {
                OnUpdateFailCallback(1);
            }
        }

        private void TransferHost(RibbonModel dv, FirmwareUpdateData firmware, int blockIdx, CancellationToken ct)
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " TransferHost " + dv.DeviceName);
            // Each step checks the token again, so after Clear the chain stops before the next
            // write. A cancelled token also keeps Task.Run from starting the body.
            if (ct.IsCancellationRequested || dv == null || firmware == null || firmware.HostBlocks == null)
            {
                return;
            }

            Task.Run(async () =>
            {
                if (blockIdx < firmware.HostBlocks.Count)
                {
                    _status = UpdateStatus.OnTranferHost;
                    // Blocks go one at a time, each after the previous write's reply plus 150 ms.
                    BLEResult res = await WriteBlockData(dv, firmware.HostBlocks[blockIdx].Data, "82337f5f-7ddb-4025-9250-3887260bd4fe", "b2835d99-316a-47e8-b80d-f50ded20c54a");
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        // Progress reports part 1 of 3 and the number of blocks sent.
                        OnTransferProcessCallback(3, 1, firmware.HostBlocks.Count, blockIdx + 1);
                        _faileTransferBlockCount = 0;

                        int nextIdx = blockIdx + 1;
                        await Task.Delay(150);
                        TransferHost(dv, firmware, nextIdx, ct);
                    }
                    else
                    {
                        // The same block is retried at once. After 5 failures in a row,
                        // Clear(false) sets Idle and part 1 fails, with the subscription kept.
                        _faileTransferBlockCount++;
                        if (_faileTransferBlockCount >= MaxRetryCount)
                        {
                            Clear(false);
                            OnUpdateFailCallback(1);
                        }
                        else
                        {
                            TransferHost(dv, firmware, blockIdx, ct);
                        }
                    }
                }
                else
                {
                    // After the last block comes the confirm and then the load. confirmRes holds
                    // whichever ran last, so a failure in either goes to the fail branch.
                    BLEResult confirmRes = await DidTranferHostConfirm(dv);
                    if (confirmRes.Status == BLEResponseStatus.Success)
                    {
                        DependencyService.Get<INativeApp>().WriteLog("Firmware", " DidTranferHostConfirm " + dv.DeviceNickName + " success");
                        confirmRes = await LoadHostToDevice(dv);
                    }
                    if (confirmRes.Status != BLEResponseStatus.Success)
                    {
                        Clear(false);
                        OnUpdateFailCallback(1);
                    }
                    else
                    {
                        DidUpdateFirmwareCallback();
                        DependencyService.Get<INativeApp>().WriteLog("Firmware", " DidUpdateFirmwareCallback " + dv.DeviceNickName + " succes s");
                        // On Android only, the connection is closed 1 s after success.
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            await Task.Delay(1000);
                            _BleInteract.CloseConnection(dv.Address);
                        }

                    }
                }
            }, ct).ContinueWith(t =>
            {
            });
        }

        /// <summary>
        /// Status moves to DidLoadNewHost only on a successful reply; the task gets the result
        /// either way.
        /// </summary>
        private Task<BLEResult> LoadHostToDevice(RibbonModel dv)
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " LoadHostToDevice " + dv.DeviceNickName);
            byte[] loadHostCommand = new byte[] { 119 };

            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            _BleInteract.WriteCharacteristics(dv, "82337f5f-7ddb-4025-9250-3887260bd4fe", "75d368d7-0368-436b-bbd8-75bceb932db5", loadHostCommand, (BLEResult res) =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    _status = UpdateStatus.DidLoadNewHost;
                }
                tcs.SetResult(res);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Status moves to DidTranferHost only on a successful reply; the task gets the result
        /// either way.
        /// </summary>
        private Task<BLEResult> DidTranferHostConfirm(RibbonModel dv)
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " DidTranferHostConfirm " + dv.DeviceNickName);
            byte[] didSendDataConfirmComand = new byte[] { 3 };

            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            _BleInteract.WriteCharacteristics(dv, "82337f5f-7ddb-4025-9250-3887260bd4fe", "75d368d7-0368-436b-bbd8-75bceb932db5", didSendDataConfirmComand, (BLEResult res) =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    _status = UpdateStatus.DidTranferHost;
                }
                tcs.SetResult(res);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Writes one zero byte to the 75d368d7 characteristic. Success sets OnInitHostTranfer,
        /// which ConenctionSateChangeListener treats as an update in progress.
        /// </summary>
        private Task<BLEResult> InitHostTransfer(RibbonModel dv)
        {
            DependencyService.Get<INativeApp>().WriteLog("Firmware", " InitHostTransfer " + dv.DeviceNickName);
            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            byte[] initCommand = new byte[1];
            _BleInteract.WriteCharacteristics(dv, "82337f5f-7ddb-4025-9250-3887260bd4fe", "75d368d7-0368-436b-bbd8-75bceb932db5", initCommand, (BLEResult res) =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    _status = UpdateStatus.OnInitHostTranfer;
                }
                tcs.SetResult(res);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Turns the callback write into a task that completes only when the BLE layer calls back.
        /// </summary>
        private Task<BLEResult> WriteBlockData(RibbonModel dv, byte[] blockData, string serviceid, string charID)
        {
            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();

            _BleInteract.WriteCharacteristics(dv, serviceid, charID, blockData, (BLEResult res) =>
            {
                tcs.TrySetResult(res);
            });
            return tcs.Task;
        }
    }
}
