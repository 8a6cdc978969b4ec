/*
 * Builds a WMI ManagementScope for the root\CIMV2 namespace of a named machine. Each scope is
 * created with impersonation and privileges enabled. The parameterless constructor targets the
 * local machine and supplies no credentials. The other constructor passes a user, password and
 * domain through to EstablishConnection. The connection attempt is made once, during construction,
 * and the result is exposed through the GetConnectionScope and GetOptions properties.
 */
namespace TMachInfo
{
    using System;
    using System.Resources;
    using System.Management;

    /// <summary>
    /// This class establish WMI connection 
    /// </summary>
    /// <returns>
    /// </returns>
    class CWMIConnection
    {
        private ManagementScope connectionScope;
        private ConnectionOptions options;
        
        // Accessor
        public ManagementScope GetConnectionScope
        {
            get{               return connectionScope;            }
        }
        public ConnectionOptions GetOptions
        {
            get{               return options;    }
        }

        /// <summary>
        /// Set connection
        /// </summary>
        /// <returns>
        /// </returns>
        public static ConnectionOptions SetConnectionOptions()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true; 

            return options;
        }

        public static ManagementScope SetConnectionScope( 
                    string machineName, ConnectionOptions options )        
        {
            ManagementScope connectScope = new ManagementScope();
            connectScope.Path = new ManagementPath( @"\\" + machineName + @"\root\CIMV2");
            connectScope.Options = options;

            try
            {
                // A ManagementException is swallowed, so the returned scope may not be connected.
                // Other exception types are not caught.
                connectScope.Connect();
            }
            catch(ManagementException)
            {
            }

            return connectScope;
        }

        public CWMIConnection()
        {
            EstablishConnection(null, null, null , Environment.MachineName);
        }
        public CWMIConnection(string userName, string password, 
                        string domain, string machineName)
        {
            EstablishConnection( userName, password,
                domain, machineName);
        }

        // Core
        private void EstablishConnection( string userName, string password,
            string domain, string machineName)
        {
            options = SetConnectionOptions();
            if ( domain!= null || userName != null )
            {
                options.Username = domain + "\\" + userName;
                options.Password = password;
            }            

            connectionScope = SetConnectionScope(machineName, options);
        }
    }
}
