// DeviceStandIn: stands in for the measuring device that FeelConsumerTool configures over a serial
// port (no such device is at hand here). This file holds the device's state and answers one request
// payload; Program.cs does the framing on the port. It is an independent peer written from the
// device telegram table, not from the program's structs: requests are read and replies written
// field by field, packed and little-endian, strings as fixed-length ASCII padded with zero bytes.
// A write changes the state that later reads return.
using System.Text;

namespace DeviceStandIn
{
    public class Device
    {
        public class Sensor
        {
            public bool b_Fitted = true;
            public string s_Typ = "", s_Unit = "", s_CustomerUnit = "", s_Version = "1.0";
            public float[] fAr_Range = { 0, 100 }, fAr_CustomerRange = { 0, 100 };
            public int[] i32Ar_LinPoints = { 0, 0, 10000, 10000 };
            public int[] i32Ar_Route = { 0, 1 };
            public int i32_TimeConstant = 1;
            public byte ui8_Status;
            public float f_Value;
        }

        public class Output
        {
            public int i32_Source;
            public bool b_Mounted = true;
            public string s_Unit = "mV", s_Version = "1.0";
            public int[] i32Ar_Range = { 0, 10000 };
        }

        public class LimitSensor
        {
            public bool b_Active, b_Both = true, b_Inverted;
            public short i16_Lower = -1000, i16_Upper = 1000;
        }

        public class Limit
        {
            public bool b_Active;
            public LimitSensor[] Sensors = Enumerable.Range(0, 6).Select(i => new LimitSensor()).ToArray();
        }

        // Error answers: the second feedback byte '?', the third the code.
        class Refused(char code) : Exception
        {
            public byte ui8_Code = (byte)code;
        }

        // A test sets this to have the next request, whatever it is, answered busy once.
        public bool b_AnswerNextBusy;

        public string s_Software = "2.1.0", s_Pcb = "PCB 1.3", s_Sn = "SN-000417", s_SnCustomer = "", s_TypKey = "TK-6S-A";
        public int i32_PartNumber = 10417;
        public ushort ui16_Ventilation = 30, ui16_Aeration = 20;
        public bool b_AutoZeroing = true;
        public uint ui32_AutoZeroingTime = 3600;

        // Sensors 0..5: VOC, temperature, humidity, pressure, CO2 (not fitted), flow.
        public Sensor[] Sensors =
        {
            new() { s_Typ = "VOC", s_Unit = "VOC", s_CustomerUnit = "VOC", fAr_Range = new[] { 0f, 500f }, fAr_CustomerRange = new[] { 0f, 500f }, f_Value = 100 },
            new() { s_Typ = "Temperature", s_Unit = "degC", s_CustomerUnit = "degC", fAr_Range = new[] { -20f, 80f }, fAr_CustomerRange = new[] { 0f, 50f }, f_Value = 21.5f },
            new() { s_Typ = "Humidity", s_Unit = "%rH", s_CustomerUnit = "%rH", f_Value = 45 },
            new() { s_Typ = "Pressure", s_Unit = "Pa", s_CustomerUnit = "hPa", fAr_Range = new[] { -500f, 500f }, fAr_CustomerRange = new[] { -5f, 5f }, f_Value = 0.25f },
            new() { b_Fitted = false, s_Typ = "CO2", s_Unit = "ppm", s_CustomerUnit = "ppm", fAr_Range = new[] { 0f, 5000f } },
            new() { s_Typ = "Flow", s_Unit = "Pa", s_CustomerUnit = "m^3/h", fAr_Range = new[] { 0f, 1000f }, fAr_CustomerRange = new[] { -20f, 100f }, i32_TimeConstant = 2, f_Value = 42 },
        };
        // Settings of the flow sensor (sensor 5 only).
        public float f_kFactor = 36, f_AbsPressure = 101325, f_Area = 0.0314f, f_Temperature = 20;
        public int i32_Formula = 1, i32_LowFlowSuppression = 250;

        public Output[] Outputs = new[] { 0, 1, 2, 3, 5 }.Select(s => new Output { i32_Source = s }).ToArray();
        // Limit contacts 4 (active, watching the temperature) and 5.
        public Limit[] Limits = { new() { b_Active = true, Sensors = { [1] = new() { b_Active = true, i16_Lower = -500, i16_Upper = 3000 } } }, new() };

