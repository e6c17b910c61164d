namespace ArchiveStoresUpgrader
{
    using System;


    /// <summary>
    /// Credentials for use to log in to the database engine.
    /// Implements public properties to hold username / password.
    /// </summary>
    public class Credentials
    {


        /// <summary>
        /// Database log in user.
        /// </summary>
        public string User
        {
            // Holds the database login name passed to the constructor.
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        /// <summary>
        /// Database log in user password.
        /// If the log in user does not need a password when connecting to the database, set a null value to this property.
        /// </summary>
        public string Password
        {
            // A null value means the user connects without a password.
            get
            {
                return userPassword;
            }
            set
            {
                userPassword = value;
            }
        }

        // Private fields...
        private string userName = string.Empty;
        /// <summary>
        /// Both fields start empty, but the constructor overwrites them with whatever is passed,
        /// including null.
        /// </summary>
        private string userPassword = string.Empty;
        /// <summary>
        /// Class Constructor.
        /// </summary>
        /// <param name="user">The database user username.</param>
        /// <param name="password">The database user password.</param>
        public Credentials(String user, String password)
        {
            userName = user;
            userPassword = password;
        }

    }
}
