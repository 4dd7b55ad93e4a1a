/*
 * Exposes a USB HID device, found by vendor and product ID, as a non-seekable Stream that carries
 * bytes in fixed 64-byte reports. Enumerate lists matching devices as selectors, and Open picks
 * one, opens it and starts a background poll thread. That thread unpacks each incoming report's
 * payload into a shared byte queue. Read drains that queue under a lock without waiting, while
 * Write splits the caller's bytes into 62-byte payloads and sends one report per payload. Close,
 * or removal of the device, closes the device and stops the poll thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HidLibrary;

namespace Ellenex.HidTerminal
{
    public class HidTerminalCore : Stream
    {
        /// <summary>
        /// Counters that Open resets. Write adds bytes sent, the poll thread adds bytes queued, and
        /// Read adds bytes read and removes them from the queued count.
        /// </summary>
        public HidTerminalStatistic Statistics { get; private set; }
        /// <summary>
        /// Defaults used by the parameterless constructor; the other constructor overwrites both.
        /// </summary>
        private int _vendorId = 0x483;
        private int _deviceId = 0x1803;

        private HidDevice _device;
        
        /// <summary>
        /// Received payload bytes, filled by the poll thread and drained by Read and Flush; every
        /// access goes through _inQueueLock.
        /// </summary>
        Queue<byte> _inQueue = new Queue<byte>(1024);
        private object _inQueueLock;
        private Thread _inPollThread;
        /// <summary>
        /// Replaced with a fresh source on each Open, since a cancelled source stays cancelled and
        /// would stop the new poll loop at once.
        /// </summary>
        private CancellationTokenSource _inPollThreadCancellation = new CancellationTokenSource();
        private int _inPollThreadCtr = 0;

        public event EventHandler DeviceRemoved;

        /// <summary>
        /// Read from the opened device's attributes, not from the configured IDs; it is 0 until
        /// Open has found a device.
        /// </summary>
        public int VendorId
        {
            get
            {
                if (_device != null)
                {
                    return _device.Attributes.VendorId;
                }
                return 0;
            }
        }

        public int ProductId
        {
            get
            {
                if (_device != null)
                {
                    return _device.Attributes.ProductId;
                }
                return 0;
            }
        }

        public HidTerminalCore()
        {
            Statistics = new HidTerminalStatistic();
            _inQueueLock = new Object();
        }

        public HidTerminalCore(int vendorId, int deviceId):this()
        {
            _vendorId = vendorId;
            _deviceId = deviceId;
        }

        /// <summary>
        /// Each selector carries the device's serial number, so passing it to Open targets that one
        /// device rather than the first match.
        /// </summary>
        public List<HidTerminalDeviceSelector> Enumerate()
        {
            var deviceSelectorList = new List<HidTerminalDeviceSelector>();
            var devices = HidDevices.Enumerate(_vendorId, _deviceId);

            if (devices != null)
            {
                foreach (var d in devices)
                {
                    d.ReadSerialNumber(out var sn);
                    var deviceSelector = new HidTerminalDeviceSelector(_vendorId, _deviceId, sn);
                    deviceSelectorList.Add(deviceSelector);
                }
            }

            return deviceSelectorList;
        }

        public void Open()
        {
            Open(null);
        }

        /// <summary>
        /// Returns false when no device matches. A null selector falls back to the configured IDs
        /// without serial matching. The queue is flushed before the poll thread starts, so bytes
        /// from an earlier session are not read.
        /// </summary>
        public bool Open(HidTerminalDeviceSelector devInfo)
        {
            var retVal = false;

            _device = null;

            if (devInfo == null)
            {
                devInfo = new HidTerminalDeviceSelector(_vendorId, _deviceId);
            }
            
            var devices = HidDevices.Enumerate(devInfo.VendorId, devInfo.DeviceId);

            if (devInfo.MatchSerialNumber)
            {
                // If several devices share the serial number, the last one enumerated is kept.
                foreach (var d in devices)
                {
                    d.ReadSerialNumber(out var sn);
                    if(sn.SequenceEqual(devInfo.SerialNumberBytes))
                    {
                        _device = d;
                    }
                }
            }
            else
            {
                var d = devices.FirstOrDefault();
                _device = d;
            }

            if (_device != null)
            {
                _device.OpenDevice();
                _device.Removed += deviceRemovedHandler;
                _device.MonitorDeviceEvents = true;
                Statistics.Reset();

                Flush();

                _inPollThreadCancellation = new CancellationTokenSource();
                _inPollThread = new Thread(inPollThreadRun);
                _inPollThread.Name = "HidTerminal: In Poll Thread";
                _inPollThread.Start();

                Statistics.Reset();
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        public override void Close()
        {
            stop();

            if (_device != null)
            {
                _device.Removed -= deviceRemovedHandler;
                _device.CloseDevice();
            }
        }

        /// <summary>
        /// Never blocks: it copies bytes one at a time from the queue until count bytes are copied
        /// or the queue runs dry, so it returns 0 when nothing has arrived. For example, with 5
        /// bytes queued and count 8, it returns 5.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            bool isEmpty = false;
            int retVal = 0;
            int queuedBytes = 0;

            do
            {
                try
                {
                    lock (_inQueueLock)
                    {
                        if (_inQueue.Count > 0)
                        {
                            buffer[offset+retVal] = _inQueue.Dequeue();
                            retVal++;

                            Statistics.AddRead(1);
                            Statistics.RemoveBytesRxBuffer(1);
                        }
                        else
                        {
                            isEmpty = true;
                        }

                        queuedBytes = _inQueue.Count;
                    }
                }
                catch (InvalidOperationException)
                {
                    //Protects against queue empty during lock - shall not happen, but to be safe to not lose status communication
                    isEmpty = true;
                }
            } while (retVal < count && queuedBytes > 0 && !isEmpty );

            return retVal;
        }

        public void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Each 64-byte report holds the report ID, a length byte and up to 62 payload bytes, and
        /// unused bytes stay zero. For example, count 130 gives 130/62 = 2 chunks plus one for the
        /// remainder of 6, so the payloads are 62, 62 and 6 bytes. Nothing is sent while no device
        /// is open.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Max payload 62 bytes
            var chunkCount = count / 62;
            if ((count % 62) != 0)
            {
                chunkCount++;
            }

            for (var c = 0; c < chunkCount; c++)
            {
                if (_device != null)
                {
                    var outBuffer = new byte[64];
                    var remainingLength = count - c * 62;
                    var len = Math.Min(remainingLength, 62);

                    outBuffer[0] = 0x2; // HID Report Id 2
                    outBuffer[1] = (byte)len; // Length of the payload data

                    // Chunk c starts at offset + c*62 in the caller's buffer.
                    Array.Copy(buffer, (offset + c * 62), outBuffer, 2, len);

                    if (_device.Write(outBuffer))
                    {
                        // Each successful chunk adds its own payload length.
                        Statistics.AddSent(len);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by Close and the removal handler. After cancelling, Join waits for the poll loop
        /// to see the cancellation and exit.
        /// </summary>
        private void stop()
        {
            if ((_device != null) && (_device.IsOpen))
            {
                _device.CloseDevice();
            }

            _inPollThreadCancellation.Cancel();

            if ((_inPollThread != null) && (_inPollThread.IsAlive))
            {
                _inPollThread.Join();
            }
        }

        /// <summary>
        /// Runs when the device is reported removed; the poll thread is stopped before subscribers
        /// are told.
        /// </summary>
        private void deviceRemovedHandler()
        {
            stop();
            DeviceRemoved?.Invoke(this, EventArgs.Empty);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;

        /// <summary>
        /// Only discards received bytes not yet read. Write hands each report to the device
        /// directly, so there is nothing to push out on the write side.
        /// </summary>
        public override void Flush()
        {
            lock (_inQueueLock)
            {
                _inQueue.Clear();
            }
        }

        public override long Length => throw new NotSupportedException();

        public override long Position { get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Loops until cancellation, reading whatever the device has produced into a 10 KiB buffer;
        /// one read may return several 64-byte reports at once.
        /// </summary>
        void inPollThreadRun()
        {
            var inBuffer = new byte[10 * 1024]; // Huge input buffer to accommodate debugging windows, which dump batched input occasionally
            _inPollThreadCtr++;
            while (!_inPollThreadCancellation.IsCancellationRequested)
            {
                if (_device != null)
                {
                    int bytesRead = _device.ReadRawData(inBuffer);
                    if (bytesRead > 0)
                    {
                        // Reports are exact 64 bytes of length - fixed size by USB descriptors on both ends
                        if (bytesRead % 64 != 0)
                        {
                            throw new Exception();
                        }

                        // Bytes read into inBuffer
                        int totalReportsToProcess = bytesRead / 64;
                        // Process these read bytes grouped within 64 bytes chunks
                        for (uint reportsProcessed = 0; reportsProcessed < totalReportsToProcess; reportsProcessed++)
                        {
                            // Byte 1 of each report is its payload length and the payload starts
                            // at byte 2, the same layout Write builds; the report ID in byte 0 is
                            // not checked here. For example, a second report with length 3 queues
                            // inBuffer[66..68].
                            var payloadLength = inBuffer[64*reportsProcessed + 1];
                            for(var i=2; i<(payloadLength+2); i++)
                            {
                                // Taking the lock per byte lets Read interleave with a long batch
                                // instead of waiting for the whole batch to finish.
                                lock (_inQueueLock)
                                {
                                    _inQueue.Enqueue(inBuffer[64 * reportsProcessed + i]);
                                    Statistics.AddBytesRxBuffer(1);
                                }
                            }
                        }
                    }
                }
            }
            _inPollThreadCtr--;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
