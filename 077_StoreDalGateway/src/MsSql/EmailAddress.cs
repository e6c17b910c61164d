/*
 * Writes e-mail addresses and owners for an id through two SQL Server stored procedures, and turns
 * data readers supplied by the caller into address and owner arrays or per-id groupings. Init
 * creates an AdaAuthentication instance and prepares both insert commands once. AddAddress and
 * AddOwner then reuse those commands and overwrite their parameter values on every call, so the
 * commands are state shared by all calls on one instance. The reader methods open and close
 * nothing: they read the given reader to its end and leave disposal to the caller.
 */
using System;
using System.Data;
using System.Text;
using System.Configuration;
using System.Data.SqlClient;
using System.Collections.Generic;
using Store.Dal.Elements;
using Email = Store.Dal.Elements.Email;
using BradaTro.Ada.Security;

namespace Store.Dal.Gateway.MsSql {
    public class EmailAddress : IDisposable {

        #region Private members
        private SqlConnection   sqlConnection;
        private SqlCommand      addUserSqlCommand;
        private SqlCommand      addOwnerSqlCommand;
       
        private AdaAuthentication adaAuthentication;

        private Int32 commandTimeout;

        private bool disposed;
        #endregion


        // *********************************************************************
        //  Constructor / Dispose Methods
        // *********************************************************************
        #region CONSTRUCTOR
        public EmailAddress() {
            // Leaves both commands and adaAuthentication unset, and AddAddress and AddOwner rely
            // on all three.
            sqlConnection = null;
        }

        public EmailAddress(SqlConnection connection) {
            Int32 timeOut = 0;
            Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out timeOut);
            // A missing, unparsable, zero or negative setting becomes 120 seconds.
            if (timeOut <= 0) { timeOut = 120; }
            Init(connection, timeOut);
        }

        public EmailAddress(SqlConnection connection, Int32 commandTimeout) {
            Init(connection, commandTimeout);
        }

        private void Init(SqlConnection connection, Int32 commandTimeout) {
            this.adaAuthentication = AdaAuthentication.CreateInstance();
            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
            // Runs after sqlConnection and commandTimeout are assigned, because both prepared
            // commands take their connection and timeout from these fields.
            this.PrepareCommands();
        }

        ~EmailAddress() {
            Dispose(false);
        }
        #endregion CONSTRUCTOR

        /// <summary>
        /// A null transaction leaves the command's Transaction property as it was. The method
        /// returns true whenever it returns at all, since a failure in ExecuteNonQuery surfaces as
        /// an exception. The enum type is stored as its Int32 value in a TINYINT parameter.
        /// </summary>
        public Boolean AddAddress(Int32 id, string email, Email.AddressType type,
            string name, SqlTransaction transaction) {

            if (transaction != null) {
                addUserSqlCommand.Transaction = transaction;
            }

            addUserSqlCommand.Parameters["@id"].Value = id;
            addUserSqlCommand.Parameters["@email"].Value = email;
            addUserSqlCommand.Parameters["@type"].Value = (Int32)type;
            addUserSqlCommand.Parameters["@name"].Value = name;

            addUserSqlCommand.ExecuteNonQuery();

            return true;
        }

        public Boolean AddOwner(Int32 id, String guid, String username, Boolean isPrimary,
            SqlTransaction transaction) {

            if (transaction != null) {
                addOwnerSqlCommand.Transaction = transaction;
            }

            addOwnerSqlCommand.Parameters["@id"].Value = id;
            addOwnerSqlCommand.Parameters["@name"].Value = guid;
            // The guid is stored twice: as is in @name, and as the string form of its
            // AdaAuthentication hash in @hash.
            addOwnerSqlCommand.Parameters["@hash"].Value = adaAuthentication.HashString(guid).ToString();
            addOwnerSqlCommand.Parameters["@userName"].Value = username;
            addOwnerSqlCommand.Parameters["@primary"].Value = isPrimary;

            addOwnerSqlCommand.ExecuteNonQuery();
            return true;
        }

        /// <summary>
        /// Maps every remaining row of reader to an Email.Address and uses an empty display name
        /// where displayName is NULL. type is read as a byte, which matches the TINYINT written by
        /// AddAddress. The reader is left at its end.
        /// </summary>
        public Email.Address[] GetAddressCollection(SqlDataReader reader) {
            List<Email.Address> addresses = new List<Email.Address>();
            if (reader.HasRows) {
                Int32 emailOrd = reader.GetOrdinal("email");
                Int32 nameOrd = reader.GetOrdinal("displayName");
                Int32 typeOrd = reader.GetOrdinal("type");
                while (reader.Read()) {
                    Email.Address address = new Email.Address(
                        (reader.IsDBNull(nameOrd)) ? String.Empty : reader.GetString(nameOrd),
                        reader.GetString(emailOrd),
                        (Email.AddressType)reader.GetByte(typeOrd)
                    );
                    addresses.Add(address);
                }
            }
            return addresses.ToArray();
        }

