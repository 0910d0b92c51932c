using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;

namespace ValbevikProtokolle
{
    public class ValbevikProtokoll
    {
        protected SerialPort _serialPort = new SerialPort();

        protected const int LengthTelegramHeader = 4;
        protected const int TelegramOverhead = 6;
        protected const int MaxTelegramLength = 255;

        protected const byte DefaultMasterAdress = 0x7F;
        protected const byte DefaultSlaveAdress = 0xFA;
        protected const string DefaultPortName = "";
        protected const int DefaultBaudrate = 115200;

        protected const byte DefaultTelegramStartByte = 0xFE;
        protected const byte DefaultTelegramEndByte = 0xFD;

        protected byte[] _buffer = new byte[1024 * 2];

        public byte TelegramStartByte { get; set; } = DefaultTelegramStartByte;
        public byte TelegramEndByte { get; set; } = DefaultTelegramEndByte;
        public byte MasterAddress { get; set; } = DefaultMasterAdress;
        public byte SlaveAddress { get; set; } = DefaultSlaveAdress;
        public int RetryDelay { get; set; } = 10;

        public bool EnableCRC { get; set; }
        public int Retrys { get; set; } = 0;

        public ValbevikProtokoll() : this(DefaultPortName, DefaultBaudrate, DefaultSlaveAdress, DefaultMasterAdress)
        {

        }
        public ValbevikProtokoll(string comPort, int baudrate) : this(comPort, baudrate, DefaultSlaveAdress, DefaultMasterAdress)
        {

        }

        public ValbevikProtokoll(byte slaveAddress, byte masterAddress) : this(DefaultPortName, DefaultBaudrate, slaveAddress, masterAddress)
        {

        }

        public ValbevikProtokoll(string comPort, int baudrate, byte slaveAddress, byte masterAddress)
        {
            if (!string.IsNullOrWhiteSpace(comPort))
            {
                _serialPort.PortName = comPort;
            }
            _serialPort.BaudRate = baudrate;
            SlaveAddress = slaveAddress;
            MasterAddress = masterAddress;
        }

        public ValbevikProtokoll(SerialPort sp) : this(sp, DefaultSlaveAdress, DefaultMasterAdress)
        {

        }

        public ValbevikProtokoll(SerialPort sp, byte slaveAddress, byte masterAddress)
        {
            _serialPort = sp;
            SlaveAddress = slaveAddress;
            MasterAddress = masterAddress;
        }

        public Task Connect()
        {
            _serialPort.Open();
            return Task.CompletedTask;
        }

        public Task Connect(SerialPort sp)
        {
            _serialPort = sp;
            _serialPort.Open();
            return Task.CompletedTask;
        }

        public Task Connect(string comPort, int baudrate)
        {
            if (!string.IsNullOrWhiteSpace(comPort))
            {
                _serialPort?.Close();
                _serialPort = new SerialPort { PortName = comPort, BaudRate = baudrate };
            }
            _serialPort.Open();
            return Task.CompletedTask;
        }

        public async Task Disconnect()
        {
            await Task.CompletedTask;
            _serialPort?.Close();
        }


        public static string PrintData(ReadOnlyMemory<byte> bytes)
        {
            string retval = "";
            foreach (var item in bytes.Span)
            {
                retval = $"{retval}{item:X2} ";
            }
            return retval;
        }

        public void DiscardInBuffer()
        {
            _serialPort.DiscardInBuffer();
        }
        public void DiscardOutBuffer()
        {
            _serialPort.DiscardOutBuffer();
        }

        protected static async Task Timeout(int timeout)
        {
            await Task.Delay(timeout);
            throw new TimeoutException();
        }

        public async Task<ReadOnlyMemory<byte>> ReceiveBytes(int timeout)
        {
            ReadOnlyMemory<byte> retval = default;
            Array.Clear(_buffer, 0, _buffer.Length);
            int actualBufferPosition = 0;
            bool telegramReceived = false;
            bool timedOut = false;

            async Task receiveTask()
            {

#if DEBUG
                Trace.Write("Rx: ");
#endif
                while (telegramReceived == false && timedOut == false)
                {
                    int byteRxLen = _serialPort.BytesToRead > 0 ? _serialPort.BaseStream.Read(_buffer, actualBufferPosition, 1) : 0;
                    if (byteRxLen == 0)
                    {
                        await Task.Delay(5);
                        continue;
                    }

                    actualBufferPosition += byteRxLen;
#if DEBUG
                    Trace.Write($"{PrintData(new ReadOnlyMemory<byte>(_buffer, actualBufferPosition - byteRxLen, byteRxLen))}");
#endif


                    try
                    {
                        telegramReceived = RemoveValbevikTelegramm(_buffer, out retval, EnableCRC);
                    }
                    catch (Exception) { }
                }
#if DEBUG
                Trace.Write(" :Complete");
#endif
            }

            var timeoutTask = Task.Run(() => Timeout(timeout));
            var receiveTask1 = Task.Run(receiveTask);
            var twoTasks = Task.WhenAny(timeoutTask, receiveTask1);

            var finishedTask = await twoTasks;
            Trace.WriteLine("");

            if (finishedTask == timeoutTask)
            {
                timedOut = true;
                if (timeoutTask?.Exception != null)
                {
                    _serialPort.DiscardInBuffer();
                    if (actualBufferPosition != 0)
                    {
                        throw new TimeoutException("Timeout - Received: " + PrintData(new Memory<byte>(_buffer, 0, actualBufferPosition)));
                    }
                    else
                    {
                        throw new TimeoutException();
                    }
                }
            }
            else
            {
                if (receiveTask1?.Exception != null)
                {
                    throw receiveTask1?.Exception.InnerException;
                }
            }

            return retval;
        }

