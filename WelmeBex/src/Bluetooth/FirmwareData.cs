/*
 * Validates a firmware image and splits it into three sections cut into write-sized blocks. The
 * image starts with a 44-byte header that holds offset and size pairs for host, stack and app at
 * bytes 0, 8 and 16, then a 20-byte checksum at byte 24; the sections follow back to back.
 * TryParseFirmwareData checks the checksum over everything after the header and then the sizes and
 * offsets. Only when no error is recorded does it fill the block lists through CreateDataBlocks.
 */
using System;
using Xamarin.Forms;
using WelmeBex.Utils;
using System.Collections.Generic;

namespace WelmeBex.Bluetooth
{
    /// <summary>
    /// Holds one block's bytes. CreateDataBlocks leaves Index at its default of 0.
    /// </summary>
    public class BlockData
    {
        public byte[] Data;
        public int Index;
        public BlockData()
        {
        }

        public BlockData(byte[] data, int index)
        {
            Data = data;
            Index = index;
        }
    }

    /// <summary>
    /// Result codes for TryParseFirmwareData; Code stays NONE when the image is accepted.
    /// </summary>
    public class ParseFirmwareError
    {
        public static int NONE = 0;
        public static int CHECK_SUM_ERROR = 1;
        public static int FILE_LENGTH_ERROR = 2;
        public static int HOST_LENGTH_ERROR = 3;
        public static int STACK_LENGTH_ERROR = 4;
        public static int APP_LENGTH_ERROR = 5;
        public static int HOST_OFFSET_ERROR = 6;
        public static int STACK_OFFSET_ERROR = 7;
        public static int APP_OFFSET_ERROR = 8;

        public int Code { get; set; }

        public ParseFirmwareError(int code)
        {
            Code = code;
        }

        public ParseFirmwareError()
        {
            Code = ParseFirmwareError.NONE;
        }
    }
    public class FirmwareUpdateData
    {
        public const int MODULE_BLOCK_DATA_LENGTH = 20;
        public const int HOST_BLOCK_DATA_LENGTH = 32;

        /// <summary>
        /// The checksum covers fileData from this byte to the end, and the host section must start
        /// at this offset.
        /// </summary>
        private const int HEADER_LENGTH = 44;
        /// <summary>
        /// Section limits: host and app up to 61,440 bytes each, stack up to 131,072 bytes.
        /// </summary>
        private const int HOST_MAX_LENGTH = 1024 * 60;
        private const int STACK_MAX_LENGTH = 1024 * 128;
        private const int APP_MAX_LENGTH = 1024 * 60;
        private int _hostSize;

        public int HostSize
        {
            get
            {
                return _hostSize;
            }
        }

