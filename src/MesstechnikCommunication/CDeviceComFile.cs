using System.IO;

namespace MesstechnikCommunication
{
    /// <summary>
    /// Numeric values double as the int return codes of OpenPort.
    /// </summary>
    enum Input
    {
        NotConnected,
        Connected
    };

    public class CDeviceComFile
    {
        private BinaryReader reader;
        private BinaryWriter writer;

        public CDeviceComFile()
        {
        }

        ~CDeviceComFile()
        {
        }

        /// <summary>
        /// Returns 1 when the file opened, 0 on any exception.
        /// </summary>
        public int OpenPort(string fileName)
        {
            int result;

            try
            {
                //open device for reading and writing...
                var fs = new FileStream(fileName, FileMode.Open);
                // Reader and writer share one FileStream, so reads and writes move the same
                // position.
                reader = new BinaryReader(fs);
                writer = new BinaryWriter(fs);
                result = (int)Input.Connected;
            }
            catch
            {
                //something went wrong while opening the file (Is it missing? Is it already opened?)
                result = (int)Input.NotConnected;
            }

            return result;
        }

        public void ClosePort()
        {
            // Closing the writer flushes and closes the shared stream.
            writer?.Close();
            reader = null;
            writer = null;
        }
    }
}
