  /*
   * Converts between managed records and the packed binary payloads of a device protocol, and runs
   * each request and reply exchange over the inherited Send and ReceiveBytes. A read sends an
   * ASCII command followed by one or two device bytes through getDataOfSystem or getDataOfSystem2.
   * These check the three-byte reply header with checkFeedback and require the rest of the reply
   * to match the marshaled size of the expected struct. BytesToStruct then unpacks those bytes,
   * and the read method copies the fields into a managed Internal struct, in most cases after
   * comparing the echoed device byte. A write fills a packed struct, turns it into bytes with
   * StructToBytes and hands them to sendDataToSystem. Every exchange repeats while the static busy
   * flag set by checkFeedback stays true, and error headers surface as exceptions.
   */
  using System;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Threading.Tasks;

  namespace FeelConsumerTool
  {
      /// <summary>
      /// The transport comes from the ValbevikProtokolle.ValbevikProtokoll base class: every
      /// exchange here goes through its Send and ReceiveBytes, so this class only frames commands,
      /// checks headers and converts payloads.
      /// </summary>
      public class MesstechnikCommunication : ValbevikProtokolle.ValbevikProtokoll
      {
          /// <summary>
          /// Selects the byte order for StructToBytes, BytesToStruct and MaybeAdjustEndianness.
          /// Every call in this class passes or defaults to LittleEndian, so the device payloads
          /// are read and written as little-endian.
          /// </summary>
          public enum Endianness { BigEndian, LittleEndian };

          /// <summary>
          /// Sets the size of the Payload2 line-point and route structs: 10 points give 20 Int32
          /// values for the points and (10 - 1) * 2 = 18 for the routes. Changing it changes the
          /// byte count the device reply must match.
          /// </summary>
          public const int ANALOGOUTPUT_MAX_LIN_POINT_COUNT = 10;
          public const int ANALOGOUTPUT_DECIMAL_PLACES = 10000;
          public const int DIGITALPRESSURESENSOR_MAX_LIN_POINT_COUNT = 21;
          public const int TEMPERATURESENSOR_MAX_LIN_POINT_COUNT = 5;
          public const int DIGITALPRESSURESENSOR_DECIMAL_PLACES = 100;
          public const int TEMPERATURESENSOR_DECIMAL_PLACES = 100;
          /// <summary>
          /// The MAX_*_LENGTH and MAX_TK_LEN values size the fixed text buffers in the payload
          /// structs and also the byte counts passed to Encoding.Default.GetString. Each one
          /// therefore fixes part of the wire size that the device reply is checked against.
          /// </summary>
          public const int MAX_UNIT_LENGTH = 10;
          public const int MAX_PCB_VERSION_LENGTH = 10;
          public const int MAX_SW_VERSION_LENGTH = 12;
          public const int MAX_VERSION_LENGTH = 10;
          public const int MAX_TYP_LENGTH = 20;
          public const int MAX_SN_LENGTH = 20;
          public const int MAX_TK_LEN = 30;
          /// <summary>
          /// Length of the fixed byte buffer in Payload_DisplaySensorOrder_t and of the managed
          /// array copied to and from it. Callers must supply at least this many entries when
          /// writing.
          /// </summary>
          public const int NUMBER_OF_SENSORS = 6;
          public const int NUMBER_OF_LIMITS = 2;
          public const int BAUDRATE = 115200;
          /// <summary>
          /// Passed to Thread.Sleep, so a busy reply from the device causes a 5 millisecond pause
          /// before the command is sent again.
          /// </summary>
          public const int WAITTIMEWHENBUSY = 5;
          /// <summary>
          /// Two entries per range array: the measuring-range floats, the analog output range and
          /// the custom and output ranges all use index 0 and 1.
          /// </summary>
          public const int NUMBER_OF_MEASURING_RANGE = 2;
          /// <summary>
          /// The three line-point families each pair a point table with a route table one entry
          /// shorter: 21 and 20 here, 5 and 4 below, and 10 and 9 through
          /// ANALOGOUTPUT_MAX_LIN_POINT_COUNT. Each entry takes two Int32 values on the wire.
          /// </summary>
          public const int NUMBER_OF_LINPOINTS_3 = 21;
          public const int NUMBER_OF_ROUTPOINTS_3 = 20;
          public const int NUMBER_OF_LINPOINTS_1 = 5;
          public const int NUMBER_OF_ROUTPOINTS_1 = 4;
          /// <summary>
          /// Number of uint slots in Payload4_Data_t and in the array read_Payload4_Data returns.
          /// </summary>
          public const int NUMBER_OF_TIMECONSTANTS = 6;
          /// <summary>
          /// In Payload_SensorStandartData_t this gives 2 * 2 = 4 Int32 values for the interleaved
          /// x,y points and 2 for the route parameters.
          /// </summary>
          public const int NUMBER_OF_AMP_ROUTE_LINEPOINTS = 2;

          /// <summary>
          /// The member's ordinal is cast to byte and sent as the device byte, so Output1 goes out
          /// as 0 and DisplayBrightness as 8. Inserting or reordering members changes what the
          /// device receives.
          /// </summary>
          public enum AnalogOutput_List_t
          {
              Output1,
              Output2,
              Output3,
              Output4,
              Output5,
              LEDRed,
              LEDGreen,
              LEDBlue,
              DisplayBrightness,
              NotImplementedOutput,
          }
          /// <summary>
          /// Cast to byte and written into Payload_DataLevel_t.ui8_Level, so ACCESS_LEVEL_USER
          /// travels as 0 and ACCESS_LEVEL_INVALID as 4. The order of members is part of the wire
          /// format.
          /// </summary>
          public enum Access_Level_t
          {
              ACCESS_LEVEL_USER,
              ACCESS_LEVEL_MAINTENANCE,
              ACCESS_LEVEL_SERVICE,
              ACCESS_LEVEL_PRODUCTION,
              ACCESS_LEVEL_INVALID,
          }
          /// <summary>
          /// Used as the device byte of sensor requests by casting the ordinal: VOCSensor is 0,
          /// flowSensor 5 and NotImplementedSensor 6. Read methods compare that same byte against
          /// the device byte echoed in the reply.
          /// </summary>
          public enum Sensor_List_t
          {
              VOCSensor,
              TemperatureSensor,
              HumiditySensor,
              DigitalPressureSensorSMI,
              CO2SensorEE895,
              flowSensor,
              NotImplementedSensor,
          }
          public enum flowSensor_CalculationFormular_t
          {
              CalculationFormular_Simple,
              CalculationFormular_Advanced,
          }
          #region Helper file
          /// <summary>
          /// Static, so all instances share one flag. checkFeedback clears it on every header and
          /// sets it only for the busy header; the three transport loops read it to decide whether
          /// to send the command again.
          /// </summary>
          static bool b_CommunicationWasBusy;
          public MesstechnikCommunication()
          {
          }

          /// <summary>
          /// Marshals to 12 bytes with no padding: device byte, level byte, then 10 password bytes.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]  // Ensure the structure fields are packed contiguously without padding
          public unsafe struct Payload_DataLevel_t
          {
              public byte ui8_Device;//uint8
              public byte ui8_Level;//uint8
              public fixed byte cAr_Data[10];
          }

          /// <summary>
          /// Builds the 12-byte level payload from Device, the numeric value of Level and up to 10
          /// password characters, then sends it after CMD. The result is true when the final reply
          /// header was accepted.
          /// </summary>
          public async Task<bool> write_Payload_DataLevel(string CMD, byte Device, Access_Level_t Level, char[] Passwort, bool echo = false)
          {
              Payload_DataLevel_t s_payload_DataLevel = new();
              s_payload_DataLevel.ui8_Device = Device;
              s_payload_DataLevel.ui8_Level = (byte)Level;
              unsafe
              {
                  // Copies at most 10 characters and keeps only the low byte of each. Shorter
                  // passwords leave the remaining bytes zero, and a null array throws before
                  // anything is sent.
                  for (int i = 0; i < Passwort.Length && i < 10; i++)
                  {
                      s_payload_DataLevel.cAr_Data[i] = (byte)(Passwort[i]);
                  }
              }
              byte[] data1 = MesstechnikCommunication.StructToBytes(s_payload_DataLevel, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data1, echo);
          }

          /// <summary>
          /// Packed to 97 bytes: 1 device byte, 12 + 10 + 20 + 20 + 30 text bytes, then a 4-byte
          /// part number. The device reply payload must have exactly this length.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]  // Ensure the structure fields are packed contiguously without padding
          public unsafe struct Payload_Components_StandartData_t
          {
              public byte ui8_Device;//uint8
              public fixed byte cAr_softwareVersion[MAX_SW_VERSION_LENGTH];
              public fixed byte cAr_pcbVersion[MAX_PCB_VERSION_LENGTH];
              public fixed byte cAr_Sn[MAX_SN_LENGTH];
              public fixed byte cAr_SnCustomer[MAX_SN_LENGTH];
              public fixed byte cAr_TypKey[MAX_TK_LEN];
              public Int32 i32_partNumber;
          }
          /// <summary>
          /// Managed copy of the components record. Each string field holds the whole fixed buffer
          /// it came from.
          /// </summary>
          public struct InternalData_Components_StandartData_t
          {
              public string st_softwareVersion;
              public string st_pcbVersion;
              public string st_Sn;
              public string st_SnCustomer;
              public string st_TypKey;
              public Int32 i32_partNumber;
          };

          /// <summary>
          /// Requests with device byte 0 and does not compare the echoed device byte, so any reply
          /// of the right size is accepted. The 97 payload bytes are unpacked and each text buffer
          /// is decoded in full.
          /// </summary>
          public async Task<InternalData_Components_StandartData_t> read_Payload_Components_StandartData(string CMD, bool echo = false)
          {
              int size = Marshal.SizeOf<Payload_Components_StandartData_t>();
              byte[] rawData = await getDataOfSystem(CMD, 0, size, echo);
              unsafe
              {
                  Payload_Components_StandartData_t s_Payload_Temp = MesstechnikCommunication.BytesToStruct<Payload_Components_StandartData_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
                  InternalData_Components_StandartData_t s_InternalData = new InternalData_Components_StandartData_t();
                  // GetString is given the full buffer length, so every string has as many
                  // characters as its bytes decode to. Trailing zero bytes stay in the string as
                  // NUL characters instead of ending it.
                  s_InternalData.st_softwareVersion = Encoding.Default.GetString(s_Payload_Temp.cAr_softwareVersion, MAX_SW_VERSION_LENGTH);
                  s_InternalData.st_pcbVersion = Encoding.Default.GetString(s_Payload_Temp.cAr_pcbVersion, MAX_PCB_VERSION_LENGTH);
                  s_InternalData.st_Sn = Encoding.Default.GetString(s_Payload_Temp.cAr_Sn, MAX_SN_LENGTH);
                  s_InternalData.st_SnCustomer = Encoding.Default.GetString(s_Payload_Temp.cAr_SnCustomer, MAX_SN_LENGTH);
                  s_InternalData.st_TypKey = Encoding.Default.GetString(s_Payload_Temp.cAr_TypKey, MAX_TK_LEN);
                  s_InternalData.i32_partNumber = s_Payload_Temp.i32_partNumber;

                  return s_InternalData;
              }
          }

          public async Task<bool> write_Payload_Components_StandartData(string CMD, InternalData_Components_StandartData_t s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 73 bytes: 1 device byte, 20 + 10 + 10 text bytes, two floats, four Int32
          /// points and two Int32 route values.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]  // Ensure the structure fields are packed contiguously without padding
          public unsafe struct Payload_SensorStandartData_t
          {
              public byte ui8_Device;//uint8
              public fixed byte cAr_typ[MAX_TYP_LENGTH];
              public fixed byte cAr_unit[MAX_UNIT_LENGTH];
              public fixed byte cAr_version[MAX_VERSION_LENGTH];
              public fixed float fAr_meassuringRange[NUMBER_OF_MEASURING_RANGE];
              /// <summary>
              /// Holds the x,y pairs interleaved: index 2i is x and 2i+1 is y of point i.
              /// </summary>
              public fixed int LinPointAr_OffsetAndAmplitude[NUMBER_OF_AMP_ROUTE_LINEPOINTS * 2];
              /// <summary>
              /// Index 0 is read as b and index 1 as m by read_Payload_SensorStandartData.
              /// </summary>
              public fixed int LinRoute_OffsetAndAmplitudeRouteParameters[NUMBER_OF_AMP_ROUTE_LINEPOINTS];
          }

          /// <summary>
          /// Managed form of the sensor standard data. The arrays and the route struct are filled
          /// only when the device byte matches.
          /// </summary>
          public struct InternalDataSensorData_t
          {
              public string st_typ;
              public string st_unit;
              public string st_version;
              public float[] fAr_meassuringRange;
              public LinPoint_t[] LinPointAr_OffsetAndAmplitude;
              public LinRoute_t LinRoute_OffsetAndAmplitudeRouteParameters;
          };

          /// <summary>
          /// Sends the sensor ordinal as the device byte and expects a 73-byte payload. It then
          /// throws unless the reply names the same device, and unpacks the text, range, point and
          /// route fields.
          /// </summary>
          public async Task<InternalDataSensorData_t> read_Payload_SensorStandartData(string CMD, Sensor_List_t ID, int Timeout = 1000, bool echo = false)
          {
              byte ui8_temp = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload_SensorStandartData_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_temp, sizeBuf, echo);
              unsafe
              {
                  Payload_SensorStandartData_t s_Payload_Temp = MesstechnikCommunication.BytesToStruct<Payload_SensorStandartData_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
                  InternalDataSensorData_t s_InternalData = new();
                  // Guards against a reply meant for another sensor. A mismatch throws, so a
                  // caller never receives partly filled data.
                  if (ui8_temp == s_Payload_Temp.ui8_Device)
                  {

                      s_InternalData.st_typ = Encoding.Default.GetString(s_Payload_Temp.cAr_typ, MAX_TYP_LENGTH);
                      s_InternalData.st_unit = Encoding.Default.GetString(s_Payload_Temp.cAr_unit, MAX_UNIT_LENGTH);
                      s_InternalData.st_version = Encoding.Default.GetString(s_Payload_Temp.cAr_version, MAX_VERSION_LENGTH);
                      s_InternalData.fAr_meassuringRange = new float[NUMBER_OF_MEASURING_RANGE];
                      for (int i = 0; i < NUMBER_OF_MEASURING_RANGE; i++)
                      {
                          s_InternalData.fAr_meassuringRange[i] = s_Payload_Temp.fAr_meassuringRange[i];
                      }

                      s_InternalData.LinPointAr_OffsetAndAmplitude = new LinPoint_t[NUMBER_OF_AMP_ROUTE_LINEPOINTS];
                      for (int i = 0; i < NUMBER_OF_AMP_ROUTE_LINEPOINTS; i++)
                      {
                          // With LinPointAr_OffsetAndAmplitude = {5, 7, 9, 11}, point 0 becomes
                          // x=5, y=7 and point 1 becomes x=9, y=11.
                          s_InternalData.LinPointAr_OffsetAndAmplitude[i] = new()
                          {
                              x = s_Payload_Temp.LinPointAr_OffsetAndAmplitude[0 + i * 2],
                              y = s_Payload_Temp.LinPointAr_OffsetAndAmplitude[0 + i * 2 + 1],
                          };
                      }

                      // The two route values are assigned by position: a wire array of {3, 4}
                      // yields b = 3 and m = 4.
                      s_InternalData.LinRoute_OffsetAndAmplitudeRouteParameters = new()
                      {
                          b = s_Payload_Temp.LinRoute_OffsetAndAmplitudeRouteParameters[0],
                          m = s_Payload_Temp.LinRoute_OffsetAndAmplitudeRouteParameters[1]
                      };
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
                  return s_InternalData;
              }
          }

          public async Task<bool> write_Payload_SensorStandartData(string CMD, Sensor_List_t ID, InternalDataSensorData_t s_InternalData, int Timeout = 1000, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 20 bytes: device byte, 10 unit bytes, status byte, Int32 value and uint
          /// time. The value starts at offset 12.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload_SensorProcessData_t
          {
              public byte ui8_Device;
              public fixed byte cAr_unit[MAX_UNIT_LENGTH];
              public byte i8_status;
              public int i32_data;
              public uint ui32_time;
          }
          /// <summary>
          /// Managed copy of one process reading. The value stays in the device's raw integer form.
          /// </summary>
          public struct InternalSensorProcessData_t
          {
              public string st_unit;
              public byte i8_status;
              public Int32 i32_data;
              public uint ui32_time;
          };

          /// <summary>
          /// Requests the process data for one sensor and throws unless the echoed device byte
          /// equals the sensor ordinal. The unit, status, value and time are then copied unchanged.
          /// </summary>
          public async Task<InternalSensorProcessData_t> read_Payload_SensorProcessData(string CMD, Sensor_List_t ID, bool echo = false)
          {
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload_SensorProcessData_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload_SensorProcessData_t s_Payload_Temp = MesstechnikCommunication.BytesToStruct<Payload_SensorProcessData_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
                  InternalSensorProcessData_t s_InternalData = new();

                  if (ui8_Device == s_Payload_Temp.ui8_Device)
                  {
                      s_InternalData.st_unit = Encoding.Default.GetString(s_Payload_Temp.cAr_unit, MAX_UNIT_LENGTH);
                      s_InternalData.i32_data = s_Payload_Temp.i32_data;
                      s_InternalData.i8_status = s_Payload_Temp.i8_status;
                      s_InternalData.ui32_time = s_Payload_Temp.ui32_time;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
                  return s_InternalData;
              }
          }

          /// <summary>
          /// Same 20-byte layout as Payload_SensorProcessData_t, except that the four bytes at
          /// offset 12 are read as a float. Which read method applies depends on what the command
          /// returns.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload_SensorProcessDataFloat_t
          {
              public byte ui8_Device;
              public fixed byte cAr_unit[MAX_UNIT_LENGTH];
              public byte i8_status;
              public float f_data;
              public uint ui32_time;
          }

          public struct InternalSensorProcessDataFloat_t
          {
              public string st_unit;
              public byte i8_status;
              public float f_data;
              public uint ui32_time;
          };

          /// <summary>
          /// Identical exchange to read_Payload_SensorProcessData except that the value is taken as
          /// a float. The device byte check and size check are the same.
          /// </summary>
          public async Task<InternalSensorProcessDataFloat_t> read_Payload_SensorProcessDataFloat(string CMD, Sensor_List_t ID, bool echo = false)
          {
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload_SensorProcessDataFloat_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload_SensorProcessDataFloat_t s_Payload_Temp = MesstechnikCommunication.BytesToStruct<Payload_SensorProcessDataFloat_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
                  InternalSensorProcessDataFloat_t s_InternalData = new();

                  if (ui8_Device == s_Payload_Temp.ui8_Device)
                  {
                      s_InternalData.st_unit = Encoding.Default.GetString(s_Payload_Temp.cAr_unit, MAX_UNIT_LENGTH);
                      s_InternalData.f_data = s_Payload_Temp.f_data;
                      s_InternalData.i8_status = s_Payload_Temp.i8_status;
                      s_InternalData.ui32_time = s_Payload_Temp.ui32_time;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
                  return s_InternalData;
              }
          }

          /// <summary>
          /// Packed to 71 bytes: device byte, 12 + 10 + 20 + 20 text bytes, a 4-byte part number
          /// and four flags. MarshalAs I1 makes each flag one byte.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload_InterData_FeelSlave_Main_t
          {
              public byte ui8_Device;//uint8
              public fixed byte cAr_softwareVersion[MAX_SW_VERSION_LENGTH];
              public fixed byte cAr_pcbVersion[MAX_PCB_VERSION_LENGTH];
              public fixed byte cAr_Sn[MAX_SN_LENGTH];
              public fixed byte cAr_SnCustomer[MAX_SN_LENGTH];
              public Int32 i32_partNumber;
              /// <summary>
              /// Without I1 the default bool marshaling would use four bytes per flag. That would
              /// grow the struct to 83 bytes, so it would no longer match the device payload.
              /// </summary>
              [MarshalAs(UnmanagedType.I1)]
              public bool b_DigitalSensorSGP40VOCActivated;
              [MarshalAs(UnmanagedType.I1)]
              public bool b_DigitalSensorSHT35TemperatureActivated;
              [MarshalAs(UnmanagedType.I1)]
              public bool b_DigitalSensorSHT35HumidityActivated;

              [MarshalAs(UnmanagedType.I1)]
              public bool b_AlarmSHT35;
          }
          /// <summary>
          /// b_startBootloader has no counterpart in Payload_InterData_FeelSlave_Main_t. The read
          /// leaves it false and the write does not transmit it.
          /// </summary>
          public struct InternalData_FeelSlave_App_main
          {
              public string st_softwareVersion;
              public string st_pcbVersion;
              public string st_Sn;
              public string st_SnCustomer;
              public Int32 i32_partNumber;
              public bool b_startBootloader;
              public bool b_VOCSensorActivated;
              public bool b_TemperatureSensorActivated;
              public bool b_HumiditySensorActivated;
              public bool b_AlarmSHT35;
          };

          /// <summary>
          /// Uses device byte 0 and skips the device echo check. Text fields are decoded at full
          /// buffer length and the four flags are copied into the renamed managed fields.
          /// </summary>
          public async Task<InternalData_FeelSlave_App_main> read_Payload_InterData_FeelSlave_Main(string CMD, bool echo = false)
          {
              int size = Marshal.SizeOf<Payload_InterData_FeelSlave_Main_t>();
              byte[] rawData = await getDataOfSystem(CMD, 0, size, echo);
              unsafe
              {
                  Payload_InterData_FeelSlave_Main_t s_Payload_Temp = MesstechnikCommunication.BytesToStruct<Payload_InterData_FeelSlave_Main_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
                  InternalData_FeelSlave_App_main s_InternalData = new();
                  s_InternalData.st_softwareVersion = Encoding.Default.GetString(s_Payload_Temp.cAr_softwareVersion, MAX_SW_VERSION_LENGTH);
                  s_InternalData.st_pcbVersion = Encoding.Default.GetString(s_Payload_Temp.cAr_pcbVersion, MAX_PCB_VERSION_LENGTH);
                  s_InternalData.st_Sn = Encoding.Default.GetString(s_Payload_Temp.cAr_Sn, MAX_SN_LENGTH);
                  s_InternalData.st_SnCustomer = Encoding.Default.GetString(s_Payload_Temp.cAr_SnCustomer, MAX_SN_LENGTH);
                  s_InternalData.i32_partNumber = s_Payload_Temp.i32_partNumber;
                  s_InternalData.b_VOCSensorActivated = s_Payload_Temp.b_DigitalSensorSGP40VOCActivated;
                  s_InternalData.b_TemperatureSensorActivated = s_Payload_Temp.b_DigitalSensorSHT35TemperatureActivated;
                  s_InternalData.b_HumiditySensorActivated = s_Payload_Temp.b_DigitalSensorSHT35HumidityActivated;
                  s_InternalData.b_AlarmSHT35 = s_Payload_Temp.b_AlarmSHT35;
                  return s_InternalData;
              }
          }

          /// <summary>
          /// Packs the main record with device byte 0, copying each string into its fixed buffer
          /// and then the part number and flags, and sends the 71 bytes after CMD.
          /// </summary>
          public async Task<bool> write_Payload_InterData_FeelSlave_Main(string CMD, InternalData_FeelSlave_App_main Data, bool echo = false)
          {
              Payload_InterData_FeelSlave_Main_t Output = new();
              Output.ui8_Device = 0;

              unsafe
              {
                  // Output is a local, so its fixed buffers can be addressed through pointers
                  // without a fixed statement. The writes go straight into Output's storage.
                  byte* pointerTocAr_softwareVersion = Output.cAr_softwareVersion, pointerTocAr_pcbVersion = Output.cAr_pcbVersion, pointerTocAr_Sn = Output.cAr_Sn, pointerTocAr_SnCustomer = Output.cAr_SnCustomer;
                  int j = 0;
                  // Each string is copied up to its buffer length, keeping only the low byte of
                  // each character. A null string throws here, and shorter strings leave zeros
                  // behind.
                  foreach (var i in Data.st_softwareVersion)
                  {
                      if (j >= MAX_SW_VERSION_LENGTH) break;
                      *(pointerTocAr_softwareVersion + j) = (byte)i;
                      j++;
                  }
                  j = 0;
                  foreach (var i in Data.st_pcbVersion)
                  {
                      if (j >= MAX_PCB_VERSION_LENGTH) break;
                      *(pointerTocAr_pcbVersion + j) = (byte)i;
                      j++;
                  }
                  j = 0;
                  foreach (var i in Data.st_Sn)
                  {
                      if (j >= MAX_SN_LENGTH) break;
                      *(pointerTocAr_Sn + j) = (byte)i;
                      j++;
                  }
                  j = 0;
                  foreach (var i in Data.st_SnCustomer)
                  {
                      if (j >= MAX_SN_LENGTH) break;
                      *(pointerTocAr_SnCustomer + j) = (byte)i;
                      j++;
                  }
              }
              Output.i32_partNumber = Data.i32_partNumber;
              Output.b_DigitalSensorSGP40VOCActivated = Data.b_VOCSensorActivated;
              Output.b_DigitalSensorSHT35TemperatureActivated = Data.b_TemperatureSensorActivated;
              Output.b_DigitalSensorSHT35HumidityActivated = Data.b_HumiditySensorActivated;
              Output.b_AlarmSHT35 = Data.b_AlarmSHT35;
              // The struct is marshaled after every field is set. Fields assigned later would not
              // reach the byte array.
              byte[] data = MesstechnikCommunication.StructToBytes(Output, MesstechnikCommunication.Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 10 bytes: device byte, two UInt16 times, a one-byte flag and a UInt32 time.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload_Valve_Component_t
          {
              public byte /*uint8*/ ui8_Device;
              public UInt16 /*uint16*/ ui16_VentilationTime;
              public UInt16 /*uint16*/ ui16_AerationTime;
              /// <summary>
              /// I1 keeps the flag at one byte. This places ui32_AutoZeroingTime at offset 6 and
              /// the total at 10 bytes.
              /// </summary>
              [MarshalAs(UnmanagedType.I1)]
              public bool b_AutoZeroing;
              public UInt32 /*uint32*/ ui32_AutoZeroingTime;
          }
          public struct InternalData_Valve_Component_t
          {
              public UInt16 /*uint16*/ ui16_VentilationTime;
              public UInt16 /*uint16*/ ui16_AerationTime;
              public bool b_AutoZeroing;
              public UInt32 /*uint32*/ ui32_AutoZeroingTime;
          }

          /// <summary>
          /// Requests with device byte 0 and accepts any correctly sized reply without comparing
          /// the device byte. The four valve values are copied unchanged.
          /// </summary>
          public async Task<InternalData_Valve_Component_t> read_Payload_Valve_Component(string CMD, bool echo = false)
          {
              byte ui8_Device = 0;
              InternalData_Valve_Component_t ret = new();
              int sizeBuf = Marshal.SizeOf<Payload_Valve_Component_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              Payload_Valve_Component_t s_Payload_Temp = BytesToStruct<Payload_Valve_Component_t>(rawData, Endianness.LittleEndian);

              ret.ui16_VentilationTime = s_Payload_Temp.ui16_VentilationTime;
              ret.ui16_AerationTime = s_Payload_Temp.ui16_AerationTime;
              ret.b_AutoZeroing = s_Payload_Temp.b_AutoZeroing;
              ret.ui32_AutoZeroingTime = s_Payload_Temp.ui32_AutoZeroingTime;

              return ret;
          }

          /// <summary>
          /// ui8_Device is not set, so the payload carries the default value 0 as its device byte.
          /// </summary>
          public async Task<bool> write_Payload_Valve_Component(string CMD, InternalData_Valve_Component_t s_InternalData, bool echo = false)
          {
              Payload_Valve_Component_t s_valveData = new()
              {
                  ui16_AerationTime = s_InternalData.ui16_AerationTime,
                  ui16_VentilationTime = s_InternalData.ui16_VentilationTime,
                  b_AutoZeroing = s_InternalData.b_AutoZeroing,
                  ui32_AutoZeroingTime = s_InternalData.ui32_AutoZeroingTime
              };
              byte[] data = StructToBytes(s_valveData, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 29 bytes: device byte, 10 unit bytes, 10 version bytes and two Int32 range
          /// limits.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]  // Ensure the structure fields are packed contiguously without padding
          public unsafe struct Payload_Data_AnalogOut_t
          {
              public byte ui8_Device;
              public fixed byte cAr_unit[MAX_UNIT_LENGTH];
              public fixed byte cAr_version[MAX_VERSION_LENGTH];
              public fixed Int32 i32Ar_outputRange[NUMBER_OF_MEASURING_RANGE];
          }
          public struct Internal_Data_AnalogOut_t
          {
              public string s_Unit;
              public string s_Version;
              public Int32[] i32Ar_outputRange;
          }

          /// <summary>
          /// Sends the output ordinal as the device byte and expects 29 payload bytes. It throws if
          /// the echoed device byte differs, and otherwise copies the unit, version and both range
          /// values.
          /// </summary>
          public async Task<Internal_Data_AnalogOut_t> read_Payload_AnalogOut(string CMD, AnalogOutput_List_t OutputID, bool echo = false)
          {
              byte ui8_Device = (byte)OutputID;
              int sizeBuf = Marshal.SizeOf<Payload_Data_AnalogOut_t>();
              Internal_Data_AnalogOut_t s_Internal_AnalogOut = new Internal_Data_AnalogOut_t();

              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);

              unsafe
              {
                  Payload_Data_AnalogOut_t s_Payload_AnalogOut = MesstechnikCommunication.BytesToStruct<Payload_Data_AnalogOut_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);


                  // The range array exists before the device check. Because a mismatch throws,
                  // though, callers only ever see it after the values are copied.
                  s_Internal_AnalogOut.i32Ar_outputRange = new Int32[NUMBER_OF_MEASURING_RANGE];
                  if (ui8_Device == s_Payload_AnalogOut.ui8_Device)
                  {
                      s_Internal_AnalogOut.s_Unit = Encoding.Default.GetString(s_Payload_AnalogOut.cAr_unit, MAX_UNIT_LENGTH);
                      s_Internal_AnalogOut.s_Version = Encoding.Default.GetString(s_Payload_AnalogOut.cAr_version, MAX_VERSION_LENGTH);
                      for (int i = 0; i < NUMBER_OF_MEASURING_RANGE; i++)
                      {
                          s_Internal_AnalogOut.i32Ar_outputRange[i] = s_Payload_AnalogOut.i32Ar_outputRange[i];
                      }
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }

                  return s_Internal_AnalogOut;
              }

          }

          public async Task<bool> write_Payload_AnalogOut(string CMD, byte Device, Internal_Data_AnalogOut_t s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 5 bytes, a device byte followed immediately by the float at offset 1. A
          /// reply to this read must therefore be 3 header bytes plus 5 payload bytes.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload_FloatData_t
          {
              public byte ui8_Device;//uint8
              public float f_Data;

          }

          /// <summary>
          /// Device is cast to byte, so only its low 8 bits are sent and compared: passing 258
          /// requests and expects device 2. Returns the float, or throws if the echoed device
          /// differs.
          /// </summary>
          public async Task<float> read_Payload_FloatData(string CMD, uint Device, bool echo = false)
          {
              byte ui8_Device = (byte)Device;
              int sizeBuf = Marshal.SizeOf<Payload_FloatData_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              Payload_FloatData_t s_Payload_Temp = MesstechnikCommunication.BytesToStruct<Payload_FloatData_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
              if (ui8_Device == s_Payload_Temp.ui8_Device)
              {
                  return s_Payload_Temp.f_Data;
              }
              else
              {
                  throw new Exception("Something gone wrong");
              }
          }

          /// <summary>
          /// Sends the 5-byte struct: the low byte of Device, then the float in little-endian
          /// order.
          /// </summary>
          public async Task<bool> write_Payload_FloatData(string CMD, uint Device, float Input, bool echo = false)
          {
              Payload_FloatData_t s_floatData = new()
              {
                  ui8_Device = (byte)Device,
                  f_Data = Input
              };
              byte[] data = StructToBytes(s_floatData, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 5 bytes: device byte and Int32 at offset 1.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload_Data_t
          {
              public byte ui8_Device;//uint8
              public int i32_Data;

          }

          /// <summary>
          /// Same exchange as read_Payload_FloatData but the four payload bytes after the device
          /// byte are returned as an Int32.
          /// </summary>
          public async Task<int> read_Payload_Data(string CMD, uint Device, bool echo = false)
          {
              byte ui8_Device = (byte)Device;
              int sizeBuf = Marshal.SizeOf<Payload_Data_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              Payload_Data_t s_Payload_Temp = BytesToStruct<Payload_Data_t>(rawData, Endianness.LittleEndian);
              if (ui8_Device == s_Payload_Temp.ui8_Device)
              {
                  return s_Payload_Temp.i32_Data;
              }
              else
              {
                  throw new Exception("Something gone wrong");
              }
          }

          /// <summary>
          /// Writes the low byte of Device and the Int32 in little-endian order after CMD. Returns
          /// whether the final reply header was accepted.
          /// </summary>
          public async Task<bool> write_Payload_Data(string CMD, uint Device, int Input, bool echo = false)
          {
              Payload_Data_t s_Data = new()
              {
                  ui8_Device = (byte)Device,
                  i32_Data = Input
              };

              byte[] data = StructToBytes(s_Data, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 6 bytes: two device bytes and an Int32 flag value.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload_Data2_t
          {
              public byte ui8_Device1;
              public byte ui8_Device2;
              public int i32_Data;
          }

          /// <summary>
          /// Sends both device bytes through getDataOfSystem2 and checks only the first one in the
          /// reply. Returns true only when the Int32 equals exactly 1: a value of 2 or -1 gives
          /// false.
          /// </summary>
          public async Task<bool> read_Payload_Data2(string CMD, uint Device1, uint Device2, bool echo = false)
          {
              bool ret = false;
              int sizeBuf = Marshal.SizeOf<Payload_Data2_t>();
              byte[] rawData = await getDataOfSystem2(CMD, (byte)Device1, (byte)Device2, sizeBuf, echo);
              Payload_Data2_t s_Payload_Temp = BytesToStruct<Payload_Data2_t>(rawData, Endianness.LittleEndian);
              if (s_Payload_Temp.ui8_Device1 == Device1)
              {
                  if (1 == s_Payload_Temp.i32_Data)
                  {
                      ret = true;
                  }
              }
              else
              {
                  throw new Exception("Something gone wrong");
              }
              return ret;
          }

          /// <summary>
          /// Encodes b_IsActiv as Int32 1 or 0 behind the two device bytes, the same convention
          /// read_Payload_Data2 decodes.
          /// </summary>
          public async Task<bool> write_Payload_Data2(string CMD, uint Device1, uint Device2, bool b_IsActiv, bool echo = false)
          {
              Payload_Data2_t s_Data = new();
              s_Data.ui8_Device1 = (byte)Device1;
              s_Data.ui8_Device2 = (byte)Device2;
              s_Data.i32_Data = 0;
              if (b_IsActiv == true)
              {
                  s_Data.i32_Data = 1;
              }
              byte[] data = StructToBytes(s_Data, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 8 bytes: two device bytes, two one-byte flags and two Int16 limits.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload_LimitParameters_t
          {
              public byte ui8_DeviceLimit;
              public byte ui8_DeviceSensor;
              [MarshalAs(UnmanagedType.I1)]
              public bool b_BothOrUpperThresholds;
              [MarshalAs(UnmanagedType.I1)]
              public bool b_CheckOutsideOrInsideThresholds;
              public Int16 i16_lowerLimit;
              public Int16 i16_upperLimit;
          }

          public struct Internal_LimitParameters_t
          {
              public byte ui8_DeviceLimit;
              public byte ui8_DeviceSensor;
              public bool b_BothOrUpperThresholds;
              public bool b_CheckOutsideOrInsideThresholds;
              public Int16 i16_lowerLimit;
              public Int16 i16_upperLimit;
          }

          /// <summary>
          /// Requests with two device bytes and compares only Device1 with the echoed limit byte.
          /// The sensor byte is copied as returned, not checked.
          /// </summary>
          public async Task<Internal_LimitParameters_t> read_Payload_LimitParameters(string CMD, uint Device1, uint Device2, bool echo = false)
          {
              int sizeBuf = Marshal.SizeOf<Payload_LimitParameters_t>();
              byte[] rawData = await getDataOfSystem2(CMD, (byte)Device1, (byte)Device2, sizeBuf, echo);
              Payload_LimitParameters_t s_Payload_Temp = BytesToStruct<Payload_LimitParameters_t>(rawData, Endianness.LittleEndian);
              Internal_LimitParameters_t Data = new();
              if (Device1 == s_Payload_Temp.ui8_DeviceLimit)
              {
                  Data.ui8_DeviceLimit = s_Payload_Temp.ui8_DeviceLimit;
                  Data.ui8_DeviceSensor = s_Payload_Temp.ui8_DeviceSensor;
                  Data.b_BothOrUpperThresholds = s_Payload_Temp.b_BothOrUpperThresholds;
                  Data.b_CheckOutsideOrInsideThresholds = s_Payload_Temp.b_CheckOutsideOrInsideThresholds;
                  Data.i16_lowerLimit = s_Payload_Temp.i16_lowerLimit;
                  Data.i16_upperLimit = s_Payload_Temp.i16_upperLimit;
                  return Data;
              }
              else
              {
                  throw new Exception("Something gone wrong");
              }
          }

          /// <summary>
          /// Both device bytes come from s_InternalData rather than from separate parameters. That
          /// record alone selects the limit and sensor that are written.
          /// </summary>
          public async Task<bool> write_Payload_LimitParameters(string CMD, Internal_LimitParameters_t s_InternalData, bool echo = false)
          {
              Payload_LimitParameters_t s_data = new();
              s_data.ui8_DeviceLimit = s_InternalData.ui8_DeviceLimit;
              s_data.ui8_DeviceSensor = s_InternalData.ui8_DeviceSensor;
              s_data.b_BothOrUpperThresholds = s_InternalData.b_BothOrUpperThresholds;
              s_data.b_CheckOutsideOrInsideThresholds = s_InternalData.b_CheckOutsideOrInsideThresholds;
              s_data.i16_lowerLimit = s_InternalData.i16_lowerLimit;
              s_data.i16_upperLimit = s_InternalData.i16_upperLimit;
              byte[] data = StructToBytes(s_data, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 21 bytes: device byte followed by five Int32 values.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload_DataOutput_t
          {
              public byte ui8_Device;
              public fixed Int32 i32Ar_Data[5];
          }
          public struct InternalData_Outputs_t
          {
              public Int32[] i32Ar_Data;
          }

          /// <summary>
          /// Requests five output values for Device and returns them in a new five-element array.
          /// </summary>
          public async Task<InternalData_Outputs_t> read_Payload_DataOutput(string CMD, uint Device, bool echo = false)
          {
              int sizeBuf = Marshal.SizeOf<Payload_DataOutput_t>();
              byte[] rawData = await getDataOfSystem(CMD, (byte)Device, sizeBuf, echo);
              unsafe
              {
                  Payload_DataOutput_t s_Payload_Temp = BytesToStruct<Payload_DataOutput_t>(rawData, Endianness.LittleEndian);

                  InternalData_Outputs_t Data = new InternalData_Outputs_t();
                  Data.i32Ar_Data = new Int32[5];
                  // A requested Device of 255 accepts any echoed device byte. Other values must
                  // match the reply exactly, and a mismatch throws.
                  if ((Device == s_Payload_Temp.ui8_Device) || (Device == 255))
                  {
                      for (int i = 0; i < 5; i++)
                      {
                          Data.i32Ar_Data[i] = s_Payload_Temp.i32Ar_Data[i];
                      }
                      return Data;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          /// <summary>
          /// Copies exactly five values behind the device byte and sends the 21-byte payload.
          /// </summary>
          public async Task<bool> write_Payload_DataOutput(string CMD, byte Device, InternalData_Outputs_t s_InternalData, bool echo = false)
          {
              Payload_DataOutput_t Output = new();
              Output.ui8_Device = Device;
              unsafe
              {
                  for (int i = 0; i < 5; i++)
                  {
                      // The method needs at least five entries, one per output, or it throws.
                      Output.i32Ar_Data[i] = s_InternalData.i32Ar_Data[i];
                  }
              }
              byte[] data = StructToBytes(Output, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 41 bytes: device byte and 5 * 2 = 10 Int32 values holding interleaved x,y
          /// pairs.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload1_LinePoints_t
          {
              public byte ui8_Device;
              public fixed Int32 LinPoints[MesstechnikCommunication.NUMBER_OF_LINPOINTS_1 * 2];
          }
          /// <summary>
          /// Packed to 33 bytes: device byte and 4 * 2 = 8 Int32 values holding b,m pairs.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload1_RouteParams_t
          {
              public byte ui8_Device;
              public fixed Int32 RoutePoints[MesstechnikCommunication.NUMBER_OF_ROUTPOINTS_1 * 2];
          }
          /// <summary>
          /// One point of a line-point table. On the wire x comes before y.
          /// </summary>
          public struct LinPoint_t
          {
              public int x, y;
          }
          /// <summary>
          /// One route entry, declared m then b. The readers fill it from wire order b first, then
          /// m.
          /// </summary>
          public struct LinRoute_t
          {
              public int m, b;
          }
          public struct InternalData_LinePoints_t
          {
              public LinPoint_t[] LinPoints;
          }
          public struct InternalData_RoutePoints_t
          {
              public LinRoute_t[] RoutePoints;
          }

          /// <summary>
          /// Reads the five-point table for a sensor. The reply is accepted when its device byte
          /// equals the ordinal or is 0xFF, and any other value throws.
          /// </summary>
          public async Task<InternalData_LinePoints_t> read_Payload1_LinePoints(string CMD, Sensor_List_t ID, bool echo = false)
          {
              int sizeBuf = Marshal.SizeOf<Payload1_LinePoints_t>();
              byte ui8_Device = (byte)ID;
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload1_LinePoints_t s_Payload_TempFinal = BytesToStruct<Payload1_LinePoints_t>(rawData, Endianness.LittleEndian);
                  InternalData_LinePoints_t s_InternalData = new InternalData_LinePoints_t();
                  s_InternalData.LinPoints = new LinPoint_t[NUMBER_OF_LINPOINTS_1];
                  // Here 0xFF is checked on the reply side, whereas read_Payload_DataOutput tests
                  // 255 on the requested device.
                  if ((ui8_Device == s_Payload_TempFinal.ui8_Device) || (0xFF == s_Payload_TempFinal.ui8_Device))
                  {
                      for (int i = 0; i < NUMBER_OF_LINPOINTS_1; i++)
                      {
                          // For LinPoints = {0, 100, 50, 200, ...}, entry 0 is (0, 100) and entry
                          // 1 is (50, 200).
                          s_InternalData.LinPoints[i] = new()
                          {
                              x = s_Payload_TempFinal.LinPoints[0 + i * 2],
                              y = s_Payload_TempFinal.LinPoints[0 + i * 2 + 1],
                          };
                      }
                      return s_InternalData;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          public async Task<bool> write_Payload1_LinePoints(string CMD, byte Device, InternalData_LinePoints_t s_InternalData, bool echo = false)
          {

              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Reads the four route entries for a sensor, with the same device-byte and 0xFF
          /// acceptance as the point table.
          /// </summary>
          public async Task<InternalData_RoutePoints_t> read_Payload1_RouteParams(string CMD, Sensor_List_t ID, bool echo = false)
          {
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload1_RouteParams_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload1_RouteParams_t s_Payload_Temp = BytesToStruct<Payload1_RouteParams_t>(rawData, Endianness.LittleEndian);
                  InternalData_RoutePoints_t s_InternalData = new InternalData_RoutePoints_t();
                  s_InternalData.RoutePoints = new LinRoute_t[NUMBER_OF_ROUTPOINTS_1];
                  if ((ui8_Device == s_Payload_Temp.ui8_Device) || (0xFF == s_Payload_Temp.ui8_Device))
                  {
                      for (int i = 0; i < NUMBER_OF_ROUTPOINTS_1; i++)
                      {
                          // Wire order is b then m: RoutePoints = {10, 3, 20, 4, ...} gives entry
                          // 0 b=10, m=3 and entry 1 b=20, m=4.
                          s_InternalData.RoutePoints[i] = new()
                          {
                              b = s_Payload_Temp.RoutePoints[0 + i * 2],
                              m = s_Payload_Temp.RoutePoints[0 + i * 2 + 1]
                          };
                      }
                      return s_InternalData;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          public async Task<bool> write_Payload1_RouteParams(string CMD, byte Device, InternalData_RoutePoints_t s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 81 bytes: device byte and 20 Int32 values for 10 analog output points.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload2_LinePoints_t
          {
              public byte ui8_Device;
              public fixed Int32 LinPoints[MesstechnikCommunication.ANALOGOUTPUT_MAX_LIN_POINT_COUNT * 2];
          }
          /// <summary>
          /// Packed to 73 bytes: device byte and 18 Int32 values for 9 route entries.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload2_RouteParams_t
          {
              public byte ui8_Device;
              public fixed Int32 RoutePoints[(MesstechnikCommunication.ANALOGOUTPUT_MAX_LIN_POINT_COUNT - 1) * 2];
          }

          /// <summary>
          /// Reads the ten-point table of an analog output, addressed by the output ordinal. It
          /// accepts an echoed device byte equal to that ordinal or 0xFF.
          /// </summary>
          public async Task<InternalData_LinePoints_t> read_Payload2_LinePoints(string CMD, AnalogOutput_List_t OutputID, bool echo = false)
          {
              int sizeBuf = Marshal.SizeOf<Payload2_LinePoints_t>();
              byte ui8_Device = (byte)OutputID;
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload2_LinePoints_t s_Payload_Temp = BytesToStruct<Payload2_LinePoints_t>(rawData, Endianness.LittleEndian);

                  InternalData_LinePoints_t s_InternalData = new InternalData_LinePoints_t();
                  s_InternalData.LinPoints = new LinPoint_t[ANALOGOUTPUT_MAX_LIN_POINT_COUNT];
                  if ((ui8_Device == s_Payload_Temp.ui8_Device) || (0xFF == s_Payload_Temp.ui8_Device))
                  {
                      for (int i = 0; i < ANALOGOUTPUT_MAX_LIN_POINT_COUNT; i++)
                      {
                          s_InternalData.LinPoints[i] = new()
                          {
                              x = s_Payload_Temp.LinPoints[0 + i * 2],
                              y = s_Payload_Temp.LinPoints[0 + i * 2 + 1]
                          };
                      }
                      return s_InternalData;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          public async Task<bool> write_Payload2_LinePoints(string CMD, byte Device, InternalData_LinePoints_t s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Reads nine route entries for an analog output. Each pair is taken as b then m, as in
          /// the other route readers.
          /// </summary>
          public async Task<InternalData_RoutePoints_t> read_Payload2_RouteParams(string CMD, AnalogOutput_List_t OutputID, bool echo = false)
          {
              int sizeBuf = Marshal.SizeOf<Payload2_RouteParams_t>();
              byte ui8_Device = (byte)OutputID;
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload2_RouteParams_t s_Payload_Temp = BytesToStruct<Payload2_RouteParams_t>(rawData, Endianness.LittleEndian);
                  InternalData_RoutePoints_t s_InternalData = new InternalData_RoutePoints_t();
                  // ANALOGOUTPUT_MAX_LIN_POINT_COUNT - 1 sizes both this array and the loop, so
                  // the two stay equal if the constant changes.
                  s_InternalData.RoutePoints = new LinRoute_t[ANALOGOUTPUT_MAX_LIN_POINT_COUNT - 1];

                  if ((ui8_Device == s_Payload_Temp.ui8_Device) || (0xFF == s_Payload_Temp.ui8_Device))
                  {
                      for (int i = 0; i < ANALOGOUTPUT_MAX_LIN_POINT_COUNT - 1; i++)
                      {
                          s_InternalData.RoutePoints[i] = new()
                          {
                              b = s_Payload_Temp.RoutePoints[0 + i * 2],
                              m = s_Payload_Temp.RoutePoints[0 + i * 2 + 1]
                          };
                      }
                      return s_InternalData;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          public async Task<bool> write_Payload2_RouteParams(string CMD, byte Device, InternalData_RoutePoints_t s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 169 bytes: device byte and 42 Int32 values for 21 points.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload3_LinePoints_t
          {
              public byte ui8_Device;
              public fixed Int32 LinPoints[MesstechnikCommunication.NUMBER_OF_LINPOINTS_3 * 2];
          }
          /// <summary>
          /// Packed to 161 bytes: device byte and 40 Int32 values for 20 route entries.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload3_RouteParams_t
          {
              public byte ui8_Device;
              public fixed Int32 RoutePoints[MesstechnikCommunication.NUMBER_OF_ROUTPOINTS_3 * 2];
          }

          /// <summary>
          /// Reads the 21-point table for a sensor. The reply payload must be 169 bytes and carry
          /// the same device byte or 0xFF.
          /// </summary>
          public async Task<InternalData_LinePoints_t> read_Payload3_LinePoints(string CMD, Sensor_List_t ID, bool echo = false)
          {
              int sizeBuf = Marshal.SizeOf<Payload3_LinePoints_t>();
              byte ui8_Device = (byte)ID;
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload3_LinePoints_t s_Payload_Temp = BytesToStruct<Payload3_LinePoints_t>(rawData, Endianness.LittleEndian);
                  InternalData_LinePoints_t s_InternalData = new InternalData_LinePoints_t();
                  s_InternalData.LinPoints = new LinPoint_t[NUMBER_OF_LINPOINTS_3];
                  if ((ui8_Device == s_Payload_Temp.ui8_Device) || (0xFF == s_Payload_Temp.ui8_Device))
                  {
                      for (int i = 0; i < NUMBER_OF_LINPOINTS_3; i++)
                      {
                          s_InternalData.LinPoints[i] = new()
                          {
                              x = s_Payload_Temp.LinPoints[0 + i * 2],
                              y = s_Payload_Temp.LinPoints[0 + i * 2 + 1],
                          };
                      }
                      return s_InternalData;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          public async Task<bool> write_Payload3_LinePoints(string CMD, byte Device, InternalData_LinePoints_t s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Reads the 20 route entries for a sensor. The reply must be 161 bytes, and the device
          /// byte is accepted as in the point reader.
          /// </summary>
          public async Task<InternalData_RoutePoints_t> read_Payload3_RouteParams(string CMD, Sensor_List_t ID, bool echo = false)
          {
              int sizeBuf = Marshal.SizeOf<Payload3_RouteParams_t>();
              byte ui8_Device = (byte)ID;
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload3_RouteParams_t s_Payload_Temp = BytesToStruct<Payload3_RouteParams_t>(rawData, Endianness.LittleEndian);
                  InternalData_RoutePoints_t s_InternalData = new InternalData_RoutePoints_t();
                  s_InternalData.RoutePoints = new LinRoute_t[NUMBER_OF_ROUTPOINTS_3];
                  if ((ui8_Device == s_Payload_Temp.ui8_Device) || (0xFF == s_Payload_Temp.ui8_Device))
                  {
                      for (int i = 0; i < NUMBER_OF_ROUTPOINTS_3; i++)
                      {
                          s_InternalData.RoutePoints[i] = new()
                          {
                              b = s_Payload_Temp.RoutePoints[0 + i * 2],
                              m = s_Payload_Temp.RoutePoints[0 + i * 2 + 1]
                          };
                      }
                      return s_InternalData;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          public async Task<bool> write_Payload3_RouteParams(string CMD, byte Device, InternalData_RoutePoints_t s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 29 bytes: device byte, UInt32 index and six UInt32 time constants.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]  // Ensure the structure fields are packed contiguously without padding
          public unsafe struct Payload4_Data_t
          {
              public byte ui8_Device;
              public UInt32 ui32_Idx;
              public fixed uint ui32_TimeConstants[NUMBER_OF_TIMECONSTANTS];
          }
          /// <summary>
          /// Managed form holding the six constants and the index from Payload4_Data_t.
          /// </summary>
          public struct Internal_TimeConstant_t
          {
              public uint[] ui32_TimeConstants;
              public uint ui32_Idx;
          };

          /// <summary>
          /// Requests the time constants for a sensor, throws unless the echoed device byte matches
          /// exactly (0xFF is not accepted here), and copies all six values and the index.
          /// </summary>
          public async Task<Internal_TimeConstant_t> read_Payload4_Data(string CMD, Sensor_List_t ID, bool echo = false)
          {
              Internal_TimeConstant_t s_TimerConstant = new();
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload4_Data_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload4_Data_t s_Payload_TimeConstant = BytesToStruct<Payload4_Data_t>(rawData, Endianness.LittleEndian);
                  s_TimerConstant.ui32_TimeConstants = new uint[NUMBER_OF_TIMECONSTANTS];
                  if ((ui8_Device == s_Payload_TimeConstant.ui8_Device))
                  {
                      for (int i = 0; i < NUMBER_OF_TIMECONSTANTS; i++)
                      {
                          s_TimerConstant.ui32_TimeConstants[i] = s_Payload_TimeConstant.ui32_TimeConstants[i];
                      }
                      s_TimerConstant.ui32_Idx = s_Payload_TimeConstant.ui32_Idx;
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
                  return s_TimerConstant;
              }
          }

          public async Task<bool> write_Payload4_Data(string CMD, Internal_TimeConstant_t s_InternalData, byte ID, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 5 bytes: device byte and Int32 set point.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]  // Ensure the structure fields are packed contiguously without padding
          public struct Payload_DataSetPoint_t
          {
              public byte ui8_Device;//uint8
              public Int32 i32_DataSetPoint;
          }

          /// <summary>
          /// Sends Device and the set point as one 5-byte payload and returns whether the last
          /// reply header was accepted.
          /// </summary>
          public async Task<bool> write_Payload_DataSetPoint(string CMD, byte Device, Int32 Data, bool echo = false)
          {
              Payload_DataSetPoint_t s_DataSetpoint_t = new()
              {
                  ui8_Device = Device,
                  i32_DataSetPoint = Data,
              };
              byte[] data = MesstechnikCommunication.StructToBytes(s_DataSetpoint_t, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// A lone byte marshals to one byte, so the payload after CMD is just the device byte.
          /// </summary>
          public async Task<bool> write_DeviceUint8(string CMD, byte Device, bool echo = false)
          {
              byte[] data = MesstechnikCommunication.StructToBytes(Device, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 11 bytes: device byte and 10 text bytes.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload1_DataString_t
          {
              public byte ui8_Device;//uint8
              public unsafe fixed byte cAr_Data[MAX_UNIT_LENGTH];
          }

          /// <summary>
          /// Returns the 10-byte text of a sensor after the device echo check. The full buffer is
          /// decoded, so trailing zeros remain as NUL characters.
          /// </summary>
          public async Task<string> read_Payload1_DataString(string CMD, Sensor_List_t ID, bool echo = false)
          {
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload1_DataString_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload1_DataString_t s_Payload_Temp = BytesToStruct<Payload1_DataString_t>(rawData, Endianness.LittleEndian);
                  if (ui8_Device == s_Payload_Temp.ui8_Device)
                  {
                      return Encoding.Default.GetString(s_Payload_Temp.cAr_Data, MAX_UNIT_LENGTH);
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          public async Task<bool> write_Payload1_DataString(string CMD, Sensor_List_t ID, string Unit, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 31 bytes: device byte and 30 text bytes.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload2_DataString_t
          {
              public byte ui8_Device;//uint8
              public unsafe fixed byte cAr_Data[MAX_TK_LEN];
          }

          /// <summary>
          /// Packed to 21 bytes: device byte and 20 text bytes, shared by the text reader and
          /// writer below.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload3_DataString_t
          {
              public byte ui8_Device;//uint8
              public unsafe fixed byte cAr_Data[MAX_TYP_LENGTH];
          }

          /// <summary>
          /// Same as read_Payload1_DataString but with a 20-byte text buffer.
          /// </summary>
          public async Task<string> read_Payload3_DataString(string CMD, Sensor_List_t ID, bool echo = false)
          {
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload3_DataString_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload3_DataString_t s_Payload_Temp = BytesToStruct<Payload3_DataString_t>(rawData, Endianness.LittleEndian);
                  if (ui8_Device == s_Payload_Temp.ui8_Device)
                  {
                      return Encoding.Default.GetString(s_Payload_Temp.cAr_Data, MAX_TYP_LENGTH);
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
              }
          }

          /// <summary>
          /// Packs the sensor ordinal and up to 20 text bytes into the 21-byte struct and sends it
          /// after CMD.
          /// </summary>
          public async Task<bool> write_Payload3_DataString(string CMD, Sensor_List_t ID, string Text, bool echo = false)
          {
              Payload3_DataString_t s_Payload = new();
              s_Payload.ui8_Device = (byte)ID;
              unsafe
              {
                  // Only the first MAX_TYP_LENGTH characters are sent, each char truncated to its
                  // low byte. A shorter text leaves the remaining bytes zero.
                  for (int i = 0; i < Text.Length && i < MAX_TYP_LENGTH; i++)
                  {
                      s_Payload.cAr_Data[i] = (byte)Text[i];
                  }
              }
              // A null Text would already have thrown in the loop above, so nothing is sent in
              // that case.
              byte[] data = StructToBytes(s_Payload, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 3 bytes: device byte and Int16.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload3_Data_t
          {
              public byte ui8_Device;
              public Int16 i16_Data;
          }

          /// <summary>
          /// A single status byte, one byte long.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload_SensorStatus_t
          {
              public byte i8_Status;
          }

          /// <summary>
          /// Packed to 19 bytes: device byte, 10 unit bytes and two floats.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload_SensorCustomRange_t
          {
              public byte ui8_Device;
              public fixed byte cAr_unit[MAX_UNIT_LENGTH];
              public fixed float flAr_MeasuringCustomRange[NUMBER_OF_MEASURING_RANGE];
          }


          public struct InternalData_CustomRangeAndUnit
          {
              public string st_unit;
              public float[] fAr_meassuringRange;
          }

          /// <summary>
          /// Reads the custom unit and the two range floats of a sensor after checking the echoed
          /// device byte. A mismatch throws.
          /// </summary>
          public async Task<InternalData_CustomRangeAndUnit> read_Payload_SensorCustomRange(string CMD, Sensor_List_t ID, bool echo = false)
          {
              InternalData_CustomRangeAndUnit s_Data = new()
              {
                  fAr_meassuringRange = new float[NUMBER_OF_MEASURING_RANGE]
              };
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload_SensorCustomRange_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload_SensorCustomRange_t s_Payload_CustomRange = MesstechnikCommunication.BytesToStruct<Payload_SensorCustomRange_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
                  if (ui8_Device == s_Payload_CustomRange.ui8_Device)
                  {
                      s_Data.st_unit = Encoding.Default.GetString(s_Payload_CustomRange.cAr_unit, MAX_UNIT_LENGTH);
                      for (int i = 0; i < NUMBER_OF_MEASURING_RANGE; i++)
                      {
                          s_Data.fAr_meassuringRange[i] = s_Payload_CustomRange.flAr_MeasuringCustomRange[i];
                      }
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
                  return s_Data;
              }
          }

          public async Task<bool> write_Payload_SensorCustomRange(string CMD, Sensor_List_t ID, InternalData_CustomRangeAndUnit s_InternalData, bool echo = false)
          {
              return await Task.Run(() =>
              {
                  return false;
              });
          }

          /// <summary>
          /// Packed to 19 bytes: device byte, 10 unit bytes and two Int32 range values.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public unsafe struct Payload_OutputRange_t
          {
              public byte ui8_Device;
              public fixed byte cAr_unit[MAX_UNIT_LENGTH];
              public fixed Int32 i32Ar_Range[NUMBER_OF_MEASURING_RANGE];
          }
          public struct InternalData_OutputRange
          {
              public string st_unit;
              public Int32[] i32Ar_Range;
          }

          /// <summary>
          /// Reads an analog output's unit and two Int32 range limits. It throws if the echoed
          /// device byte differs from the output ordinal.
          /// </summary>
          public async Task<InternalData_OutputRange> read_Payload_OutputRange(string CMD, AnalogOutput_List_t ID, bool echo = false)
          {
              InternalData_OutputRange s_Data = new()
              {
                  i32Ar_Range = new int[NUMBER_OF_MEASURING_RANGE]
              };
              byte ui8_Device = (byte)ID;
              int sizeBuf = Marshal.SizeOf<Payload_OutputRange_t>();
              byte[] rawData = await getDataOfSystem(CMD, ui8_Device, sizeBuf, echo);
              unsafe
              {
                  Payload_OutputRange_t s_Payload_OutputRange = MesstechnikCommunication.BytesToStruct<Payload_OutputRange_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);
                  if (ui8_Device == s_Payload_OutputRange.ui8_Device)
                  {
                      s_Data.st_unit = Encoding.Default.GetString(s_Payload_OutputRange.cAr_unit, MAX_UNIT_LENGTH);
                      for (int i = 0; i < NUMBER_OF_MEASURING_RANGE; i++)
                      {
                          s_Data.i32Ar_Range[i] = s_Payload_OutputRange.i32Ar_Range[i];
                      }
                  }
                  else
                  {
                      throw new Exception("Something gone wrong");
                  }
                  return s_Data;
              }
          }


          /// <summary>
          /// Writes the output's unit and range. st_unit must not be null and i32Ar_Range needs at
          /// least two entries, or the method throws before sending.
          /// </summary>
          public async Task<bool> write_Payload_OutputRange(string CMD, AnalogOutput_List_t ID, InternalData_OutputRange s_InternalData, bool echo = false)
          {
              Payload_OutputRange_t s_Payload = new();
              s_Payload.ui8_Device = (byte)ID;
              unsafe
              {
                  // The unit is cut to MAX_UNIT_LENGTH bytes, and a shorter one leaves zero bytes.
                  for (int i = 0; i < s_InternalData.st_unit.Length && i < MAX_UNIT_LENGTH; i++)
                  {
                      s_Payload.cAr_unit[i] = (byte)s_InternalData.st_unit[i];
                  }
                  for (int i = 0; i < NUMBER_OF_MEASURING_RANGE; i++)
                  {
                      s_Payload.i32Ar_Range[i] = s_InternalData.i32Ar_Range[i];
                  }
              }
              byte[] data = StructToBytes(s_Payload, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, data, echo);
          }

          /// <summary>
          /// Packed to 41 bytes: device byte and ten UInt32 color values in declaration order,
          /// which fixes the offset of each color on the wire.
          /// </summary>
          [StructLayout(LayoutKind.Sequential, Pack = 1)]
          public struct Payload_DisplayColors_t
          {
              public byte ui8_Device;//uint8
              public UInt32 u32_backgroundColor;
              public UInt32 u32_BarColor;
              public UInt32 u32_BarLimitContactAktiveBarColor;
              public UInt32 u32_BarLimitContactDeaktiveBarColor;
              public UInt32 u32_BarBackgroundColor;
              public UInt32 u32_BarFrameColor;
              public UInt32 u32_IconColor;

              public UInt32 u32_LabelUnitColor;
              public UInt32 u32_LabelValueColor;
              public UInt32 u32_FrameColor;
          }

          public struct InternalData_DisplayColors
          {
              public UInt32 u32_backgroundColor;
              public UInt32 u32_BarColor;
              public UInt32 u32_BarLimitContactAktiveBarColor;
              public UInt32 u32_BarLimitContactDeaktiveBarColor;
              public UInt32 u32_BarBackgroundColor;
              public UInt32 u32_BarFrameColor;
              public UInt32 u32_IconColor;

              public UInt32 u32_LabelUnitColor;
              public UInt32 u32_LabelValueColor;
              public UInt32 u32_FrameColor;
          }

          /// <summary>
          /// Reads all ten colors without comparing the echoed device byte, so any 41-byte payload
          /// is accepted.
          /// </summary>
          public async Task<InternalData_DisplayColors> read_Payload_DisplayColors(string CMD, byte Device, bool echo = false)
          {
              InternalData_DisplayColors s_InternalData = new();
              int sizeBuf = Marshal.SizeOf<Payload_DisplayColors_t>();
              byte[] rawData = await getDataOfSystem(CMD, Device, sizeBuf, echo);
              Payload_DisplayColors_t s_Temp = MesstechnikCommunication.BytesToStruct<Payload_DisplayColors_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);

              s_InternalData.u32_backgroundColor = s_Temp.u32_backgroundColor;
              s_InternalData.u32_BarBackgroundColor = s_Temp.u32_BarBackgroundColor;
              s_InternalData.u32_BarColor = s_Temp.u32_BarColor;
              s_InternalData.u32_BarFrameColor = s_Temp.u32_BarFrameColor;
              s_InternalData.u32_BarLimitContactAktiveBarColor = s_Temp.u32_BarLimitContactAktiveBarColor;
              s_InternalData.u32_BarLimitContactDeaktiveBarColor = s_Temp.u32_BarLimitContactDeaktiveBarColor;
              s_InternalData.u32_FrameColor = s_Temp.u32_FrameColor;
              s_InternalData.u32_IconColor = s_Temp.u32_IconColor;
              s_InternalData.u32_LabelUnitColor = s_Temp.u32_LabelUnitColor;
              s_InternalData.u32_LabelValueColor = s_Temp.u32_LabelValueColor;
              return s_InternalData;
          }

          /// <summary>
          /// Device is placed in ui8_Device and each color is copied by name. The initializer's
          /// order does not matter, because the declaration order alone decides the byte layout.
          /// </summary>
          public async Task<bool> write_Payload_DisplayColors(string CMD, InternalData_DisplayColors Data, byte Device, bool echo = false)
          {
              Payload_DisplayColors_t s_Data = new()
              {
                  u32_backgroundColor = Data.u32_backgroundColor,
                  u32_BarBackgroundColor = Data.u32_BarBackgroundColor,
                  u32_BarColor = Data.u32_BarColor,
                  u32_BarFrameColor = Data.u32_BarFrameColor,
                  u32_BarLimitContactAktiveBarColor = Data.u32_BarLimitContactAktiveBarColor,
                  u32_BarLimitContactDeaktiveBarColor = Data.u32_BarLimitContactDeaktiveBarColor,
                  u32_FrameColor = Data.u32_FrameColor,
                  u32_IconColor = Data.u32_IconColor,
                  u32_LabelUnitColor = Data.u32_LabelUnitColor,
                  u32_LabelValueColor = Data.u32_LabelValueColor,
                  ui8_Device = Device,

              };

              byte[] payload = MesstechnikCommunication.StructToBytes(s_Data, Endianness.LittleEndian);
              return await sendDataToSystem(CMD, payload, echo);
          }


          /// <summary>
          /// Has no StructLayout attribute, but all its fields are bytes, so sequential layout
          /// still gives 7 bytes without padding.
          /// </summary>
          public struct Payload_DisplaySensorOrder_t
          {
              public byte ui8_Device;//uint8
              public unsafe fixed byte ui8Ar_activSensors[NUMBER_OF_SENSORS];
          }
          /// <summary>
          /// Holds one byte per slot, in the same order as the fixed buffer.
          /// </summary>
          public struct InternalData_DisplaySensorOrder
          {
              public byte[] ui8_activeSensors;
          }

          /// <summary>
          /// Reads the six sensor-order bytes for Device without checking the echoed device byte.
          /// </summary>
          public async Task<InternalData_DisplaySensorOrder> read_Payload_DisplaySensorOrder(string CMD, byte Device, bool echo = false)
          {
              InternalData_DisplaySensorOrder s_InternalData = new()
              {
                  ui8_activeSensors = new byte[NUMBER_OF_SENSORS]
              };
              int sizeBuf = Marshal.SizeOf<Payload_DisplaySensorOrder_t>();
              byte[] rawData = await getDataOfSystem(CMD, Device, sizeBuf, echo);
              unsafe
              {
                  Payload_DisplaySensorOrder_t s_Temp = MesstechnikCommunication.BytesToStruct<Payload_DisplaySensorOrder_t>(rawData, MesstechnikCommunication.Endianness.LittleEndian);

                  for (int i = 0; i < NUMBER_OF_SENSORS; i++)
                  {
                      s_InternalData.ui8_activeSensors[i] = s_Temp.ui8Ar_activSensors[i];
                  }

                  return s_InternalData;
              }
          }
          /// <summary>
          /// Data.ui8_activeSensors needs at least six entries, because the loop indexes all six
          /// unconditionally.
          /// </summary>
          public async Task<bool> write_Payload_DisplaySensorOrder(string CMD, InternalData_DisplaySensorOrder Data, byte Device, bool echo = false)
          {
              Payload_DisplaySensorOrder_t Output = new Payload_DisplaySensorOrder_t();
              unsafe
              {
                  for (int i = 0; i < NUMBER_OF_SENSORS; i++)
                  {
                      Output.ui8Ar_activSensors[i] = Data.ui8_activeSensors[i];
                  }
              }
              Output.ui8_Device = Device;

              byte[] payload = MesstechnikCommunication.StructToBytes(Output, MesstechnikCommunication.Endianness.LittleEndian);
              return await sendDataToSystem(CMD, payload, echo);
          }
          /// <summary>
          /// Groups per-sensor limit settings with an active flag for one limit element. The sensor
          /// fields mirror those of Internal_LimitParameters_t.
          /// </summary>
          public struct Internal_LimitElement_t
          {
              public LimitContact_SensorConfig[] Sensors;
              public bool b_LimitisActive;
          }
          public struct LimitContact_SensorConfig
          {
              public bool b_Sensor_isActive;
              public bool b_BothOrUpperThreshold;
              public bool b_CheckOutsideOrInsideThresholds;
              public Int16 i16_lowerLimit;
              public Int16 i16_upperLimit;
          }


          /// <summary>
          /// Sends CMD in ASCII followed by one device byte and returns the reply payload after the
          /// three header bytes. The payload is returned only when its length equals sizeBuf. For
          /// example, a three-character command with Data 2 sends 4 bytes, and a 5-byte expected
          /// struct needs an 8-byte reply.
          /// </summary>
          public async Task<byte[]> getDataOfSystem(string CMD, byte Data, int sizeBuf, bool echo)
          {
              byte[] Command = Encoding.ASCII.GetBytes(CMD);
              // A single byte marshals to one byte, and no reordering applies to it, so Data1 is
              // always one byte long.
              byte[] Data1 = MesstechnikCommunication.StructToBytes(Data, MesstechnikCommunication.Endianness.LittleEndian);

              byte[] toSend = new byte[Command.Length + Data1.Length];

              Array.Copy(Command, 0, toSend, 0, Command.Length);
              Array.Copy(Data1, 0, toSend, Command.Length, Data1.Length);
              byte[] ret;
              // Each pass sends the full frame again. The loop ends once checkFeedback has
              // accepted a header (ret then holds the payload) or has thrown; a busy header keeps
              // it going.
              do
              {
                  // Both the send and the receive are awaited with the argument 1000 before the
                  // reply is examined.
                  await Send(toSend, 1000);
                  ReadOnlyMemory<byte> rx = await ReceiveBytes(1000);
                  // An empty reply ends the exchange with a Timeout exception instead of a retry.
                  if (!(rx.IsEmpty))
                  {
                      // When echo is set, the first toSend.Length bytes are the device repeating
                      // the request and are removed before the header is read.
                      if (echo)
                      {
                          rx = MesstechnikCommunication.removeEcho(rx.ToArray(), toSend.Length);
                      }
                      // The first three bytes form the header for checkFeedback. A reply shorter
                      // than three bytes throws in the copy.
                      byte[] Feedback = new byte[3];
                      Array.Copy(rx.ToArray(), 0, Feedback, 0, Feedback.Length);
                      ret = new byte[rx.Length - Feedback.Length];
                      // A busy header returns false without throwing. ret is then left as zeros
                      // and the loop sends again.
                      if (checkFeedback(Feedback, Command))
                      {
                          // Checking the size here ensures BytesToStruct later has exactly the
                          // bytes the target struct needs.
                          if (sizeBuf == ret.Length)
                          {
                              Array.Copy(rx.ToArray(), Feedback.Length, ret, 0, ret.Length);
                          }
                          else
                          {
                              throw new Exception("Wrong Size");
                          }
                      }

                  }
                  else
                  {
                      throw new Exception("Timeout");
                  }
                  // Thread.Sleep blocks the calling thread for the pause instead of yielding to
                  // the awaiting caller.
                  if (MesstechnikCommunication.CommunicationWasBusy())
                  {
                      System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                  }
              } while (MesstechnikCommunication.CommunicationWasBusy());
              return ret;
          }

          /// <summary>
          /// Same exchange as getDataOfSystem, but the request carries two raw device bytes, Data1
          /// then Data2.
          /// </summary>
          public async Task<byte[]> getDataOfSystem2(string CMD, byte Data1, byte Data2, int sizeBuf, bool echo)
          {
              byte[] Command = Encoding.ASCII.GetBytes(CMD);
              byte[] Data = new byte[2];
              Data[0] = Data1;
              Data[1] = Data2;

              byte[] toSend = new byte[Command.Length + Data.Length];

              Array.Copy(Command, 0, toSend, 0, Command.Length);
              Array.Copy(Data, 0, toSend, Command.Length, Data.Length);
              byte[] ret;
              do
              {
                  await Send(toSend, 1000);
                  ReadOnlyMemory<byte> rx = await ReceiveBytes(1000);
                  if (!(rx.IsEmpty))
                  {
                      if (echo)
                      {
                          rx = MesstechnikCommunication.removeEcho(rx.ToArray(), toSend.Length);
                      }
                      byte[] Feedback = new byte[3];
                      Array.Copy(rx.ToArray(), 0, Feedback, 0, Feedback.Length);
                      ret = new byte[rx.Length - Feedback.Length];
                      // The payload is copied before the header is judged. If the device was busy
                      // the loop overwrites it, and an error header throws before it is used.
                      Array.Copy(rx.ToArray(), Feedback.Length, ret, 0, ret.Length);
                      if (checkFeedback(Feedback, Command))
                      {

                          if (sizeBuf == ret.Length)
                          {
                              Array.Copy(rx.ToArray(), Feedback.Length, ret, 0, ret.Length);
                          }
                          else
                          {
                              throw new Exception("Wrong Size");
                          }
                      }
                  }
                  else
                  {
                      throw new Exception("Timeout");
                  }

                  if (MesstechnikCommunication.CommunicationWasBusy())
                  {
                      System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                  }
              } while (MesstechnikCommunication.CommunicationWasBusy());
              return ret;
          }
          /// <summary>
          /// Sends CMD in ASCII followed by Data and retries while busy. The reply payload is
          /// ignored, and the result is true only if the last header was accepted.
          /// </summary>
          public async Task<bool> sendDataToSystem(string CMD, byte[] Data, bool echo)
          {
              byte[] Command = Encoding.ASCII.GetBytes(CMD);
              byte[] toSend = new byte[Data.Length + Command.Length];
              bool result = false;

              Array.Copy(Command, 0, toSend, 0, Command.Length);
              Array.Copy(Data, 0, toSend, Command.Length, Data.Length);
              do
              {
                  await Send(toSend, 1000);
                  ReadOnlyMemory<byte> rx = await ReceiveBytes(1000);
                  if (!(rx.IsEmpty))
                  {
                      if (echo)
                      {
                          rx = MesstechnikCommunication.removeEcho(rx.ToArray(), toSend.Length);
                      }
                      byte[] Feedback = new byte[3];
                      Array.Copy(rx.ToArray(), 0, Feedback, 0, Feedback.Length);
                      byte[] ret = new byte[rx.Length - Feedback.Length];
                      Array.Copy(rx.ToArray(), Feedback.Length, ret, 0, ret.Length);
                      // Either the echo of the first three command bytes or the 0x3E 0x20 pair
                      // counts as success.
                      if (checkFeedback(Feedback, Command))
                      {
                          result = true;
                      }

                  }
                  else
                  {
                      // The message lists the sent frame as decimal byte values separated by
                      // spaces, for example "65 66 67 2".
                      throw new Exception("Timeout: " + String.Join(" ", toSend));
                  }
                  if (MesstechnikCommunication.CommunicationWasBusy())
                  {
                      System.Threading.Thread.Sleep(MesstechnikCommunication.WAITTIMEWHENBUSY);
                  }
              } while (MesstechnikCommunication.CommunicationWasBusy());
              return result;
          }

          /// <summary>
          /// Classifies the three-byte header. The result is true for acceptance and false only for
          /// the busy pair 0x3E 0x21, which also sets the shared flag; any other header throws an
          /// exception whose German text depends on the third byte.
          /// </summary>
          private static bool checkFeedback(byte[] feedback, byte[] command)
          {
              bool ret = false;
              // Clearing the flag first means a busy state from an earlier exchange cannot leak
              // into this one.
              b_CommunicationWasBusy = false;
              // && binds tighter than ||, so this reads as (0x3E and 0x20) or (all three bytes
              // equal the command's first three). When the first pair fails, the command needs at
              // least three bytes.
              if (((feedback[1] == 0x3E) && feedback[2] == 0x20) || (feedback[0] == command[0]) && (feedback[1] == command[1]) && (feedback[2] == command[2]))
              {
                  ret = true;
              }
              else if ((feedback[1] == 0x3e) && (feedback[2] == 0x21))
              {
                  b_CommunicationWasBusy = true;
              }

              else
              {
                  // Only a second byte of 0x3F leads to specific messages chosen by the third
                  // byte. Every other second byte gives the generic unknown-error message.
                  switch (feedback[1])
                  {
                      case (0x3F):
                          switch (feedback[2])
                          {
                              case (0x42):
                                  throw new Exception("Befehl unbekannt");
                              case (0x5A):
                                  throw new Exception("Bef.Zusatz unbekannt");
                              case (0x52):
                                  throw new Exception("Read/Write Fehler");
                              case (0x43):
                                  throw new Exception("Code Nummer Fehler");
                              case (0x56):
                                  throw new Exception("Wertebereich Fehler");
                              case (0x50):
                                  throw new Exception("Portkontrolle Fehler");
                              default:
                                  throw new Exception("Unbekannter Fehler");
                          }
                      default:
                          throw new Exception("Unbekannter Fehler");
                  }
              }
              return ret;
          }

          /// <summary>
          /// Reverses the bytes of each numeric field in place when the requested byte order
          /// differs from the host's. Fields that themselves have instance fields are handled by
          /// recursing with their offset added.
          /// </summary>
          private static void MaybeAdjustEndianness(Type type, byte[] data, Endianness endianness, int startOffset = 0)
          {
              // When the host order matches the requested one, the bytes are left untouched. Since
              // every call here asks for little-endian, this always returns early on a
              // little-endian host.
              if (BitConverter.IsLittleEndian == (endianness == Endianness.LittleEndian))
              {
                  return;
              }

              foreach (var field in type.GetFields())
              {
                  var fieldType = field.FieldType;

                  // Strings have no fixed in-place bytes to reverse, and static fields are not
                  // part of the layout, so both are skipped.
                  if (field.IsStatic || fieldType == typeof(string))
                  {
                      continue;
                  }

                  // Marshal.OffsetOf gives the packed position of the field, so with Pack = 1 the
                  // field after a device byte starts at offset 1.
                  var fieldOffset = Marshal.OffsetOf(type, field.Name).ToInt32();

                  if (fieldType.IsEnum)
                  {
                      fieldType = Enum.GetUnderlyingType(fieldType);
                  }

                  // Primitive types such as Int32 expose only static public fields, so this list
                  // is empty for them and they are treated as leaves.
                  var fieldSubfields = fieldType.GetFields().Where(subField => !subField.IsStatic).ToArray();

                  var fieldStart = startOffset + fieldOffset;

                  // A leaf field's bytes are reversed over its marshaled size: a UInt16 at offset
                  // 1 swaps bytes 1 and 2.
                  if (fieldSubfields.Length == 0)
                  {
                      Array.Reverse(data, fieldStart, Marshal.SizeOf(fieldType));
                  }
                  else
                  {
                      MaybeAdjustEndianness(fieldType, data, endianness, fieldStart);
                  }
              }
          }
          /// <summary>
          /// Reorders rawData in place if needed, then marshals a T from its start. The array must
          /// hold at least Marshal.SizeOf of T bytes, which the size checks in the transport
          /// methods ensure.
          /// </summary>
          internal static T BytesToStruct<T>(byte[] rawData, Endianness endianness = Endianness.LittleEndian)
              where T : struct
          {
              T result = default;

              MaybeAdjustEndianness(typeof(T), rawData, endianness);

              // Pinning keeps the array from moving while its address is in use. The finally block
              // releases the pin even if marshaling throws.
              var rawDataPtr = GCHandle.Alloc(rawData, GCHandleType.Pinned);
              try
              {
                  result = (T)Marshal.PtrToStructure(rawDataPtr.AddrOfPinnedObject(), typeof(T));
              }
              finally
              {
                  rawDataPtr.Free();
              }

              return result;
          }
          /// <summary>
          /// Marshals data into a new array of exactly its marshaled size, for example 5 bytes for
          /// Payload_FloatData_t, and then applies the byte order.
          /// </summary>
          internal static byte[] StructToBytes<T>(T data, Endianness endianness = Endianness.LittleEndian)
              where T : struct
          {
              byte[] rawData = new byte[Marshal.SizeOf(data)];

              var handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
              try
              {
                  IntPtr rawDataPtr = handle.AddrOfPinnedObject();
                  // fDeleteOld is false because the target array is freshly allocated and holds no
                  // earlier structure.
                  Marshal.StructureToPtr(data, rawDataPtr, false);
              }
              finally
              {
                  handle.Free();
              }
              // The byte order is adjusted after marshaling, because the offsets used by
              // MaybeAdjustEndianness refer to the marshaled layout.
              MaybeAdjustEndianness(typeof(T), rawData, endianness);
              return rawData;
          }
          /// <summary>
          /// Returns a copy without the first echoLength bytes. Data shorter than echoLength gives
          /// a negative length and throws.
          /// </summary>
          internal static byte[] removeEcho(byte[] data, int echoLength)
          {
              var data1 = new byte[data.Length - echoLength];
              for (int i = 0; i < data1.Length; i++)
              {
                  data1[i] = data[i + echoLength];
              }
              return data1;

          }
          /// <summary>
          /// Exposes the shared busy flag that the transport loops poll after each checkFeedback
          /// call.
          /// </summary>
          public static bool CommunicationWasBusy()
          {
              return b_CommunicationWasBusy;
          }

          #endregion

      }
  }
