// Part of the device stand-ins in stubs/ (no vendor counterpart): the sensor core of a simulated
// camera, which answers the SensorCommand requests (CMD0, CMD1, hex Data) that
// NORVAVANNet2RIRCamera and OWBZUsbRIRCamera pass through PostSensorCommand. A command with CMD1
// below 0x80 writes register CMD1, and CMD1 | 0x80 reads it back; a few commands act instead of
// storing (NUC steps, core init, focus motor, bad-point pages, LUT blocks, core temperature).
using System;
using System.Collections.Generic;
using System.Text;

namespace NORVAVAN.NetSDK
{
    internal class SimulatedSensorCore
    {
        public const Byte STATUS_OK = 0x00;
        public const Byte STATUS_ERROR = 0x01;

        private const Int32 LUT_BLOCK_SIZE = 256;
        private const Int32 BAD_POINT_PAGE_SIZE = 256;

        private readonly Dictionary<Int32, Byte[]> Registers = new Dictionary<Int32, Byte[]>();
        /// <summary>
        /// LUT blocks (as written with 72; read back with f3 in the read layout) and base temperatures (as written with 61) per lens and
        /// range, keyed lens * 256 + range (0-based).
        /// </summary>
        private readonly Dictionary<Int32, Byte[]> LUTBlocks = new Dictionary<Int32, Byte[]>();
        private readonly Dictionary<Int32, Byte[]> BaseTemperatures = new Dictionary<Int32, Byte[]>();
        private readonly List<Byte> BadPointsWriting = new List<Byte>();
        private Byte[] BadPoints = new Byte[0];
        private Byte[] BadPointsFlash = new Byte[0];
        private Int32 BadPointsReadPage;
        private Int32 CoreLens;
        private Int32 CoreRange;
        private Int32 NUCStep;
        public Int32 FocusMotion { get; private set; }
        private readonly Int32 FirmwareNameRegister;

        /// <summary>
        /// firmwareNameRegister is the read command (0xfd or 0xfe) at which this core's firmware
        /// name is kept.
        /// </summary>
        public SimulatedSensorCore(String model, String seriesNo, String firmwareName, String firmwareVersion, Int32 firmwareNameRegister)
        {
            FirmwareNameRegister = firmwareNameRegister & 0x7f;
            Registers[0x7b] = Text(model, 32);
            Registers[0x78] = Text(seriesNo, 32);
            Registers[0x79] = Text("CORE-HW-A", 32);
            Registers[FirmwareNameRegister] = Text(firmwareName, 32);
            Registers[0x7c] = Text(firmwareVersion, 32);
            Registers[0x77] = Text(seriesNo + "-S", 16);
            Registers[0x6a] = new Byte[] { 0x00, 0x01 };
            Registers[0x60] = new Byte[] { 0x00, 0x00 };
            Registers[0x61] = new Byte[] { 25, 0 };
        }

        private static Int32 Word(Byte[] data, Int32 at)
        {
            return data[at] << 8 | data[at + 1];
        }

        /// <summary>
        /// A text field of a fixed length: UTF-8, padded with NULs.
        /// </summary>
        internal static Byte[] Text(String text, Int32 length)
        {
            Byte[] buffer = new Byte[length];
            Byte[] bytes = Encoding.UTF8.GetBytes(text ?? String.Empty);
            Array.Copy(bytes, buffer, Math.Min(length, bytes.Length));
            return buffer;
        }

        /// <summary>
        /// Keeps the lens tag block (read back with ca) in step with the camera's lens list.
        /// </summary>
        public void SetLensTags(Int32[] rangeCounts)
        {
            Byte[] block = new Byte[256];
            block[0] = (Byte)rangeCounts.Length;
            for (Int32 i = 0; i < rangeCounts.Length && 1 + i * 16 + 17 <= block.Length; i++)
            {
                block[1 + i * 16] = (Byte)rangeCounts[i];
                Byte[] tag = Encoding.ASCII.GetBytes("LENS-TAG-" + (i + 1));
                Array.Copy(tag, 0, block, 2 + i * 16, tag.Length);
            }
            Registers[0x4a] = block;
        }

        /// <summary>
        /// Core temperature in °C, drifting slowly around 32 °C.
        /// </summary>
        private static Single CoreTemperature()
        {
            return (Single)(32.0 + 1.5 * Math.Sin(SimulatedScene.Now / 60.0));
        }

