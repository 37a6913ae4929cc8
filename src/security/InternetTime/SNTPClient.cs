using System;
using System.Net;
using System.Net.Sockets;

namespace com.renterix.security.InternetTime
{
    /// <summary>
    /// Asks an SNTP server (UDP port 123) for the time with one client request.
    /// </summary>
    public class SNTPClient
    {
        private static readonly DateTime epocaNTP = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private string host;
        private byte[] respuesta;

        public SNTPClient(string host)
        {
            this.host = host;
        }

        /// <summary>
        /// The server's receive time, as local time.
        /// </summary>
        public DateTime ReceiveTimestamp
        {
            get { return LeerTimestamp(32).ToLocalTime(); }
        }

        /// <summary>
        /// Sends the request and reads the answer; throws when none comes within the timeout.
        /// The system clock is never set here.
        /// </summary>
        public void Connect(bool updateSystemTime, int timeoutMs)
        {
            using (UdpClient cliente = new UdpClient())
            {
                cliente.Client.ReceiveTimeout = timeoutMs;
                cliente.Connect(host, 123);
                byte[] peticion = new byte[48];
                peticion[0] = 0x1B; // version 3, client mode
                cliente.Send(peticion, peticion.Length);
                IPEndPoint origen = null;
                byte[] datos = cliente.Receive(ref origen);
                if (datos.Length < 48 || (datos[0] & 0x07) != 4)
                {
                    throw new InvalidOperationException("no SNTP server answer from " + host);
                }
                respuesta = datos;
            }
        }

        private DateTime LeerTimestamp(int offset)
        {
            ulong segundos = 0, fraccion = 0;
            for (int i = 0; i < 4; i++)
            {
                segundos = (segundos << 8) | respuesta[offset + i];
                fraccion = (fraccion << 8) | respuesta[offset + 4 + i];
            }
            return epocaNTP.AddSeconds(segundos).AddTicks((long)(fraccion * TimeSpan.TicksPerSecond >> 32));
        }
    }
}
