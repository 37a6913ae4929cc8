/*
 * Holds one organization's settings: LDAP host, port and DN, a bind DN and password, TSA host and
 * port, proxy host, port, user and password, and a list of SNTP servers with a timeout. Each
 * property is a plain get/set pair with no validation or parsing, so a value read back is exactly
 * the last one assigned. Ports are kept as strings, so a consumer that needs a number, such as
 * TSACommunicationXML with its Int64 Port, has to parse them.
 */
using System;

namespace com.renterix
{
  public class Organization
	{
	    private String _ID_ORG, _LDAP_HOST, _LDAP_PORT, _LDAP_DN;
        private String _BINDDN, _PASSWORD;
        private String _TSA_HOST, _TSA_PORT;
        private String _PROXY_HOST, _PROXY_PORT, _PROXY_USER, _PROXY_PASSWORD;
        /// <summary>
        /// Created at construction, so SNTP_SERVERS starts as an empty list rather than null; it
        /// becomes null only if null is assigned through the setter.
        /// </summary>
        private System.Collections.Generic.List<String> _SNTP_SERVERS = new System.Collections.Generic.List<string>();
        private int _SNTP_TIMEOUT;
	    public String PROXY_PASSWORD
	    {
	        get { return _PROXY_PASSWORD; }
            set { _PROXY_PASSWORD = value; }
	    }

        public String PROXY_USER
	    {
	        get { return _PROXY_USER; }
            set { _PROXY_USER = value; }
	    }

        public String PROXY_PORT
        {
            get { return _PROXY_PORT; }
            set { _PROXY_PORT = value; }
        }

        public String PROXY_HOST
        {
            get { return _PROXY_HOST; }
            set { _PROXY_HOST = value; }
        }

        public String TSA_PORT
        {
            get { return _TSA_PORT; }
            set { _TSA_PORT = value; }
        }

        public String TSA_HOST
        {
            get { return _TSA_HOST; }
            set { _TSA_HOST = value; }
        }

        public String PASSWORD
        {
            get { return _PASSWORD; }
            set { _PASSWORD = value; }
        }

        public String BINDDN
        {
            get { return _BINDDN; }
            set { _BINDDN = value; }
        }

        public String LDAP_PORT
        {
            get { return _LDAP_PORT; }
            set { _LDAP_PORT = value; }
        }

        public String ID_ORG
        {
            get { return _ID_ORG; }
            set { _ID_ORG = value; }
        }

        public String LDAP_HOST
        {
            get { return _LDAP_HOST; }
            set { _LDAP_HOST = value; }
        }

        public String LDAP_DN
        {
            get { return _LDAP_DN; }
            set { _LDAP_DN = value; }
        }

        public System.Collections.Generic.List<String> SNTP_SERVERS
        {
            get { return _SNTP_SERVERS; }
            // Stores the caller's list reference, so later changes to that list show up here too.
            set { _SNTP_SERVERS = value; }
        }

        public int SNTP_TIMEOUT
        {
            get { return _SNTP_TIMEOUT; }
            set { _SNTP_TIMEOUT = value; }
        }

	}
}
