/*
 * Opens a TCP connection to a proxy and asks it, with an HTTP CONNECT request carrying Basic
 * credentials, to tunnel to a destination host and port. The connected socket is returned only
 * when the proxy's reply contains "200 Connection established". A refused tunnel or any exception
 * gives null.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Security.Principal;
using com.renterix.security;
using com.renterix.security.Exceptions;
using com.renterix.security.Mensajes;
using System.Net.Sockets;

namespace com.renterix
{
    public class HttpPasarela : com.renterix.security.BaseImp
    {
        private IPHostEntry proxyentry;
        private IPAddress proxyip;
        private IPEndPoint proxyendpoint;
        /// <summary>
        /// Static, so all instances share it, and each call replaces the socket held from an
        /// earlier call.
        /// </summary>
        private static System.Net.Sockets.Socket mysocket;


        public System.Net.Sockets.Socket httpPasarela(string proxyipadd, string port,string struid, string strpwd, string destip,string destport)
        {
            try
            {
                proxyentry = Dns.GetHostEntry(proxyipadd);
                // Only the first address that DNS returns for the proxy name is tried.
                proxyip = proxyentry.AddressList[0];
                // A non-numeric port throws here, and the catch below turns that into a null
                // result.
                int portproxy = int.Parse(port);
                proxyendpoint = new IPEndPoint(proxyip, portproxy);
                mysocket = new System.Net.Sockets.Socket(proxyip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                mysocket.Connect(proxyendpoint);

                string uidpwd = encodeUIDPWD(struid.ToString(), strpwd.ToString());
                string resp = "CONNECT " + destip + ":" + destport + " HTTP/1.0\nProxy-Authorization:Basic " + uidpwd + "\n\n";
                byte[] bMsg = System.Text.Encoding.ASCII.GetBytes(resp);
                byte[] recv = new byte[500];
                mysocket.Send(bMsg, bMsg.Length, SocketFlags.None);
                // Only this one read, of at most 500 bytes, is searched for the success text.
                mysocket.Receive(recv, 500, SocketFlags.None);
                string strproxy = System.Text.Encoding.ASCII.GetString(recv);
                int searchIndex = strproxy.IndexOf("200 Connection established");
                
                if (searchIndex == -1)
                {
                    return null;
                }
                else
                {
                    return mysocket;
                }
            }
            catch (System.Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Joins the user and password as "uid:pwd" and takes its UTF-8 bytes before handing them
        /// to the encoder.
        /// </summary>
        private string encodeUIDPWD(string uid, string pwd)
        {
            string s = uid + ":" + pwd;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            Base64Encoder encoder = new Base64Encoder(bytes);
            return encoder.GetEncoded();
        }

    }
}
