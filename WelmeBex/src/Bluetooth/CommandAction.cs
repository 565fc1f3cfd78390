/*
 * Wraps one BLE characteristic read or write in a task that ends with the device's result or,
 * after a delay, with a Timeout result. Execute starts the call and a timer together, and
 * whichever finishes first completes the shared TaskCompletionSource; the BLE callback also
 * cancels the timer's token. Each Execute call replaces the completion source and token, so only
 * the latest call's task is fed.
 */
using System;
using System.Threading.Tasks;

namespace WelmeBex.Bluetooth
{
    public class CommandAction
    {
        private RibbonModel _device;
        private byte[] _commandData;
        private String _serviceID;
        private string _characteristicID;
        public BLECharacteristicInteractionDelegate _callback;
        private int _delayTimeout;
        public CommandType Type;
        /// <summary>
        /// Pending result of the latest Execute. It is null until Execute runs, so CancleAction
        /// does nothing before then.
        /// </summary>
        private TaskCompletionSource<BLEResult> tcs;
        System.Threading.CancellationTokenSource _cancelToken;

        public CommandAction(RibbonModel dv, string serviceId, string characteristiID, byte[] commandData, BLECharacteristicInteractionDelegate callback, CommandType type, int delayTimeout = 2000)
        {
            _device = dv;
            _commandData = commandData;
            _callback = callback;
            _serviceID = serviceId;
            _characteristicID = characteristiID;
            Type = type;
            _delayTimeout = delayTimeout;
        }

        public void CancleAction()
        {
            if (tcs != null)
            {
                tcs.SetCanceled();
            }
        }

        public Task<BLEResult> Execute(IBluetoothLE _BleInteract)
        {
            tcs = new TaskCompletionSource<BLEResult>();

            _cancelToken = new System.Threading.CancellationTokenSource();
            // For a type other than WRITE or READ, no call is made and the returned task stays
            // pending unless CancleAction runs.
            if (Type == CommandType.WRITE)
            {
                _BleInteract.WriteCharacteristics(_device, _serviceID, _characteristicID, _commandData, (BLEResult res) =>
                {
                    // A pending completion source reports WaitingForActivation. Any other status
                    // means the timeout or a cancel already completed it, so the late reply is
                    // dropped.
                    if (tcs.Task.Status == TaskStatus.WaitingForActivation)
                    {
                        tcs.TrySetResult(res);
                    }
                    _cancelToken.Cancel();
                });

                CheckTimeout();
            }
            else if (Type == CommandType.READ)
            {
                _BleInteract.ReadCharacteristics(_device, _serviceID, _characteristicID, (BLEResult res) =>
                {
                    if (tcs.Task.Status == TaskStatus.WaitingForActivation)
                    {
                        tcs.TrySetResult(res);
                    }
                    _cancelToken.Cancel();
                });

                CheckTimeout();
            }

            return tcs.Task;
        }

        /// <summary>
        /// Waits the full _delayTimeout (2000 ms by default) whatever the token, since Task.Delay
        /// gets none. It then throws if the reply already cancelled the token, and otherwise sets a
        /// Timeout result with a null payload.
        /// </summary>
        private async System.Threading.Tasks.Task CheckTimeout()
        {
            await Task.Run(async () =>
            {
                await Task.Delay(_delayTimeout);

                _cancelToken.Token.ThrowIfCancellationRequested();
                if (tcs.Task.Status == TaskStatus.WaitingForActivation)
                {
                    tcs.TrySetResult(new BLEResult()
                    {
                        Result = null,
                        Status = BLEResponseStatus.Timeout
                    });
                }
            }, _cancelToken.Token);
        }
    }
}