        public uint[] ui32Ar_Colors = { 0x000000, 0x00FF00, 0xFF0000, 0x808080, 0x202020, 0xFFFFFF, 0xFFFFFF, 0xC0C0C0, 0xFFFFFF, 0x404040 };
        public byte[] ui8Ar_SensorOrder = { 0, 1, 2, 6, 6, 6 };

        private readonly long i64_Start = Environment.TickCount64;

        /// <summary>
        /// Request payload: three command characters, then the address bytes (read) or the
        /// written data. Reply payload: three feedback bytes, then the data of a read.
        /// </summary>
        public byte[] Handle(byte[] request)
        {
            byte ui8_Any = request.Length > 0 ? request[0] : (byte)'W';
            if (b_AnswerNextBusy)
            {
                b_AnswerNextBusy = false;
                return new[] { ui8_Any, (byte)'>', (byte)'!' };
            }
            int i32_CmdLength = Math.Min(3, request.Length);
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            var r = new BinaryReader(new MemoryStream(request, i32_CmdLength, request.Length - i32_CmdLength));
            try
            {
                w.Write(request, 0, i32_CmdLength);
                Answer(Encoding.ASCII.GetString(request, 0, i32_CmdLength), request.Length, r, w);
                return reply.ToArray();
            }
            catch (Refused e)
            {
                return new[] { ui8_Any, (byte)'?', e.ui8_Code };
            }
        }

        private void Answer(string s_Cmd, int n, BinaryReader r, BinaryWriter w)
        {
            Sensor s;
            Output o;
            LimitSensor ls;
            switch (s_Cmd)
            {
                case "ASD":
                    Size(n, 4); Device0(r, w);
                    Text(w, s_Software, 12); Text(w, s_Pcb, 10); Text(w, s_Sn, 20); Text(w, s_SnCustomer, 20); Text(w, s_TypKey, 30);
                    w.Write(i32_PartNumber);
                    break;
                case "AVD":
                    Size(n, 4); Device0(r, w);
                    w.Write(ui16_Ventilation); w.Write(ui16_Aeration); w.Write(b_AutoZeroing); w.Write(ui32_AutoZeroingTime);
                    break;
                case "ACS":
                    Size(n, 24); Device0(r, null);
                    s_SnCustomer = Text(r, 20);
                    break;
                case "SCs":
                    s = SensorOf(n, r, w);
                    w.Write(s.b_Fitted ? 1 : 0);
                    break;
                case "SCD":
                    s = SensorOf(n, r, w);
                    Text(w, s.s_Typ, 20); Text(w, s.s_Unit, 10); Text(w, s.s_Version, 10);
                    foreach (float f in s.fAr_Range) w.Write(f);
                    foreach (int i in s.i32Ar_LinPoints) w.Write(i);
                    foreach (int i in s.i32Ar_Route) w.Write(i);
                    break;
                case "SMM":
                    s = SensorOf(n, r, w);
                    Text(w, s.s_CustomerUnit, 10);
                    foreach (float f in s.fAr_CustomerRange) w.Write(f);
                    break;
                case "SST":
                    w.Write(SensorOf(n, r, w).i32_TimeConstant);
                    break;
                case "SMR":
                    s = SensorOf(n, r, w);
                    Text(w, s.s_CustomerUnit, 10); w.Write(s.ui8_Status); w.Write(s.f_Value); w.Write((uint)(Environment.TickCount64 - i64_Start));
                    break;
                case "SFK": FlowSensor(n, r, w); w.Write(f_kFactor); break;
                case "SFP": FlowSensor(n, r, w); w.Write(f_AbsPressure); break;
                case "SFA": FlowSensor(n, r, w); w.Write(f_Area); break;
                case "SFT": FlowSensor(n, r, w); w.Write(f_Temperature); break;
                case "SFF": FlowSensor(n, r, w); w.Write(i32_Formula); break;
                case "SFS": FlowSensor(n, r, w); w.Write(i32_LowFlowSuppression); break;
                case "OCS":
                    if (n == 24)
                    {
                        Device0(r, null);
                        foreach (Output output in Outputs) output.i32_Source = r.ReadInt32();
                    }
                    else
                    {
                        Size(n, 4); Device0(r, w);
                        foreach (Output output in Outputs) w.Write(output.i32_Source);
                    }
                    break;
                case "OCa":
                    Size(n, 4);
                    w.Write(OutputOf(r, w).b_Mounted ? 1 : 0);
                    break;
                case "OCD":
                    Size(n, 4);
                    o = OutputOf(r, w);
                    Text(w, o.s_Unit, 10); Text(w, o.s_Version, 10);
                    foreach (int i in o.i32Ar_Range) w.Write(i);
                    break;
                case "OCr":
                    Size(n, 22);
                    o = OutputOf(r, null);
                    o.s_Unit = Text(r, 10);
                    o.i32Ar_Range = new[] { r.ReadInt32(), r.ReadInt32() };
                    break;
                case "LCL":
                    Size(n, 4);
                    w.Write(LimitOf(r, w).b_Active ? 1 : 0);
                    break;
                case "LCS":
                    if (n == 9)
                    {
                        LimitSensorOf(r, null).b_Active = r.ReadInt32() == 1;
                    }
                    else
                    {
                        Size(n, 5);
                        w.Write(LimitSensorOf(r, w).b_Active ? 1 : 0);
                    }
                    break;
                case "LCV":
                    if (n == 11)
                    {
                        ls = LimitSensorOf(r, null);
                        ls.b_Both = r.ReadBoolean(); ls.b_Inverted = r.ReadBoolean(); ls.i16_Lower = r.ReadInt16(); ls.i16_Upper = r.ReadInt16();
                    }
                    else
                    {
                        Size(n, 5);
                        ls = LimitSensorOf(r, w);
                        w.Write(ls.b_Both); w.Write(ls.b_Inverted); w.Write(ls.i16_Lower); w.Write(ls.i16_Upper);
                    }
                    break;
                case "DCC":
                    if (n == 44)
                    {
                        Device0(r, null);
                        for (int i = 0; i < 10; i++) ui32Ar_Colors[i] = r.ReadUInt32();
                    }
                    else
                    {
                        Size(n, 4); Device0(r, w);
                        foreach (uint c in ui32Ar_Colors) w.Write(c);
                    }
                    break;
                case "DSO":
                    if (n == 10)
                    {
                        Device0(r, null);
                        ui8Ar_SensorOrder = r.ReadBytes(6);
                    }
                    else
                    {
                        Size(n, 4); Device0(r, w);
                        w.Write(ui8Ar_SensorOrder);
                    }
                    break;
                default:
                    throw new Refused('B');
            }
        }

