/*
 * Turns an XML configuration string into an Organization. The text is loaded into an XmlDocument,
 * and each direct child of the root element is matched by its element name. Its trimmed text is
 * stored in the property of the same name. SNTP_TIMEOUT is converted to an integer, SNTP_SERVERS
 * adds one list entry per SNTP_SERVER child, and any other child is ignored.
 */
using System;
using System.Xml;

namespace com.renterix.security
{
    /// <summary>
    /// Reads the connection configuration: a root element holding one element per Organization
    /// property, and SNTP_SERVERS with one SNTP_SERVER element per host.
    /// </summary>
    public class OrganizationParser
    {
        public Organization parse(string xml)
        {
            XmlDocument documento = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the XML
            // refers to.
            documento.XmlResolver = null;
            // Malformed or empty XML makes LoadXml throw an XmlException, which reaches the
            // caller.
            documento.LoadXml(xml);

            Organization organizacion = new Organization();
            foreach (XmlNode nodo in documento.DocumentElement.ChildNodes)
            {
                // Leading and trailing whitespace is dropped, so " 389 " is stored as "389". If an
                // element name repeats, the later value overwrites the earlier one.
                string valor = nodo.InnerText.Trim();
                // Names are matched exactly and case-sensitively, including any prefix. Text
                // nodes, comment nodes and unknown elements fall through without effect.
                switch (nodo.Name)
                {
                    case "ID_ORG":
                        organizacion.ID_ORG = valor;
                        break;
                    case "LDAP_HOST":
                        organizacion.LDAP_HOST = valor;
                        break;
                    case "LDAP_PORT":
                        organizacion.LDAP_PORT = valor;
                        break;
                    case "LDAP_DN":
                        organizacion.LDAP_DN = valor;
                        break;
                    case "BINDDN":
                        organizacion.BINDDN = valor;
                        break;
                    case "PASSWORD":
                        organizacion.PASSWORD = valor;
                        break;
                    case "TSA_HOST":
                        organizacion.TSA_HOST = valor;
                        break;
                    case "TSA_PORT":
                        organizacion.TSA_PORT = valor;
                        break;
                    case "PROXY_HOST":
                        organizacion.PROXY_HOST = valor;
                        break;
                    case "PROXY_PORT":
                        organizacion.PROXY_PORT = valor;
                        break;
                    case "PROXY_USER":
                        organizacion.PROXY_USER = valor;
                        break;
                    case "PROXY_PASSWORD":
                        organizacion.PROXY_PASSWORD = valor;
                        break;
                    case "SNTP_TIMEOUT":
                        // An empty element leaves the timeout at the Organization's existing
                        // value. Non-numeric text makes Convert.ToInt32 throw a FormatException,
                        // and a number beyond Int32 range throws an OverflowException.
                        if (valor.Length > 0)
                        {
                            organizacion.SNTP_TIMEOUT = Convert.ToInt32(valor);
                        }
                        break;
                    case "SNTP_SERVERS":
                        // Only direct SNTP_SERVER children are selected, and they are appended in
                        // document order. A second SNTP_SERVERS element adds to the list rather
                        // than replacing it.
                        foreach (XmlNode servidor in nodo.SelectNodes("SNTP_SERVER"))
                        {
                            organizacion.SNTP_SERVERS.Add(servidor.InnerText.Trim());
                        }
                        break;
                }
            }
            return organizacion;
        }
    }
}
