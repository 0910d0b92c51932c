// DeviceStandIn: stands in for the measuring device that FeelConsumerTool configures over a serial
// port. It opens the given port at 115200 baud and answers each telegram as the device would, from
// the state in Device.cs. Frame, both ways: FE, FA, 7F, total length (payload + 6), payload, XOR of
// the payload bytes, FD.
// Start: dotnet run --project stubs/DeviceStandIn -- <port>
using System.IO.Ports;

namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var port = new SerialPort(args[0], 115200);
            port.Open();
            Console.WriteLine($"Device stand-in answering on {args[0]}");
            Serve(port, new Device());
        }

        /// <summary>
        /// Answers telegrams on an open port until it is closed (a read the close interrupts ends
        /// it). A frame with a wrong end byte or XOR gets no answer.
        /// </summary>
        public static void Serve(SerialPort port, Device device)
        {
            try
            {
                while (true)
                {
                    if (port.ReadByte() != 0xFE) continue;
                    byte[] header = Read(port, 3);
                    if (header[2] < 6) continue;
                    byte[] rest = Read(port, header[2] - 4);
                    byte[] payload = rest[..^2];
                    if (rest[^1] != 0xFD || rest[^2] != Xor(payload)) continue;
                    byte[] frame = Frame(device.Handle(payload));
                    port.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception e) when (e is ObjectDisposedException || !port.IsOpen)
            {
                // The port was closed: serving ends
            }
        }

        private static byte[] Read(SerialPort port, int count)
        {
            byte[] data = new byte[count];
            for (int done = 0; done < count;)
            {
                done += port.Read(data, done, count - done);
            }
            return data;
        }

        private static byte Xor(byte[] payload)
        {
            byte x = 0;
            foreach (byte b in payload) x ^= b;
            return x;
        }

        private static byte[] Frame(byte[] payload)
        {
            return [0xFE, 0xFA, 0x7F, (byte)(payload.Length + 6), .. payload, Xor(payload), 0xFD];
        }
    }
}