        /// <summary>
        /// Signed whole degrees in byte 0 (two's complement) and 1/256 fractions in byte 1.
        /// </summary>
        private static Byte[] FixedPoint(Single value)
        {
            Int32 v = (Int32)Math.Floor(value * 256.0);
            return new Byte[] { (Byte)((v >> 8) & 0xff), (Byte)(v & 0xff) };
        }

        /// <summary>
        /// Runs one command. selectedLens/selectedRange (0-based) are the camera's current
        /// selection, to which a LUT block write applies. Returns the status byte; data is the reply.
        /// </summary>
        public Byte Command(Byte cmd0, Byte cmd1, Byte[] data, Int32 selectedLens, Int32 selectedRange, out Byte[] reply)
        {
            reply = new Byte[0];
            if (cmd0 == 0x75)
                return BadPointMemory(cmd1, data, out reply);
            if (cmd0 == 0x00 && cmd1 < 0x80)
                return FocusMotor(cmd1, data);
            if (cmd1 >= 0x80)
                return Read(cmd1, data, out reply);
            return Write(cmd1, data, selectedLens, selectedRange);
        }

        private Byte FocusMotor(Byte cmd1, Byte[] data)
        {
            if (data.Length != 2)
                return STATUS_ERROR;
            if (cmd1 == 0x60 && data[1] == 0xff)
            {
                FocusMotion = 0;
                return STATUS_OK;
            }
            if (cmd1 == 0x61 && data[1] <= 2)
            {
                // 0 stops, 1 drives far, 2 drives near.
                FocusMotion = data[1] == 1 ? 1 : data[1] == 2 ? -1 : 0;
                return STATUS_OK;
            }
            return STATUS_ERROR;
        }

        private Byte BadPointMemory(Byte cmd1, Byte[] data, out Byte[] reply)
        {
            reply = new Byte[0];
            switch (cmd1)
            {
                case 0xc0:
                    BadPointsWriting.Clear();
                    return STATUS_OK;
                case 0xc7:
                    if (data.Length != BAD_POINT_PAGE_SIZE)
                        return STATUS_ERROR;
                    BadPointsWriting.AddRange(data);
                    return STATUS_OK;
                case 0xc8:
                    BadPoints = BadPointsWriting.ToArray();
                    return STATUS_OK;
                case 0xe0:
                    BadPointsReadPage = 0;
                    return STATUS_OK;
                case 0xe1:
                    reply = new Byte[BAD_POINT_PAGE_SIZE];
                    Int32 offset = BadPointsReadPage * BAD_POINT_PAGE_SIZE;
                    if (offset < BadPoints.Length)
                        Array.Copy(BadPoints, offset, reply, 0, Math.Min(BAD_POINT_PAGE_SIZE, BadPoints.Length - offset));
                    BadPointsReadPage++;
                    return STATUS_OK;
                case 0xe2:
                    return STATUS_OK;
            }
            return STATUS_ERROR;
        }

        private Byte Write(Byte cmd1, Byte[] data, Int32 selectedLens, Int32 selectedRange)
        {
            switch (cmd1)
            {
                case 0x49:
                    // Store bad points to flash.
                    BadPointsFlash = BadPoints;
                    return STATUS_OK;
                case 0x6f:
                    // Store parameters to flash: the registers already hold them and are kept.
                    return STATUS_OK;
                case 0x62:
                    if (data.Length != 4)
                        return STATUS_ERROR;
                    CoreLens = data[0];
                    CoreRange = data[1];
                    return STATUS_OK;
                case 0x65:
                    if (data.Length < 2 || data[0] != 0x00)
                        return STATUS_ERROR;
                    if (data[1] == 0xf0 && data.Length == 4)
                    {
                        CoreLens = data[2];
                        CoreRange = data[3];
                        NUCStep = 0;
                        return STATUS_OK;
                    }
                    if (data[1] == 0xf1 && data.Length == 2)
                    {
                        NUCStep = 1;
                        return STATUS_OK;
                    }
                    if (data[1] == 0xf2 && data.Length == 2 && NUCStep == 1)
                    {
                        NUCStep = 0;
                        return STATUS_OK;
                    }
                    return STATUS_ERROR;
                case 0x72:
                    {
                        // Written block: vMax, vMin, then the counts from byte 4; at 128 the
                        // precision, at 130 the number of points, temperatures from 132 (all
                        // big-endian words).
                        if (data.Length != LUT_BLOCK_SIZE)
                            return STATUS_ERROR;
                        Int32 count = Word(data, 130);
                        if (4 + 2 * count > 128 || 132 + 2 * count > LUT_BLOCK_SIZE)
                            return STATUS_ERROR;
                        LUTBlocks[selectedLens * 256 + selectedRange] = (Byte[])data.Clone();
                        return STATUS_OK;
                    }
                case 0x61:
                    if (data.Length != 2)
                        return STATUS_ERROR;
                    BaseTemperatures[CoreLens * 256 + CoreRange] = (Byte[])data.Clone();
                    Registers[0x61] = (Byte[])data.Clone();
                    return STATUS_OK;
                case 0x60:
                case 0x6a:
                    if (data.Length != 2)
                        return STATUS_ERROR;
                    break;
            }
            Registers[cmd1] = (Byte[])data.Clone();
            return STATUS_OK;
        }

