using System.Net.Sockets;
using System.Text;

namespace RentaLia
{
    // State object for reading client data asynchronously
    public class StateObject
    {
        // Client  socket.

        public Socket workSocket = null;

        // Size of receive buffer.

        public const int BufferSize = 8096;

        // Receive buffer.

        public byte[] buffer = new byte[BufferSize];

        // Received data string.

        public StringBuilder sb = new StringBuilder();
    }
}
