using System.Diagnostics;
using System.IO.Ports;
using DeviceStandIn;
using FeelConsumerTool;
using Xunit;
using static FeelConsumerTool.MesstechnikCommunication;

namespace FeelConsumerTool.Tests
{
    /// <summary>
    /// Two pseudo-terminal pairs made by socat: the device stand-in serves the "device" end of the
    /// first, the tests talk on its "host" end; nobody answers on the second pair.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// Holds only the socat link names; Dispose deletes it recursively along with them.
        /// </summary>
        private readonly string s_Dir = Directory.CreateTempSubdirectory("standin").FullName;
        private readonly Process[] socat;
        private readonly SerialPort devicePort;
        /// <summary>
        /// Lives as long as the fixture, so values one test writes through the protocol, or sets
        /// directly, are still there in later tests of the class.
        /// </summary>
        public readonly Device Device = new();
        public string Port => Path.Combine(s_Dir, "host");
        public string SilentPort => Path.Combine(s_Dir, "silent-host");
        public string SilentDevicePort => Path.Combine(s_Dir, "silent-device");

        public StandInFixture()
        {
            // Both pairs are created before the device end is opened, and PtyPair waits for the
            // links, so Open below finds the device link in place.
            socat = new[] { PtyPair("host", "device"), PtyPair("silent-host", "silent-device") };
            devicePort = new SerialPort(Path.Combine(s_Dir, "device"), 115200);
            devicePort.Open();
            // IsBackground lets the test process exit even if Serve never returns; nothing joins
            // this thread.
            new Thread(() => Program.Serve(devicePort, Device)) { IsBackground = true }.Start();
        }

        private Process PtyPair(string s_Host, string s_Device)
        {
            // raw and echo=0 pass bytes unchanged and send nothing back, so the reader sees only
            // what the other end wrote; link= names each end inside the temp directory.
            Process p = Process.Start("socat", $"pty,raw,echo=0,link={s_Dir}/{s_Host} pty,raw,echo=0,link={s_Dir}/{s_Device}");
            // Polls at most 250 times at 20 ms, about 5 s, until both links exist; p is returned
            // either way, so a late socat shows up only when a port is opened.
            for (int i = 0; i < 250 && !(File.Exists(Path.Combine(s_Dir, s_Host)) && File.Exists(Path.Combine(s_Dir, s_Device))); i++)
            {
                Thread.Sleep(20);
            }
            return p;
        }

