using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net;
using com.renterix.security;
using com.renterix.security.Exceptions;

namespace com.renterix
{
	/// <summary>
	/// Builds the XML timestamp request, sends it to the TSA over a raw socket and takes the RFC
	/// 3161 token out of the reply.
	/// </summary>
	public class TSACommunicationXML : BaseImp
    {
        //Clase para la generación de mensajes de petición y parseo de la respuesta recibida de un servidor TSA
       
        private String host;
                //The IP of the TSA Server
        private Int64 port;
                //The Port of the TSA Server 
        private String esquema;
        private String statusDescription ;
        private String response;
        private TSACommunication cTsa = new TSACommunication();
        public String Host 
        {
            get { return host; }
            set { host = value; }
        }
        public Int64 Port 
        {
            get { return port; }
            set { port = value; }
        }
        public String Esquema
        {
            get { return esquema; }
            set { esquema = value; }
        }
        private String StatusDescription 
        {
            get { return statusDescription; }
            set { statusDescription = value; }
        }
        private String Response 
        {
            get { return response; }
            set { response = value; }
        }
		private String proxyHostXML;
		private Int64 proxyPortXML;
		private String proxy_username;
		private String proxy_password;			

		public String ProxyHostXML 
        {
			get { return proxyHostXML; }
			set { proxyHostXML = value; }
		}
		public Int64 ProxyPortXML 
        {
			get { return proxyPortXML; }
			set { proxyPortXML = value; }
		}
		public String Proxy_UsernameXML 
        {
			get { return proxy_username; }
			set { proxy_username = value; }
		}
		public String proxy_PasswordXML 
        {
			get { return proxy_password; }
			set { proxy_password = value; }
		}
		//Realiza la comunicación con el servidor TSA mediante un socket, a través del proxy si es necesario
     	private void tsaXMLRequest(byte[] reqData) 
        {         
     		try 
            {        
		        // The system proxy settings decide whether the TSA is reached directly or through
		        // an HTTP tunnel.
		        System.Net.IWebProxy proxy = System.Net.WebRequest.GetSystemWebProxy();		
				// Blank proxy credentials are replaced by the process's default network
				// credentials, and the replacement is stored in the fields for later calls.
				if (proxy_username == null || proxy_username == String.Empty || proxy_username.Trim().Length == 0) 
                {
					proxy_username = System.Net.CredentialCache.DefaultNetworkCredentials.UserName;
				}

				if (proxy_password == null || proxy_password == String.Empty || proxy_password.Trim().Length == 0) 
                {
					proxy_password = System.Net.CredentialCache.DefaultNetworkCredentials.Password;
				}

	 			proxy.Credentials = new System.Net.NetworkCredential(proxy_username, proxy_password);
	        	Socket socket = null;
                
                // IPAddress.Parse accepts only a literal address, so Host must be an IP address,
                // not a name.
                IPAddress ipAddress = IPAddress.Parse(host);
	            // The checked cast throws OverflowException if Port exceeds Int32 range, and the
	            // catch below turns that into a comException.
	            IPEndPoint ipendpoint = new IPEndPoint(ipAddress, checked((int)port));
	            Uri uri = new Uri("http://" + host + ":" + port.ToString());
                
	            if (!proxy.IsBypassed(uri)) 
	            {		
	            	String host_proxy;
					String port_proxy;
	            	
	            	// Explicit proxy host and port take priority, and each one falls back
	            	// separately to what the system proxy reports for this URI.
	            	if (proxyHostXML == null || proxyHostXML == String.Empty || proxyHostXML.Trim().Length == 0) 
	            	{
					 	host_proxy = proxy.GetProxy(uri).Host;
					} 
					else 
					{					
						host_proxy = proxyHostXML;					
					}
					
					if (proxyPortXML == 0) 
					{					
						port_proxy = proxy.GetProxy(uri).Port.ToString();
					} 
					else 
					{
						port_proxy = proxyPortXML.ToString();					
					}
					
					HttpPasarela pasarela = new HttpPasarela();
					socket = pasarela.httpPasarela(host_proxy, port_proxy, proxy_username, proxy_password, host, port.ToString());
					
					// A null tunnel socket falls back to a direct connection to the TSA.
					if (socket == null) 
					{
	            		/*Si no hay proxy usa el IP del DNS del XML*/
	            		try 
	            		{
			            	// Three connect attempts are made in order, first TCP and then
			            	// ProtocolType.IP on the endpoint's family, then TCP over IPv4; only
			            	// the last attempt's exception propagates.
			            	socket = new System.Net.Sockets.Socket(ipendpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        		     		socket.Connect(ipendpoint);
						} 
						catch (System.Exception) 
						{
							try 
							{
								socket = new System.Net.Sockets.Socket(ipendpoint.AddressFamily, SocketType.Stream, ProtocolType.IP);
        		     			socket.Connect(ipendpoint);			
							} 
							catch (System.Exception) 
							{			
								socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        		     			socket.Connect(ipendpoint);			
							}				
						}
					
					}
				
				} 
				else 
				{
					try 
					{
		            		socket = new System.Net.Sockets.Socket(ipendpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		             		socket.Connect(ipendpoint);
					} 
					catch (System.Exception) 
					{					
						try 
						{
							socket = new System.Net.Sockets.Socket(ipendpoint.AddressFamily, SocketType.Stream, ProtocolType.IP);
		             		socket.Connect(ipendpoint);
						} 
						catch (System.Exception) 
						{
							socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		             		socket.Connect(ipendpoint);			
						}						
			            	
					}
				
				}
	             
				socket.Send(reqData);
	            
	            /*Receive Response in a Byte Buffer*/
	            byte[] data = new byte[10];
	            int numBytes = 0;
				int num_msg = 0;
	            response = string.Empty;
	            
	            // The reply starts with a 10-digit ASCII length, "0000000300" giving 300. If fewer
	            // than 10 bytes arrive, the buffer stays 10 bytes and those bytes are not added to
	            // the response.
	            numBytes = socket.Receive(data);
	            if (numBytes == 10)
				{
					num_msg = Convert.ToInt32(Encoding.UTF8.GetString(data, 0, 10));
					// The buffer is limited to the socket receive buffer, so a large reply is read
					// in several passes.
					data = new byte[Math.Min(num_msg, socket.ReceiveBufferSize)];
				}
				// The loop reads until the server closes the connection, a Receive result of 0,
				// and does not stop at the declared length.
				do
	            {
	            	numBytes = socket.Receive(data);
	            	if (numBytes > 0) 
	            	{
						response += Encoding.UTF8.GetString(data, 0, numBytes);
	            	}            
	            } while(numBytes > 0);
	 			socket.Close();  
				
		   		statusDescription = "OK";				
        	} 
            catch (System.Exception e) 
            {
            	// The status is set before rethrowing, but GetTimeStampFromTSA swallows the
            	// exception and returns null anyway.
            	statusDescription = "ERROR: " + e.Message;
            	throw new comException(e.Message, e, 50701);
        	}
	   	}
        
        /// <summary>
        /// Returns the parsed token, or null on any failure; no exception reaches the caller.
        /// </summary>
        public byte[] GetTimeStampFromTSA(byte[] dataToBeSigned, String algo)
        {
            try
            {
                //Obtenemos el mensaje de petición
                byte[] reqData = MakeTSARequestXML(dataToBeSigned, algo);

                //Comprobamos si la petición se ha realizado satisfactoriamente
                if (reqData == null)
                {
                    return null;
                }
                        
                //Realizamos la petición de sellado de tiempo
                tsaXMLRequest(reqData);
                        
                //Se comprueba que no ha habido ningún problema
                if (StatusDescription != "OK")
                {
                    return null;
                }
                        
                //Se comprueba que la respuesta no está vacía.
                if (Response.Length < 25)
                {
                    return null;
                }
                            
                //Se analiza la respuesta recibida            
                return AnalizaTSAResponseXML(Response);
             }
            catch (System.Exception)
            {
            }
            return null;
        }
        
        //Método que auxilia el parseo del mensaje de respuesta.
        private byte[] AnalizaTSAResponseXML(String strTSAResp)
        {
            String tsaBase64Response = "<response codigo_retorno=\"0\">";
            String footerResponse = "</response>";
            String responseTsa = String.Empty;
            
            int position = 0;
            int lastPosition = 0;
                
            // Only a reply with codigo_retorno="0" is accepted; any other return code gives null.
            if (!strTSAResp.Contains(tsaBase64Response) || !strTSAResp.Contains(footerResponse))
            {
                return null;
            }
                    
            position = (strTSAResp.IndexOf(tsaBase64Response) + tsaBase64Response.Length);
            lastPosition = strTSAResp.IndexOf(footerResponse);
                
            // The text between the first opening tag and the first closing tag must be pure
            // Base64; FromBase64String throws otherwise.
            responseTsa = strTSAResp.Substring(position, (lastPosition - position));
            return cTsa.AnalizaTSAResponse(Convert.FromBase64String(responseTsa));
        }
        
        //Método que auxilia la realización de la petición de sellado de tiempo.
        private byte[] MakeTSARequestXML(byte[] dataToBeSigned, String algoritmo)
        {
            try
            {
                //Cálculo de la petición para los datos de entrada
                byte[] Hash = null;
                Hash = cTsa.MakeTSARequest(dataToBeSigned, algoritmo);
                        
                //Se analiza si se ha podido realizar el cálculo.
                if (Hash == null)
                     return null;
                
				return XmlRequestTSA(Hash);		
             }
            catch (System.Exception)
            {
            }
            return null;
        }
        
        //Método que construye el mensaje XML de petición de sellado de tiempo precedido de su tamaño.
        private byte[] XmlRequestTSA(byte[] request3161)
        {
            if (request3161 == null)
            {
                return null;
            }

            String request = String.Empty;

            try
            {
                request = Convert.ToBase64String(request3161);
            }
            catch (System.Exception)
            {
                return null;
            }

            //Construimos nuestro mensaje XML   
            XmlDocument xDoc = new XmlDocument();
            String xmlRequest = String.Empty;

            try
            {
                
            	// The Base64 request and the schema location are joined into the XML as text; a
            	// quote in esquema breaks LoadXml and the method returns null.
            	xDoc.LoadXml("<RENTERIX-eTimeStamp xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"" + esquema +"\"><request>" + request + "</request></RENTERIX-eTimeStamp>");

                //Insertamos la cabecera del XML
                XmlDeclaration xDeclaration = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement root = xDoc.DocumentElement;
                xDoc.InsertBefore(xDeclaration, root);

                //Calculamos el tamaño de la petición con 10 dígitos (indicado al principio del mensaje XML
                //con lo que 80 bytes-> 0000000080, 300 bytes-> 0000000300
                xmlRequest = Convert.ToString(xDoc.InnerXml.Length);
                // Left-pads with zeros to 10 digits, so 80 becomes "0000000080". A length with
                // more than 10 digits would never end this loop.
                for (; xmlRequest.Length != 10; xmlRequest = xmlRequest.Insert(0, "0"));
                
                //La codificación ISO8859-1, se puede usar el UTF-8 ya que la realizamos mediante
                //Base64 y el texto obtenido es solo ASCII
                return Encoding.GetEncoding("iso-8859-1").GetBytes(xmlRequest + xDoc.InnerXml);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