        // A request of a length that fits neither the read nor the write of its command.
        private static void Size(int n, int i32_Expected)
        {
            if (n != i32_Expected) throw new Refused('P');
        }

        // Reads an address byte, refuses it outside min..max, and echoes it into the reply (w null: a write).
        private static byte Address(BinaryReader r, BinaryWriter? w, int min, int max)
        {
            byte b = r.ReadByte();
            if (b < min || b > max) throw new Refused('V');
            w?.Write(b);
            return b;
        }

        private static void Device0(BinaryReader r, BinaryWriter? w) => Address(r, w, 0, 0);

        private Sensor SensorOf(int n, BinaryReader r, BinaryWriter w)
        {
            Size(n, 4);
            return Sensors[Address(r, w, 0, 5)];
        }

        private void FlowSensor(int n, BinaryReader r, BinaryWriter w)
        {
            Size(n, 4);
            Address(r, w, 5, 5);
        }

        private Output OutputOf(BinaryReader r, BinaryWriter? w) => Outputs[Address(r, w, 0, 4)];

        private Limit LimitOf(BinaryReader r, BinaryWriter? w) => Limits[Address(r, w, 4, 5) - 4];

        private LimitSensor LimitSensorOf(BinaryReader r, BinaryWriter? w) => LimitOf(r, w).Sensors[Address(r, w, 0, 5)];

        private static void Text(BinaryWriter w, string s, int i32_Length)
        {
            byte[] field = new byte[i32_Length];
            Encoding.ASCII.GetBytes(s, 0, Math.Min(s.Length, i32_Length), field, 0);
            w.Write(field);
        }

        private static string Text(BinaryReader r, int i32_Length)
        {
            return Encoding.ASCII.GetString(r.ReadBytes(i32_Length)).TrimEnd('\0');
        }
    }
}