        public void Dispose()
        {
            // The device port is closed first, then each socat is killed and awaited, so the
            // directory is deleted only after nothing holds its links.
            devicePort.Close();
            foreach (Process p in socat)
            {
                p.Kill();
                p.WaitForExit();
            }
            Directory.Delete(s_Dir, true);
        }
    }

    // All tests on the port are in this one class, so xunit runs them one after another: the
    // busy flag of MesstechnikCommunication is static.
    public class DeviceTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture fixture;
        private Device Device => fixture.Device;

        public DeviceTests(StandInFixture f)
        {
            fixture = f;
        }

        // As every screen does: connect, talk, disconnect.
        private async Task<T> Talk<T>(Func<MesstechnikCommunication, Task<T>> job, string port = null)
        {
            // A new instance per call, as each screen does, so no test depends on another's open
            // connection.
            MesstechnikCommunication communication = new MesstechnikCommunication();
            await communication.Connect(port ?? fixture.Port, 115200);
            try
            {
                return await job(communication);
            }
            finally
            {
                // Runs even when job throws; tests that expect exceptions would otherwise leave
                // the port open for the next test.
                await communication.Disconnect();
            }
        }

        [Fact]
        public async Task HomeReadsIdentityAndValve()
        {
            // Both reads share one connection; the tuple keeps the two answers apart.
            var (data, valve) = await Talk(async c => (await c.read_Payload_Components_StandartData("ASD"), await c.read_Payload_Valve_Component("AVD")));

            // The strings arrive padded with NUL characters to a fixed width, so trailing NULs are
            // cut before comparing.
            Assert.Equal(Device.s_Software, data.st_softwareVersion.TrimEnd('\0'));
            Assert.Equal(Device.s_Pcb, data.st_pcbVersion.TrimEnd('\0'));
            Assert.Equal(Device.s_Sn, data.st_Sn.TrimEnd('\0'));
            Assert.Equal(Device.s_TypKey, data.st_TypKey.TrimEnd('\0'));
            Assert.Equal(Device.i32_PartNumber, data.i32_partNumber);
            Assert.Equal(Device.b_AutoZeroing, valve.b_AutoZeroing);
            Assert.Equal(Device.ui32_AutoZeroingTime, valve.ui32_AutoZeroingTime);
        }

        [Fact]
        public async Task HomeSendsCustomerSerial()
        {
            Assert.True(await Talk(c => c.write_Payload3_DataString("ACS", Sensor_List_t.VOCSensor, "CUST-4711")));
            var data = await Talk(c => c.read_Payload_Components_StandartData("ASD"));
            Assert.Equal("CUST-4711", data.st_SnCustomer.TrimEnd('\0'));

            // 26 letters are sent but only the first 20, "A" through "T", come back; they fill the
            // field, so no TrimEnd is needed.
            Assert.True(await Talk(c => c.write_Payload3_DataString("ACS", Sensor_List_t.VOCSensor, "ABCDEFGHIJKLMNOPQRSTUVWXYZ")));
            data = await Talk(c => c.read_Payload_Components_StandartData("ASD"));
            Assert.Equal("ABCDEFGHIJKLMNOPQRST", data.st_SnCustomer);
        }

        [Fact]
        public async Task SensorsReadAbsentAndFittedFlowSensor()
        {
            // The sequence readSensorData makes for each sensor, here CO2 (absent) and flow.
            await Talk(async c =>
            {
                // An absent sensor answers 0 and a fitted one any non-zero value, which is how the
                // screen decides whether to read the rest.
                Assert.Equal(0, await c.read_Payload_Data("SCs", (UInt32)Sensor_List_t.CO2SensorEE895, false));

                Assert.NotEqual(0, await c.read_Payload_Data("SCs", (UInt32)Sensor_List_t.flowSensor, false));
                InternalDataSensorData_t s_InternalData = await c.read_Payload_SensorStandartData("SCD", Sensor_List_t.flowSensor, 1000, false);
                InternalData_CustomRangeAndUnit s_RangeUnit = await c.read_Payload_SensorCustomRange("SMM", Sensor_List_t.flowSensor, false);
                int i32_TimeConstant = await c.read_Payload_Data("SST", (UInt32)Sensor_List_t.flowSensor, false);
                InternalSensorProcessDataFloat_t s_MeasuredData = await c.read_Payload_SensorProcessDataFloat("SMR", Sensor_List_t.flowSensor, false);
                float[] fAr_Flow =
                {
                    await c.read_Payload_FloatData("SFK", (UInt32)Sensor_List_t.flowSensor, false),
                    await c.read_Payload_FloatData("SFP", (UInt32)Sensor_List_t.flowSensor, false),
                    await c.read_Payload_FloatData("SFA", (UInt32)Sensor_List_t.flowSensor, false),
                    await c.read_Payload_FloatData("SFT", (UInt32)Sensor_List_t.flowSensor, false),
                };
                int i32_Formula = await c.read_Payload_Data("SFF", (UInt32)Sensor_List_t.flowSensor, false);
                int i32_LowFlow = await c.read_Payload_Data("SFS", (UInt32)Sensor_List_t.flowSensor, false);

                Device.Sensor flow = Device.Sensors[5];
                Assert.Equal(flow.fAr_Range, s_InternalData.fAr_meassuringRange);
                Assert.Equal("Pa", UnitConverter.AsciiToUnitText(s_InternalData.st_unit));
                Assert.Equal("m³/h", UnitConverter.AsciiToUnitText(s_RangeUnit.st_unit));
                Assert.Equal(flow.fAr_CustomerRange, s_RangeUnit.fAr_meassuringRange);
                Assert.Equal(flow.i32_TimeConstant, i32_TimeConstant);
                Assert.Equal(flow.f_Value, s_MeasuredData.f_data);
                // The array order is the order of the reads: SFK, SFP, SFA, SFT.
                Assert.Equal(new[] { Device.f_kFactor, Device.f_AbsPressure, Device.f_Area, Device.f_Temperature }, fAr_Flow);
                Assert.Equal(Device.i32_Formula, i32_Formula);
                Assert.Equal(Device.i32_LowFlowSuppression, i32_LowFlow);
                // Talk needs a result type, so the lambda returns a dummy 0.
                return 0;
            });
        }

        [Fact]
        public async Task SensorLiveValueFollowsTheDevice()
        {
            // The value is changed between two separate connections; the second read seeing -4.5
            // shows the answer is taken from Device at request time.
            Device.Sensors[1].f_Value = 23.25f;
            var first = await Talk(c => c.read_Payload_SensorProcessDataFloat("SMR", Sensor_List_t.TemperatureSensor));
            Device.Sensors[1].f_Value = -4.5f;
            var second = await Talk(c => c.read_Payload_SensorProcessDataFloat("SMR", Sensor_List_t.TemperatureSensor));

            Assert.Equal(23.25f, first.f_data);
            Assert.Equal(-4.5f, second.f_data);
            Assert.Equal("°C", UnitConverter.AsciiToUnitText(second.st_unit));
        }

        [Fact]
        public async Task OutputsReadSourcesRangesAndLimitContact()
        {
            // The reads of readOutputData and readLimitContact(4).
            await Talk(async c =>
            {
                // One OCS request with index 0 returns the sources of all five outputs at once.
                InternalData_Outputs_t sources = await c.read_Payload_DataOutput("OCS", 0u, false);
                Assert.Equal(Device.Outputs.Select(o => o.i32_Source), sources.i32Ar_Data);
                for (int i = 0; i < 5; i++)
                {
                    // The mounted flag is read as an int and counts as mounted when non-zero.
                    Assert.Equal(Device.Outputs[i].b_Mounted, await c.read_Payload_Data("OCa", (uint)i, false) != 0);
                    Internal_Data_AnalogOut_t analogOut = await c.read_Payload_AnalogOut("OCD", (AnalogOutput_List_t)i, false);
                    Assert.Equal(Device.Outputs[i].i32Ar_Range, analogOut.i32Ar_outputRange);
                    Assert.Equal(Device.Outputs[i].s_Unit, analogOut.s_Unit.TrimEnd('\0'));
                }

                Assert.NotEqual(0, await c.read_Payload_Data("LCL", 4u, false));
                Assert.False(await c.read_Payload_Data2("LCS", 4u, 0u, false));
                Assert.True(await c.read_Payload_Data2("LCS", 4u, 1u, false));
                Internal_LimitParameters_t parameters = await c.read_Payload_LimitParameters("LCV", 4u, 1u, false);
                Assert.Equal(1, parameters.ui8_DeviceSensor);
                Assert.Equal(Device.Limits[0].Sensors[1].b_Both, parameters.b_BothOrUpperThresholds);
                Assert.Equal(Device.Limits[0].Sensors[1].i16_Lower, parameters.i16_lowerLimit);
                Assert.Equal(Device.Limits[0].Sensors[1].i16_Upper, parameters.i16_upperLimit);
                return 0;
            });
        }

        [Fact]
        public async Task OutputsSendSources()
        {
            // Starts from default and fills only the array, the one field OCS compares.
            InternalData_Outputs_t data = default;
            data.i32Ar_Data = new[] { 5, 3, 1, 0, 6 };
            Assert.True(await Talk(c => c.write_Payload_DataOutput("OCS", 0, data, false)));

            InternalData_Outputs_t sources = await Talk(c => c.read_Payload_DataOutput("OCS", 0u, false));
            Assert.Equal(data.i32Ar_Data, sources.i32Ar_Data);
        }

        [Fact]
        public async Task OutputSendsRange()
        {
            // Output2 gets a 2000 to 8000 range in mV, read back below through OCD.
            InternalData_OutputRange s_RangeUnit = new InternalData_OutputRange { st_unit = "mV", i32Ar_Range = new[] { 2000, 8000 } };
            Assert.True(await Talk(c => c.write_Payload_OutputRange("OCr", AnalogOutput_List_t.Output2, s_RangeUnit, false)));

            Internal_Data_AnalogOut_t analogOut = await Talk(c => c.read_Payload_AnalogOut("OCD", AnalogOutput_List_t.Output2, false));
            Assert.Equal(new[] { 2000, 8000 }, analogOut.i32Ar_outputRange);
            Assert.Equal("mV", analogOut.s_Unit.TrimEnd('\0'));
        }

        [Fact]
        public async Task LimitContactSendsSensorsAndThresholds()
        {
            // As btSend_Click for limit 5: the six activation flags, then the thresholds of the
            // active sensor (one threshold: lower -10000, upper the threshold).
            await Talk(async c =>
            {
                for (uint sensor = 0; sensor < 6; sensor++)
                {
                    // Exactly one flag, for sensor 3, is true; the other five are written false so
                    // no earlier activation survives.
                    Assert.True(await c.write_Payload_Data2("LCS", 5u, sensor, sensor == 3, false));
                }
                Internal_LimitParameters_t InternalData = new() { ui8_DeviceLimit = 5, ui8_DeviceSensor = 3, b_BothOrUpperThresholds = false, b_CheckOutsideOrInsideThresholds = true, i16_lowerLimit = -10000, i16_upperLimit = 2500 };
                Assert.True(await c.write_Payload_LimitParameters("LCV", InternalData, false));

                Assert.False(await c.read_Payload_Data2("LCS", 5u, 2u, false));
                Assert.True(await c.read_Payload_Data2("LCS", 5u, 3u, false));
                // Whole-value equality checks every field, including ui8_DeviceLimit 5 and the
                // check-outside flag, not only the thresholds.
                Assert.Equal(InternalData, await c.read_Payload_LimitParameters("LCV", 5u, 3u, false));
                return 0;
            });
        }

        [Fact]
        public async Task DisplaySendsAndReadsColorsAndSensorOrder()
        {
            InternalData_DisplayColors colors = new() { u32_backgroundColor = 0x112233, u32_BarColor = 0x445566, u32_IconColor = 0xABCDEF, u32_FrameColor = 0xFEFDFC };
            // Six entries, one per display slot.
            InternalData_DisplaySensorOrder order = new() { ui8_activeSensors = new byte[] { 5, 4, 0, 6, 6, 6 } };
            Assert.True(await Talk(c => c.write_Payload_DisplayColors("DCC", colors, 0)));
            Assert.True(await Talk(c => c.write_Payload_DisplaySensorOrder("DSO", order, 0)));

            var (readColors, readOrder) = await Talk(async c => (await c.read_Payload_DisplayColors("DCC", 0), await c.read_Payload_DisplaySensorOrder("DSO", 0)));
            Assert.Equal(colors, readColors);
            // The order is compared by array contents rather than by the objects holding them.
            Assert.Equal(order.ui8_activeSensors, readOrder.ui8_activeSensors);
        }

        [Fact]
        public async Task DeviceErrorsBusyAndSilence()
        {
            // The exception message is the device's error text, passed through unchanged.
            Exception e = await Assert.ThrowsAsync<Exception>(() => Talk(c => c.read_Payload_Data("SCX", 0)));
            Assert.Equal("Befehl unbekannt", e.Message);

            e = await Assert.ThrowsAsync<Exception>(() => Talk(c => c.read_Payload_Data("SCs", 6)));
            Assert.Equal("Wertebereich Fehler", e.Message);

            Device.b_AnswerNextBusy = true;
            Assert.Equal(1, await Talk(c => c.read_Payload_Data("SCs", (UInt32)Sensor_List_t.TemperatureSensor)));
            Assert.False(Device.b_AnswerNextBusy);
            Assert.False(MesstechnikCommunication.CommunicationWasBusy());

            // Nobody serves the silent pair, so the request gets no answer and ends in
            // TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => Talk(c => c.read_Payload_Data("SCs", 0), fixture.SilentPort));
        }

        [Fact]
        public async Task ProtocolReceivesAfterATimeoutAndTheLongestTelegram()
        {
            // The test plays the device on the silent pair: after a timeout the next telegram
            // still arrives whole, and so does one of 266 bytes (length byte 0x8A).
            ValbevikProtokolle.ValbevikProtokoll host = new(), device = new();
            // Both ends go through ValbevikProtokoll, so the test's "device" frames its telegrams
            // exactly as the real device would.
            await host.Connect(fixture.SilentPort, 115200);
            await device.Connect(fixture.SilentDevicePort, 115200);
            try
            {
                // Nothing has been sent yet, so this must time out after 100 ms; the next step
                // shows the receiver still works afterwards.
                await Assert.ThrowsAsync<TimeoutException>(() => host.ReceiveBytes(100));
                await device.Send(new byte[] { 0x53, 0x43, 0x73, 1 });
                Assert.Equal(new byte[] { 0x53, 0x43, 0x73, 1 }, (await host.ReceiveBytes(1000)).ToArray());

                // 260 bytes running 0..199 then 0..59, so a lost or shifted byte would show as a
                // mismatch.
                byte[] longPayload = Enumerable.Range(0, 260).Select(i => (byte)(i % 200)).ToArray();
                await device.Send(longPayload);
                Assert.Equal(longPayload, (await host.ReceiveBytes(1000)).ToArray());
            }
            finally
            {
                // Both ends are closed in finally because the silent pair is also used by
                // DeviceErrorsBusyAndSilence.
                await host.Disconnect();
                await device.Disconnect();
            }
        }
    }

    public class UnitConverterTests
    {
        [Fact]
        public void ConvertsPressureTemperatureAndFlowAndCapsFlow()
        {
            // 1 bar is 1000 hPa; the last argument is the tolerance in decimal places.
            Assert.Equal(1000, UnitConverter.convertUnit(1, "bar", "hPa"), 6);
            Assert.Equal(2.5, UnitConverter.convertUnit(250, "Pa", "mbar"), 6);
            Assert.Equal(212, UnitConverter.convertUnit(100, "°C", "°F"), 6);
            Assert.Equal(26.85, UnitConverter.convertUnit(300, "°K", "°C"), 6);
            // With k 36, 1 Pa gives 36·√1 = 36 m³/h; -1 Pa gives -36 m³/h, which is -10 l/s, so
            // the sign is kept through the root.
            Assert.Equal(36, UnitConverter.convertUnit(1, "Pa", "m^3/h", 36), 4);
            Assert.Equal(-10, UnitConverter.convertUnit(-1, "Pa", "l/s", 36), 4);
            Assert.Equal(3600, UnitConverter.calculateFlow(2, 0.5f, "m³/h"));
            // The result is capped at 99999 m³/h.
            Assert.Equal(99999, UnitConverter.calculateFlow(10, 1, "m³/h"));
            // 72 m³/h with k 36 is 4 Pa, in every flow unit.
            Assert.Equal(4, UnitConverter.convertUnit(20, "l/s", "Pa", 36), 4);
            Assert.Equal(4, UnitConverter.convertUnit(1200, "l/min", "Pa", 36), 4);
            Assert.Equal(4, UnitConverter.convertUnit(72000, "l/h", "Pa", 36), 4);
            // -1.2 m³/min is -72 m³/h, so (72/36)² = 4 Pa with the sign carried back as -4.
            Assert.Equal(-4, UnitConverter.convertUnit(-1.2, "m³/min", "Pa", 36), 4);
            Assert.Equal(4, UnitConverter.convertUnit(0.02, "m³/s", "Pa", 36), 4);
        }
    }
}
