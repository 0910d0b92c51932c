/*
 * Talks to a measuring device over one serial port that all instances share through static fields.
 * The port's receive handler appends incoming bytes to a text buffer. A 50 ms timer cuts that
 * buffer into packages at each 0x0E character and queues them. sendQuestionOnly clears the queue,
 * writes a command, waits the full timeout and takes the first queued package as the answer. The
 * receive thread, the timer thread and the caller all touch the buffer and the queue, and OpenPort
 * must succeed before any command is sent.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;

namespace MesstechnikCommunication
{
    public class CDeviceComUart
    {
        /// <summary>
        /// Static, so every instance and every static method works on the same port.
        /// </summary>
        public static SerialPort port = new SerialPort();
        private static System.Threading.Timer ReadTimer;
        /// <summary>
        /// Received text not yet split into packages; after each split only the text after the last
        /// separator remains.
        /// </summary>
        private static string st_RecievedString = "";
        // Guards the receive buffer and the package queue, which three threads share.
        private static readonly object o_ReceiveLock = new object();
        /// <summary>
        /// Returns a reference to the static buffer, so assigning through it replaces the buffer
        /// shared by all instances.
        /// </summary>
        public ref string rst_RecievedString { get => ref st_RecievedString; }


        /// <summary>
        /// Complete packages in arrival order, filled by timertick and read by sendQuestionOnly.
        /// </summary>
        public static Queue<string> queue_RecievedPackages = new Queue<string>();

        public CDeviceComUart()
        {
            // The shared port keeps one DataReceived handler, however many instances are made.
            port.DataReceived -= new SerialDataReceivedEventHandler(received_data);
            port.DataReceived += new SerialDataReceivedEventHandler(received_data);
            // Every 50 ms the timer splits the receive buffer into packages; one timer serves all
            // instances.
            ReadTimer?.Dispose();
            ReadTimer = new System.Threading.Timer(timertick, new AutoResetEvent(false), 50, 50);
        }
        ~CDeviceComUart()
        {
        }



        /// <summary>
        /// Sends one command and returns the first package received within Timeout milliseconds, or
        /// an empty string if none arrived. The loop body runs once, since both outcomes set stop
        /// to false.
        /// </summary>
        public static string sendQuestionOnly(string data, int Timeout)
        {
            string answer = "";
            bool stop = true;

            while (stop)
            {
                // Drops packages left from earlier traffic so a stale reply is not taken as the
                // answer.
                if (queue_RecievedPackages.Count > 0)
                {
                    lock (o_ReceiveLock)
                    {
                        queue_RecievedPackages.Clear();
                    }
                }
                // WriteLine adds the port's NewLine after the carriage return appended here.
                port.WriteLine(data + '\r');
                Debug.WriteLine("Sent: " + data + '\r' + " Comport" + port.PortName);

                // The wait lasts the whole Timeout, because only the one-shot timer below signals
                // this event, not the arrival of a package; with Timeout 200 the call blocks about
                // 200 ms, while timertick runs about four times.
                AutoResetEvent receiveNow = new AutoResetEvent(false);
                // Period 0 makes the timer fire once; a Timeout of -1 means it never fires and
                // WaitOne does not return.
                System.Threading.Timer timer = new System.Threading.Timer(timerevent, receiveNow, Timeout, 0);
                try
                {
                    receiveNow.WaitOne();
                }
                catch
                {
                    //error
                }
                finally
                {
                    timer.Dispose();
                }
                // Only the oldest package is taken; any others stay queued until the next call
                // clears them.
                if (queue_RecievedPackages.Count > 0)
                {
                    lock (o_ReceiveLock)
                    {
                        answer = queue_RecievedPackages.Dequeue();
                    }
                    stop = false;
                }
                else
                {
                    Debug.WriteLine("TIMEOUT");
                    stop = false;

                }
            }

            return answer;
        }

        /// <summary>
        /// Runs on a serial-port thread and appends to the same string the timer splits, under the
        /// same lock.
        /// </summary>
        private static void received_data(object sender, SerialDataReceivedEventArgs e)
        {
            string dataStr;
            byte[] data = new Byte[5];
            // Drains the port in chunks of up to five bytes, e.g. 12 waiting bytes are read as 5,
            // 5 and 2. ASCII decoding turns any byte above 127 into a question mark.
            while (((SerialPort)sender).BytesToRead > 0)
            {
                int count = port.Read(data, 0, 5);
                dataStr = System.Text.Encoding.ASCII.GetString(data, 0, count);
                lock (o_ReceiveLock)
                {
                    st_RecievedString += dataStr;
                }
            }
        }

        private static void timertick(object state)
        {

            // Skips the split until a timer has been assigned.
            if (ReadTimer != null)
            {
                lock (o_ReceiveLock)
                {
                    // Example: a buffer holding A, 0x0E, B, 0x0E, C splits into A, B and C; A and
                    // B are queued and C stays as the new buffer. Two adjacent separators queue an
                    // empty package.
                    if (st_RecievedString.Contains('\xE'))
                    {
                        List<string> splits = new List<string>();
                        splits = st_RecievedString.Split('\xE').ToList();
                        while (splits.Count > 0)
                        {
                            // The last split element is the text after the final separator and is
                            // not enqueued yet.
                            if (splits.Count > 1)
                                queue_RecievedPackages.Enqueue(splits[0]);
                            splits.RemoveAt(0);
                        }
                        // Only the incomplete trailing package stays in the buffer.
                        st_RecievedString = st_RecievedString.Substring(st_RecievedString.LastIndexOf('\xE') + 1);
                    }
                }

            }

        }

        /// <summary>
        /// Callback of the one-shot timer in sendQuestionOnly; setting the event ends its wait.
        /// </summary>
        private static void timerevent(object state)
        {

            AutoResetEvent receiveNow = (AutoResetEvent)state;
            receiveNow.Set();
        }

        /// <summary>
        /// Sets the shared port to 115200 baud with DTR on and opens it, reporting the result as
        /// the text Connected or NotConnected. Data bits, parity and stop bits keep the SerialPort
        /// defaults. Any exception, such as an unknown port name, a port in use, or setting
        /// PortName while the port is open, gives NotConnected.
        /// </summary>
        public static string OpenPort(string portName)
        {
            try
            {
                port.PortName = portName;
                port.BaudRate = 115200;
                port.DtrEnable = true;
                port.Open();

                return "Connected";

            }
            catch
            {
                return "NotConnected";
            }
        }

        /// <summary>
        /// Closes only an open port and swallows errors; the receive handler and split timer stay
        /// in place, so a later OpenPort resumes with them.
        /// </summary>
        public static void ClosePort()
        {
            try
            {
                if (port.IsOpen)
                {
                    port.Close();
                }
            }
            catch
            {
                //do nothing
            }

        }
    }
}