        /// <summary>
        /// Callers should test error.Code, not firmware. Once the checksum matches, firmware is
        /// created even if a later size or offset check fails, and it then keeps its empty block
        /// lists.
        /// </summary>
        public static void TryParseFirmwareData(byte[] fileData, out ParseFirmwareError error, out FirmwareUpdateData firmware)
        {
            firmware = null;
            error = new ParseFirmwareError(ParseFirmwareError.NONE);
            // A file of 44 bytes or fewer has no section data and gets FILE_LENGTH_ERROR.
            if (fileData != null && fileData.Length > HEADER_LENGTH)
            {
                int dataLenght = fileData.Length - HEADER_LENGTH;

                byte[] remainData = new byte[dataLenght];
                Buffer.BlockCopy(fileData, HEADER_LENGTH, remainData, 0, dataLenght);

                // The stored checksum is compared as BitConverter.ToString text, which is
                // upper-case hex pairs joined by hyphens. The native SHA1 result must use that
                // same form to match.
                String checkSum = DependencyService.Get<INativeApp>().SHA1(remainData);
                byte[] checkSumData = new byte[MODULE_BLOCK_DATA_LENGTH];
                Buffer.BlockCopy(fileData, 24, checkSumData, 0, MODULE_BLOCK_DATA_LENGTH);

                if (BitConverter.ToString(checkSumData, 0).Equals(checkSum)) //Verify CKSUM
                {
                    firmware = new FirmwareUpdateData();

                    byte[] offsetBytes = new byte[4];
                    byte[] sizeBytes = new byte[4];


                    Buffer.BlockCopy(fileData, 0, offsetBytes, 0, 4);
                    Buffer.BlockCopy(fileData, 4, sizeBytes, 0, 4);
                    UInt32 hostOffSetValue = BitConverter.ToUInt32(offsetBytes, 0);
                    // Offsets and sizes are read as unsigned 32-bit values in BitConverter's
                    // platform byte order, and sizes are then cast to int.
                    int hostSize = (int)BitConverter.ToUInt32(sizeBytes, 0);

                    // Each failing check overwrites Code, so when several checks fail the last one
                    // wins. A bad host size together with a bad app offset gives APP_OFFSET_ERROR.
                    if (hostSize > HOST_MAX_LENGTH)
                    {
                        error.Code = ParseFirmwareError.HOST_LENGTH_ERROR;
                    }

                    if (hostOffSetValue != HEADER_LENGTH)
                    {
                        error.Code = ParseFirmwareError.HOST_OFFSET_ERROR;
                    }

                    Buffer.BlockCopy(fileData, 8, offsetBytes, 0, 4);
                    Buffer.BlockCopy(fileData, 12, sizeBytes, 0, 4);
                    UInt32 stackOffSetVal = BitConverter.ToUInt32(offsetBytes, 0);
                    int stackSize = (int)BitConverter.ToUInt32(sizeBytes, 0);

                    if (stackSize > STACK_MAX_LENGTH)
                    {
                        error.Code = ParseFirmwareError.STACK_LENGTH_ERROR;
                    }

                    // Sections must be contiguous. With host 100, stack 200 and app 50 bytes, the
                    // offsets must be 44, 144 and 344.
                    if (stackOffSetVal != ((hostSize) + HEADER_LENGTH))
                    {
                        error.Code = ParseFirmwareError.STACK_OFFSET_ERROR;
                    }

                    Buffer.BlockCopy(fileData, 16, offsetBytes, 0, 4);
                    Buffer.BlockCopy(fileData, 20, sizeBytes, 0, 4);
                    UInt32 appOffSetVal = BitConverter.ToUInt32(offsetBytes, 0);
                    int appSize = (int)BitConverter.ToUInt32(sizeBytes, 0);

                    if (appSize > APP_MAX_LENGTH)
                    {
                        error.Code = ParseFirmwareError.APP_LENGTH_ERROR;
                    }

                    if (appOffSetVal != ((hostSize) + stackSize + HEADER_LENGTH))
                    {
                        error.Code = ParseFirmwareError.APP_OFFSET_ERROR;
                    }

                    // A total that doesn't match the file length is reported as APP_LENGTH_ERROR.
                    // In the example above the file must be 394 bytes.
                    if ((hostSize) + appSize + stackSize + HEADER_LENGTH != fileData.Length)
                    {
                        error.Code = ParseFirmwareError.APP_LENGTH_ERROR;
                    }

                    if (error.Code == ParseFirmwareError.NONE)
                    {
                        //tach host
                        byte[] hostData = new byte[hostSize];
                        // remainData starts at the end of the header, so positions here are the
                        // offsets minus 44: host at 0, stack at hostSize, app at hostSize +
                        // stackSize.
                        Buffer.BlockCopy(remainData, 0, hostData, 0, hostSize);
                        // Host blocks are 32 bytes; stack and app blocks are 20.
                        firmware.HostBlocks = CreateDataBlocks(hostData, HOST_BLOCK_DATA_LENGTH);
                        firmware._hostSize = hostSize;

                        //tach stack
                        byte[] stackData = new byte[stackSize];
                        Buffer.BlockCopy(remainData, hostSize, stackData, 0, stackSize);
                        firmware.StackBlocks = CreateDataBlocks(stackData, MODULE_BLOCK_DATA_LENGTH);

                        //tach app
                        int appStartIdx = hostSize + stackSize;
                        byte[] appData = new byte[appSize];
                        Buffer.BlockCopy(remainData, appStartIdx, appData, 0, appSize);
                        firmware.AppBlocks = CreateDataBlocks(appData, MODULE_BLOCK_DATA_LENGTH);
                    }
                }
                else
                {
                    error.Code = ParseFirmwareError.CHECK_SUM_ERROR;
                }
            }
            else
            {
                error.Code = ParseFirmwareError.FILE_LENGTH_ERROR;
            }
        }

        /// <summary>
        /// Cuts inputData into consecutive blocks of blockSize bytes, with the last block holding
        /// the remainder. Null input, zero blockSize or empty input give an empty list. With 70
        /// bytes and size 32, count is ceil(2.1875) = 3 and the blocks cover bytes 0–31, 32–63 and
        /// 64–69. With 64 bytes, the last block is a full 32 bytes starting at 32.
        /// </summary>
        public static List<BlockData> CreateDataBlocks(byte[] inputData, int blockSize)
        {
            List<BlockData> list = new List<BlockData>();
            if (inputData == null || blockSize == 0)
            {
                return list;
            }

            int totalLength = inputData.Length;
            int count = (int)(Math.Ceiling((1.0) * totalLength / blockSize));

            for (int i = 0; i < count; i++)
            {
                //create block data
                int startIdx = -1;
                int length = blockSize;
                if (i < count - 1)
                {
                    startIdx = blockSize * i;
                }
                else //last
                {
                    // The last block's start is computed back from the end, and it equals i *
                    // blockSize.
                    length = totalLength - (i * blockSize);
                    startIdx = totalLength - length;
                }


                byte[] blockData = new byte[length];
                Buffer.BlockCopy(inputData, startIdx, blockData, 0, length);

                //add to list
                BlockData bl = new BlockData();
                bl.Data = blockData;
                list.Add(bl);

            }
            return list;
        }

        public List<BlockData> HostBlocks = new List<BlockData>();
        public List<BlockData> StackBlocks = new List<BlockData>();
        public List<BlockData> AppBlocks = new List<BlockData>();
    }

}