        public async Task<string> ReceiveString(int timeout)
        {
            var retval = await ReceiveBytes(timeout);

            var retString = System.Text.Encoding.ASCII.GetString(retval.Span);
            if (retString.StartsWith("W") && retString[1] != '>')
            {
                if (retString[1] == '?')
                {
                    switch (retString[2])
                    {
                        case 'B': throw new Exception("Kein Acknowledge Befehl unbekannt"); break;
                        case 'Z': throw new Exception("Kein Acknowledge Befehlszusatz unbekannt"); break;
                        case 'R': throw new Exception("Kein Acknowledge read write Fehler"); break;
                        case 'C': throw new Exception("Kein Acknowledge Codenummer Fehler"); break;
                        case 'V': throw new Exception("Kein Acknowledge Wertebereich Fehler"); break;
                        case 'N': throw new Exception("Kein Acknowledge Signalnoise"); break;
                        case 'P': throw new Exception("Kein Acknowledge Protokollfehler"); break;
                        default: throw new Exception("Kein Acknowledge"); break;
                    }
                }
                else
                {
                    throw new Exception("Kein Acknowledge");
                }
            }

            return retString;
        }

        public async Task Send(ReadOnlyMemory<byte> bytes, int timeout = 1000)
        {
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));
            var fsmrawdata = AddValbevikTelegramm(bytes.Span);
            await _serialPort.BaseStream.WriteAsync(fsmrawdata, cts.Token);
        }

        public async Task Send(string command, int timeout = 1000)
        {
            command = command.PadRight(3);
            var bytes = System.Text.Encoding.ASCII.GetBytes(command);
            _serialPort.DiscardOutBuffer();
            _serialPort.DiscardInBuffer();
            await Send(bytes, timeout);
        }

        protected byte[] AddValbevikTelegramm(ReadOnlySpan<byte> rawData)
        {
            var retval = new byte[rawData.Length + TelegramOverhead];
            retval[0] = TelegramStartByte;
            retval[1] = SlaveAddress;
            retval[2] = MasterAddress;
            retval[3] = retval.Length == 266 ? (byte)0x8a : Convert.ToByte(retval.Length <= MaxTelegramLength ? retval.Length : throw new Exception("Unzulässige Daetnlänge nicht <256 oder 266"));
            int crc = 0;
            for (int i = 0; i < rawData.Length; i++)
            {
                retval[i + LengthTelegramHeader] = rawData[i];
                crc = crc ^ rawData[i];
            }
            crc = crc & 0xFF;
            retval[retval.Length - 2] = Convert.ToByte(crc);
            retval[retval.Length - 1] = TelegramEndByte;
            return retval;
        }

        protected bool RemoveValbevikTelegramm(ReadOnlyMemory<byte> dataWithTelegram, out ReadOnlyMemory<byte> dataWithoutTelegram, bool checkCrc = false)
        {
            ReadOnlyMemory<byte> dataTelegram = default;
            dataWithoutTelegram = default;

            int indexTelegramStart = dataWithTelegram.Span.IndexOf(TelegramStartByte);
            int indexTelegramStop = dataWithTelegram.Span.LastIndexOf(TelegramEndByte);

            if ((indexTelegramStart == -1) || (indexTelegramStop == -1) || (indexTelegramStop <= indexTelegramStart))
            {
                return false;
            }

            dataTelegram = dataWithTelegram.Slice(indexTelegramStart, (indexTelegramStop - indexTelegramStart) + 1);
            if (dataTelegram.Length <= TelegramOverhead)
            {
                return false;
            }

            dataWithoutTelegram = dataTelegram.Slice(LengthTelegramHeader, dataTelegram.Length - TelegramOverhead);
            if (dataTelegram.Span[3] != (dataTelegram.Length == 266 ? 0x8a : dataTelegram.Length))
            {
                return false;
            }

            if (checkCrc)
            {
                int crc = 0;
                foreach (var item in dataWithoutTelegram.Span)
                {
                    crc = crc ^ item;
                }
                crc = crc & 0xFF;
                byte calculatecrc = Convert.ToByte(crc);
                if (calculatecrc != dataTelegram.Span[dataTelegram.Span.Length - 2])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