        /// <summary>
        /// Groups addresses by the id column and keeps read order within each list. Rows with ids
        /// 7, 3, 7 give keys 3 and 7 in ascending order, with 7 holding two addresses. No rows give
        /// an empty dictionary.
        /// </summary>
        public SortedDictionary<Int64, List<Email.Address>> GetAddressCollections(SqlDataReader reader) {
            SortedDictionary<Int64, List<Email.Address>> addresses = new SortedDictionary<long, List<Email.Address>>();
            if (reader.HasRows) {
                Int32 idOrd = reader.GetOrdinal("id");
                Int32 emailOrd = reader.GetOrdinal("email");
                Int32 nameOrd = reader.GetOrdinal("displayName");
                Int32 typeOrd = reader.GetOrdinal("type");
                while (reader.Read()) {
                    Email.Address address = new Email.Address(
                        (reader.IsDBNull(nameOrd)) ? String.Empty : reader.GetString(nameOrd),
                        reader.GetString(emailOrd),
                        (Email.AddressType)reader.GetByte(typeOrd)
                    );
                    if (!addresses.ContainsKey(reader.GetInt32(idOrd))) {
                        addresses.Add(reader.GetInt32(idOrd), new List<Email.Address>());
                    }
                    addresses[reader.GetInt32(idOrd)].Add(address);
                }
            }
            return addresses;
        }

        public Email.Owner[] GetOwnerCollection(SqlDataReader reader) {
            return GetOwnerCollection(reader, false);
        }

        /// <summary>
        /// A NULL userName becomes null rather than an empty string. With primaryOwnersOnly every
        /// row is still read, but only owners whose IsPrimary is true are kept.
        /// </summary>
        public Email.Owner[] GetOwnerCollection(SqlDataReader reader, Boolean primaryOwnersOnly) {
            List<Email.Owner> owners = new List<Email.Owner>();
            if (reader.HasRows) {
                Int32 nameOrd = reader.GetOrdinal("name");
                Int32 userNameOrd = reader.GetOrdinal("userName");
                Int32 primaryOrd = reader.GetOrdinal("primary");
                while (reader.Read()) {
                    Email.Owner owner = new Email.Owner(reader.GetString(nameOrd),
                        (reader.IsDBNull(userNameOrd)) ? null : reader.GetString(userNameOrd),
                        reader.GetBoolean(primaryOrd)
                    );
                    if (primaryOwnersOnly) {
                        if (owner.IsPrimary) { owners.Add(owner); }
                    } else {
                        owners.Add(owner);
                    }
                }
            }
            return owners.ToArray();
        }

        /// <summary>
        /// Groups owners by id in the same way GetAddressCollections groups addresses, with no
        /// primary-only filter.
        /// </summary>
        public SortedDictionary<Int64, List<Email.Owner>> GetOwnersCollections(SqlDataReader reader) {
            SortedDictionary<Int64, List<Email.Owner>> owners = new SortedDictionary<long, List<Email.Owner>>();
            if (reader.HasRows) {
                Int32 idOrd = reader.GetOrdinal("id");
                Int32 nameOrd = reader.GetOrdinal("name");
                Int32 userNameOrd = reader.GetOrdinal("userName");
                Int32 primaryOrd = reader.GetOrdinal("primary");
                while (reader.Read()) {
                    Email.Owner owner = new Email.Owner(reader.GetString(nameOrd),
                        (reader.IsDBNull(userNameOrd)) ? null : reader.GetString(userNameOrd),
                        reader.GetBoolean(primaryOrd)
                    );
                    if (!owners.ContainsKey(reader.GetInt32(idOrd))) {
                        owners.Add(reader.GetInt32(idOrd), new List<Email.Owner>());
                    }
                    owners[reader.GetInt32(idOrd)].Add(owner);
                }
            }
            return owners;
        }


        /// <summary>
        /// Declares parameter names, types and sizes once, and AddAddress and AddOwner fill in only
        /// the values, so a parameter renamed here has to be renamed there as well.
        /// </summary>
        private void PrepareCommands() {
            // AddUser command
            this.addUserSqlCommand = sqlConnection.CreateCommand();
            this.addUserSqlCommand.CommandText = "dbo.AddEmailAddress";
            this.addUserSqlCommand.CommandType = CommandType.StoredProcedure;
            this.addUserSqlCommand.CommandTimeout = this.commandTimeout;
            this.addUserSqlCommand.Parameters.Add("@id", SqlDbType.Int);
            this.addUserSqlCommand.Parameters.Add("@email", SqlDbType.NVarChar, 255);
            this.addUserSqlCommand.Parameters.Add("@type", SqlDbType.TinyInt);
            this.addUserSqlCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255);

            // AddOwner command
            this.addOwnerSqlCommand = sqlConnection.CreateCommand();
            this.addOwnerSqlCommand.CommandText = "dbo.AddEmailOwner";
            this.addOwnerSqlCommand.CommandType = CommandType.StoredProcedure;
            this.addOwnerSqlCommand.CommandTimeout = this.commandTimeout;
            this.addOwnerSqlCommand.Parameters.Add("@id", SqlDbType.Int);
            this.addOwnerSqlCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255);
            this.addOwnerSqlCommand.Parameters.Add("@hash", SqlDbType.NVarChar, 255);
            this.addOwnerSqlCommand.Parameters.Add("@userName", SqlDbType.NVarChar, 255);
            this.addOwnerSqlCommand.Parameters.Add("@primary", SqlDbType.Bit);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the two prepared commands; the finalizer passes
        /// false and touches nothing. The connection is left to its owner.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (addUserSqlCommand != null) { addUserSqlCommand.Dispose(); }
                if (addOwnerSqlCommand != null) { addOwnerSqlCommand.Dispose(); }
            }
        }

        public void Dispose() {
            if (!this.disposed) {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