        private Byte Read(Byte cmd1, Byte[] data, out Byte[] reply)
        {
            reply = new Byte[0];
            Byte[] value;
            switch (cmd1)
            {
                case 0xc9:
                    // Load bad points from flash.
                    BadPoints = BadPointsFlash;
                    return STATUS_OK;
                case 0xf4:
                    reply = FixedPoint(CoreTemperature());
                    return STATUS_OK;
                case 0xe6:
                case 0xe7:
                case 0xe8:
                case 0xe9:
                    {
                        Byte[] p = Parameters(CoreLens, CoreRange);
                        Int32 at = cmd1 == 0xe6 ? 0 : cmd1 == 0xe7 ? 2 : cmd1 == 0xe8 ? 4 : 5;
                        reply = cmd1 == 0xe8 ? new Byte[] { 0, p[4] } : new Byte[] { p[at], p[at + 1] };
                        return STATUS_OK;
                    }
                case 0xe3:
                    if (data.Length != 2)
                        return STATUS_ERROR;
                    reply = Parameters(data[0], data[1]);
                    return STATUS_OK;
                case 0xe2:
                    if (data.Length != 2)
                        return STATUS_ERROR;
                    if (!BaseTemperatures.TryGetValue(data[0] * 256 + data[1], out value))
                        value = Registers[0x61];
                    reply = new Byte[] { data[0], data[1], value[0], value[1] };
                    return STATUS_OK;
                case 0xf3:
                    {
                        if (data.Length != 2 || !LUTBlocks.TryGetValue(data[0] * 256 + data[1], out value))
                            return STATUS_ERROR;
                        // Read block: lens and range, vMax at 2, vMin at 4, the counts from 6, the
                        // precision as one byte at 130, the number of points at 131 and the
                        // temperatures from 133 (as many as fit).
                        Int32 count = Word(value, 130);
                        reply = new Byte[LUT_BLOCK_SIZE];
                        reply[0] = data[0];
                        reply[1] = data[1];
                        Array.Copy(value, 0, reply, 2, 4 + 2 * count);
                        reply[130] = (Byte)Word(value, 128);
                        Int32 fit = Math.Min(count, (LUT_BLOCK_SIZE - 133) / 2);
                        reply[131] = (Byte)(fit >> 8);
                        reply[132] = (Byte)fit;
                        Array.Copy(value, 132, reply, 133, 2 * fit);
                        return STATUS_OK;
                    }
            }
            if (!Registers.TryGetValue(cmd1 & 0x7f, out value))
                return STATUS_ERROR;
            reply = (Byte[])value.Clone();
            return STATUS_OK;
        }

        /// <summary>
        /// The core's detector parameters for a lens and range: FID and VSK (big-endian words),
        /// gain (one byte), integration time (big-endian word at 5), and one spare byte.
        /// </summary>
        private static Byte[] Parameters(Int32 lens, Int32 range)
        {
            Int32 fid = 2600 + 40 * range + 10 * lens;
            Int32 vsk = 1800 + 25 * range;
            Int32 gain = 2 + range;
            Int32 integration = 120 - 20 * range;
            return new Byte[] { (Byte)(fid >> 8), (Byte)fid, (Byte)(vsk >> 8), (Byte)vsk, (Byte)gain, (Byte)(integration >> 8), (Byte)integration, 0 };
        }
    }
}
