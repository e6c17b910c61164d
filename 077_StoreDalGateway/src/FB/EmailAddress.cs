/*
 * Reads and writes the e-mail addresses and owners attached to messages in a Firebird database,
 * each through a stored procedure. Every call goes through a Prepare method that builds an
 * FbCommand on the caller's connection and caches it in a field. A cached command is rebuilt only
 * when its procedure name differs from the one needed. The calling method then fills the
 * parameters, executes the command and maps the reader rows to Address or Owner objects, either as
 * an array for one message or grouped by MSGID for many messages. Access is filtered by one hash
 * from the first token when fullAccess is set, or by a hash list built from all tokens otherwise.
 */
using System;
using System.Data;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using System.Configuration;
using Store.Dal.Elements;
using BradaTro.Ada.Security;

namespace Store.Dal.Gateway.FB
{
    /// <summary>
    /// Holds the cached commands but not the connection; disposing an instance releases only those
    /// commands.
    /// </summary>
    public class EmailAddress : IDisposable
    {
        /// <summary>
        /// Created in Init and used only by AddOwner to hash the owner name. The parameterless
        /// constructor never calls Init, so this field stays null on that path.
        /// </summary>
        private AdaAuthentication adaAuthentication;

        /// <summary>
        /// Supplied by the caller and never opened, closed or disposed here; every Prepare method
        /// creates its command from it.
        /// </summary>
        private FbConnection sqlConnection;
        /// <summary>
        /// Each command field caches one prepared FbCommand. Repeated calls reuse its parameter
        /// collection, and only the Values change between executions.
        /// </summary>
        private FbCommand addAddressCommand;
        private FbCommand addOwnerCommand;
        private FbCommand getAddressCommand;
        private FbCommand getOwnerCommand;
        /// <summary>
        /// Shared by three Prepare methods: the range, bulk and normal address reads. Whichever ran
        /// last decides the procedure this field holds, so alternating between those reads builds a
        /// new command each time.
        /// </summary>
        private FbCommand getAddressesCommand;
        /// <summary>
        /// Shared in the same way by the range, bulk and normal owner reads.
        /// </summary>
        private FbCommand getOwnersCommand;

        /// <summary>
        /// Set once in Init and copied into each command when that command is built.
        /// </summary>
        private int commandTimeout;

        /// <summary>
        /// Checked by the public Dispose before it releases the commands.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Builds an instance without calling Init, so no connection, timeout or AdaAuthentication
        /// is set.
        /// </summary>
        public EmailAddress()
        {
            this.sqlConnection = null;
        }
        /// <summary>
        /// Reads the timeout from the CommandTimeout app setting. A missing, non-numeric, zero or
        /// negative value falls back to 120. For example, "30" gives 30, while "abc" or "-5" give
        /// 120.
        /// </summary>
        public EmailAddress(FbConnection connection)
        {
            int ct = 0;
            // TryParse writes 0 into ct when parsing fails, including when the key is absent and
            // the setting is null. That is why the single check below covers every bad case.
            int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out ct);

            if (ct <= 0)
                ct = 120;

            this.Init(connection, ct);
        }
        /// <summary>
        /// Uses the given timeout as is, with no fallback for zero or negative values.
        /// </summary>
        public EmailAddress(FbConnection connection, int commandTimeout)
        {
            this.Init(connection, commandTimeout);
        }

        /// <summary>
        /// Shared by both connection-taking constructors, so each gets its own AdaAuthentication
        /// instance and the same field setup.
        /// </summary>
        private void Init(FbConnection connection, int commandTimeout)
        {
            this.adaAuthentication = AdaAuthentication.CreateInstance();

            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// Finalizer path: it passes false, so Dispose(bool) releases none of the commands.
        /// </summary>
        ~EmailAddress()
        {
            Dispose(false);
        }

        #region Commands

        /// <summary>
        /// Builds the ADDEMAILADDRESS call once. The parameter Sizes set here are the lengths
        /// AddAddress hands to Globals.Truncate, so changing a Size changes how much text is passed
        /// on.
        /// </summary>
        private FbCommand PrepareAddAddress()
        {
            if (this.addAddressCommand == null)
            {
                this.addAddressCommand = this.sqlConnection.CreateCommand();
                this.addAddressCommand.CommandText = "ADDEMAILADDRESS";
                this.addAddressCommand.CommandType = CommandType.StoredProcedure;
                this.addAddressCommand.CommandTimeout = this.commandTimeout;

                this.addAddressCommand.Parameters.Add("@ID", FbDbType.Integer);
                this.addAddressCommand.Parameters.Add("@EMAIL", FbDbType.VarChar, 255);
                this.addAddressCommand.Parameters.Add("@TYPE", FbDbType.SmallInt);
                this.addAddressCommand.Parameters.Add("@NAME", FbDbType.VarChar, 255);

                // UnicodeFss is set on the two text parameters so that addresses and display names
                // are sent in that character set.
                this.addAddressCommand.Parameters["@EMAIL"].Charset = FbCharset.UnicodeFss;
                this.addAddressCommand.Parameters["@NAME"].Charset = FbCharset.UnicodeFss;
            }

            return this.addAddressCommand;
        }
        private FbCommand PrepareAddOwner()
        {
            if (this.addOwnerCommand == null)
            {
                this.addOwnerCommand = this.sqlConnection.CreateCommand();
                this.addOwnerCommand.CommandText = "ADDEMAILOWNER";
                this.addOwnerCommand.CommandType = CommandType.StoredProcedure;
                this.addOwnerCommand.CommandTimeout = this.commandTimeout;

                this.addOwnerCommand.Parameters.Add("@ID", FbDbType.Integer);
                this.addOwnerCommand.Parameters.Add("@NAME", FbDbType.VarChar, 255);
                this.addOwnerCommand.Parameters.Add("@HASH", FbDbType.VarChar, 255);
                this.addOwnerCommand.Parameters.Add("@USERNAME", FbDbType.VarChar, 255);
                this.addOwnerCommand.Parameters.Add("@PRIMARY", FbDbType.Char, 1);

                // @HASH carries the hash text rather than user-entered text, so only the name and
                // the username get UnicodeFss.
                this.addOwnerCommand.Parameters["@NAME"].Charset = FbCharset.UnicodeFss;
                this.addOwnerCommand.Parameters["@USERNAME"].Charset = FbCharset.UnicodeFss;
            }

            return this.addOwnerCommand;
        }

        private FbCommand PrepareGetAddress(bool fullAccess)
        {
            if (this.getAddressCommand == null ||
                (this.getAddressCommand.CommandText.CompareTo("GETEMAILMESSAGEADDRESSESFA") != 0 && fullAccess == true) ||
                (this.getAddressCommand.CommandText.CompareTo("GETEMAILMESSAGEADDRESSES") != 0 && fullAccess == false))
            {
                // A fresh command is created rather than the old one being edited in place, since
                // the parameter list differs per mode.
                this.getAddressCommand = this.sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    this.getAddressCommand.CommandText = "GETEMAILMESSAGEADDRESSESFA";
                    this.getAddressCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    this.getAddressCommand.CommandText = "GETEMAILMESSAGEADDRESSES";
                    this.getAddressCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                this.getAddressCommand.CommandType = CommandType.StoredProcedure;
                this.getAddressCommand.CommandTimeout = this.commandTimeout;

                this.getAddressCommand.Parameters.Add("@ID", FbDbType.Integer);
            }

            return this.getAddressCommand;
        }
        /// <summary>
        /// Follows the same mode-switching rule as PrepareGetAddress, here for the single-message
        /// owner procedures.
        /// </summary>
        private FbCommand PrepareGetOwner(bool fullAccess)
        {
            if (this.getOwnerCommand == null ||
                (this.getOwnerCommand.CommandText.CompareTo("GETEMAILMESSAGEOWNERSFA") != 0 && fullAccess == true) ||
                (this.getOwnerCommand.CommandText.CompareTo("GETEMAILMESSAGEOWNERS") != 0 && fullAccess == false))
            {
                this.getOwnerCommand = this.sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    this.getOwnerCommand.CommandText = "GETEMAILMESSAGEOWNERSFA";
                    this.getOwnerCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    this.getOwnerCommand.CommandText = "GETEMAILMESSAGEOWNERS";
                    this.getOwnerCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                this.getOwnerCommand.CommandType = CommandType.StoredProcedure;
                this.getOwnerCommand.CommandTimeout = this.commandTimeout;

                this.getOwnerCommand.Parameters.Add("@ID", FbDbType.Integer);
            }

            return this.getOwnerCommand;
        }

        private FbCommand PrepareGetAddresses(bool fullAccess)
        {
            if (this.getAddressesCommand == null ||
                (this.getAddressesCommand.CommandText.CompareTo("GETEMAILMESSAGESADDRESSESFA") != 0 && fullAccess == true) ||
                (this.getAddressesCommand.CommandText.CompareTo("GETEMAILMESSAGESADDRESSES") != 0 && fullAccess == false))
            {
                this.getAddressesCommand = this.sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    this.getAddressesCommand.CommandText = "GETEMAILMESSAGESADDRESSESFA";
                    this.getAddressesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    this.getAddressesCommand.CommandText = "GETEMAILMESSAGESADDRESSES";
                    this.getAddressesCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                this.getAddressesCommand.CommandType = CommandType.StoredProcedure;
                this.getAddressesCommand.CommandTimeout = this.commandTimeout;

                this.getAddressesCommand.Parameters.Add("@START", FbDbType.BigInt);
                this.getAddressesCommand.Parameters.Add("@END", FbDbType.BigInt);
                this.getAddressesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
            }

            return this.getAddressesCommand;
        }

        private FbCommand PrepareGetBulkAddresses()
        {
            if (this.getAddressesCommand == null ||
                this.getAddressesCommand.CommandText.CompareTo("GETBULKMESSAGEUPDATESADDRFA") != 0)
            {
                this.getAddressesCommand = this.sqlConnection.CreateCommand();
                this.getAddressesCommand.CommandText = "GETBULKMESSAGEUPDATESADDRFA";
                this.getAddressesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                this.getAddressesCommand.CommandType = CommandType.StoredProcedure;
                this.getAddressesCommand.CommandTimeout = this.commandTimeout;

                this.getAddressesCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                this.getAddressesCommand.Parameters.Add("@ENDTS", FbDbType.BigInt);
                // The date bounds are TIMESTAMP parameters; callers set them to DBNull when no
                // date is given.
                this.getAddressesCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                this.getAddressesCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
                this.getAddressesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
            }

            return this.getAddressesCommand;
        }
        private FbCommand PrepareGetNormalAddresses()
        {
            if (this.getAddressesCommand == null ||
                this.getAddressesCommand.CommandText.CompareTo("GETMESSAGEUPDATESADDRFA") != 0)
            {
                this.getAddressesCommand = this.sqlConnection.CreateCommand();
                this.getAddressesCommand.CommandText = "GETMESSAGEUPDATESADDRFA";
                this.getAddressesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                this.getAddressesCommand.CommandType = CommandType.StoredProcedure;
                this.getAddressesCommand.CommandTimeout = this.commandTimeout;

                this.getAddressesCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                this.getAddressesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
                this.getAddressesCommand.Parameters.Add("@TXTIMESTAMP", FbDbType.BigInt);
                this.getAddressesCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                this.getAddressesCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
            }

            return this.getAddressesCommand;
        }

        /// <summary>
        /// Owner counterpart of PrepareGetAddresses. It shares getOwnersCommand with the bulk and
        /// normal owner variants and rebuilds whenever the procedure name does not match.
        /// </summary>
        private FbCommand PrepareGetOwners(bool fullAccess)
        {
            if (this.getOwnersCommand == null ||
                (this.getOwnersCommand.CommandText.CompareTo("GETEMAILMESSAGESOWNERSFA") != 0 && fullAccess == true) ||
                (this.getOwnersCommand.CommandText.CompareTo("GETEMAILMESSAGESOWNERS") != 0 && fullAccess == false))
            {
                this.getOwnersCommand = this.sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    this.getOwnersCommand.CommandText = "GETEMAILMESSAGESOWNERSFA";
                    this.getOwnersCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    this.getOwnersCommand.CommandText = "GETEMAILMESSAGESOWNERS";
                    this.getOwnersCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                this.getOwnersCommand.CommandType = CommandType.StoredProcedure;
                this.getOwnersCommand.CommandTimeout = this.commandTimeout;

                this.getOwnersCommand.Parameters.Add("@START", FbDbType.BigInt);
                this.getOwnersCommand.Parameters.Add("@END", FbDbType.BigInt);
                this.getOwnersCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
            }

            return this.getOwnersCommand;
        }

        /// <summary>
        /// Owner counterpart of PrepareGetBulkAddresses, with the same parameter list.
        /// </summary>
        private FbCommand PrepareBulkGetOwners()
        {
            if (this.getOwnersCommand == null ||
                this.getOwnersCommand.CommandText.CompareTo("GETBULKMESSAGEUPDATESOWNERSFA") != 0)
            {
                this.getOwnersCommand = this.sqlConnection.CreateCommand();
                this.getOwnersCommand.CommandText = "GETBULKMESSAGEUPDATESOWNERSFA";
                this.getOwnersCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                this.getOwnersCommand.CommandType = CommandType.StoredProcedure;
                this.getOwnersCommand.CommandTimeout = this.commandTimeout;

                this.getOwnersCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                this.getOwnersCommand.Parameters.Add("@ENDTS", FbDbType.BigInt);
                this.getOwnersCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                this.getOwnersCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
                this.getOwnersCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
            }

            return this.getOwnersCommand;
        }
        /// <summary>
        /// Owner counterpart of PrepareGetNormalAddresses, with the same parameter list.
        /// </summary>
        private FbCommand PrepareNormalGetOwners()
        {
            if (this.getOwnersCommand == null ||
                this.getOwnersCommand.CommandText.CompareTo("GETMESSAGEUPDATESOWNERSFA") != 0)
            {
                this.getOwnersCommand = this.sqlConnection.CreateCommand();
                this.getOwnersCommand.CommandText = "GETMESSAGEUPDATESOWNERSFA";
                this.getOwnersCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                this.getOwnersCommand.CommandType = CommandType.StoredProcedure;
                this.getOwnersCommand.CommandTimeout = this.commandTimeout;

                this.getOwnersCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                this.getOwnersCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
                this.getOwnersCommand.Parameters.Add("@TXTIMESTAMP", FbDbType.BigInt);
                this.getOwnersCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                this.getOwnersCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
            }

            return this.getOwnersCommand;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Standard dispose pattern: with disposing true, every cached command that was built is
        /// disposed; with false, nothing is released. The connection is not disposed, since it
        /// belongs to the caller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.addAddressCommand != null)
                    this.addAddressCommand.Dispose();
                if (this.addOwnerCommand != null)
                    this.addOwnerCommand.Dispose();
                if (this.getAddressCommand != null)
                    this.getAddressCommand.Dispose();
                if (this.getOwnerCommand != null)
                    this.getOwnerCommand.Dispose();
                if (this.getAddressesCommand != null)
                    this.getAddressesCommand.Dispose();
                if (this.getOwnersCommand != null)
                    this.getOwnersCommand.Dispose();
            }
        }
        #endregion

        #region Public Methods
        public void AddAddress(int id, string email, Dal.Elements.Email.AddressType type, string name, FbTransaction transaction)
        {
            FbCommand comm = this.PrepareAddAddress();
            // Only a non-null transaction is attached. Because the command is cached, passing null
            // leaves in place any transaction set by an earlier call.
            if (transaction != null)
                comm.Transaction = transaction;

            comm.Parameters["@ID"].Value = id;
            comm.Parameters["@EMAIL"].Value = Globals.Truncate(email, comm.Parameters["@EMAIL"].Size);
            comm.Parameters["@TYPE"].Value = (int)type;
            comm.Parameters["@NAME"].Value = Globals.Truncate(name, comm.Parameters["@NAME"].Size);

            comm.ExecuteNonQuery();
        }
        public void AddOwner(int id, string guid, string username, bool isPrimary, FbTransaction transaction)
        {
            FbCommand comm = this.PrepareAddOwner();
            if (transaction != null)
                comm.Transaction = transaction;

            comm.Parameters["@ID"].Value = id;
            comm.Parameters["@NAME"].Value = guid;
            comm.Parameters["@HASH"].Value = this.adaAuthentication.HashString(guid).ToString();
            comm.Parameters["@USERNAME"].Value = Globals.Truncate(username, comm.Parameters["@USERNAME"].Size);
            comm.Parameters["@PRIMARY"].Value =  isPrimary ? '1' : '0';

            comm.ExecuteNonQuery();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Loads every address of one message for the given tokens. With fullAccess only tokens[0]
        /// is read, so the array needs at least one element. Otherwise all tokens go through
        /// Utils.TokensToHashList, and the result is handed to Globals.Truncate with the 7000 Size.
        /// When no rows come back, an empty array is returned, not null.
        /// </summary>
        internal Dal.Elements.Email.Address[] GetAddressCollection(int messageId, AdaToken[] tokens, bool fullAccess)
        {
            // Must run before any parameter is set, since it may replace the command together with
            // its parameter collection.
            FbCommand comm = this.PrepareGetAddress(fullAccess);

            List<Dal.Elements.Email.Address> ids = new List<Dal.Elements.Email.Address>();

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            comm.Parameters["@ID"].Value = messageId;

            // The using block closes the reader before the array is built, leaving the cached
            // command ready for the next call.
            using (FbDataReader rdr = comm.ExecuteReader())
            {
                // Column ordinals are looked up once, only when rows exist, and reused for every
                // row.
                if (rdr.HasRows)
                {
                    int eLogo = rdr.GetOrdinal("EMAIL");
                    int dnLogo = rdr.GetOrdinal("DISPLAYNAME");
                    int tLogo = rdr.GetOrdinal("TYPE");

                    while (rdr.Read())
                    {
                        // A NULL DISPLAYNAME becomes an empty string. TYPE is read as a byte and
                        // cast straight to AddressType, so the stored numbers must match the enum
                        // values.
                        Dal.Elements.Email.Address address = new Dal.Elements.Email.Address(
                            (rdr.IsDBNull(dnLogo)) ? string.Empty : rdr.GetString(dnLogo),
                            rdr.GetString(eLogo),
                            (Dal.Elements.Email.AddressType)rdr.GetByte(tLogo));

                        ids.Add(address);
                    }
                }
            }

            return ids.ToArray();
        }
        /// <summary>
        /// Returns all owners, primary or not, by passing false for primaryOwnersOnly.
        /// </summary>
        internal Dal.Elements.Email.Owner[] GetOwnerCollection(int messageId, AdaToken[] tokens, bool fullAccess)
        {
            return GetOwnerCollection(messageId, tokens, fullAccess, false);
        }
        /// <summary>
        /// Loads the owners of one message, with the same token rules as GetAddressCollection. When
        /// primaryOwnersOnly is true, the filter runs here in memory after each row is mapped, so
        /// the procedure still returns every owner.
        /// </summary>
        internal Dal.Elements.Email.Owner[] GetOwnerCollection(int messageId, AdaToken[] tokens, bool fullAccess, bool primaryOwnersOnly)
        {
            FbCommand comm = this.PrepareGetOwner(fullAccess);

            List<Dal.Elements.Email.Owner> ids = new List<Dal.Elements.Email.Owner>();

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            comm.Parameters["@ID"].Value = messageId;

            using (FbDataReader rdr = comm.ExecuteReader())
            {
                if (rdr.HasRows)
                {
                    int nLogo = rdr.GetOrdinal("NAME");
                    int pLogo = rdr.GetOrdinal("PRIMARY");
                    int uLogo = rdr.GetOrdinal("USERNAME");

                    while (rdr.Read())
                    {
                        // As in the range readers below, a NULL USERNAME is passed on as null.
                        // Only a PRIMARY value of exactly "1" counts as primary;
                        // anything else reads as not primary.
                        Dal.Elements.Email.Owner owner = new Dal.Elements.Email.Owner(
                            rdr.GetString(nLogo),
                            (rdr.IsDBNull(uLogo) == true) ? null : rdr.GetString(uLogo),
                            (rdr.GetString(pLogo).CompareTo("1") == 0));

                        if (primaryOwnersOnly)
                        {
                            if (owner.IsPrimary)
                                ids.Add(owner);
                        }
                        else
                            ids.Add(owner);
                    }
                }
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Range read of addresses for many messages, grouped by MSGID. For rows with MSGID 7, 7
        /// and 9 the result is {7: [first, second], 9: [third]}, and each list keeps reader order.
        /// The procedure decides how start, end and maxCount bound the rows. An empty result is an
        /// empty dictionary.
        /// </summary>
        internal Dictionary<int, List<Dal.Elements.Email.Address>> GetAddressCollection(
            long start, long end,
            int maxCount,
            AdaToken[] tokens, bool fullAccess)
        {
            FbCommand comm = this.PrepareGetAddresses(fullAccess);

            Dictionary<int, List<Dal.Elements.Email.Address>> ids = new Dictionary<int, List<Dal.Elements.Email.Address>>();

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            comm.Parameters["@START"].Value = start;
            comm.Parameters["@END"].Value = end;
            comm.Parameters["@MAXCOUNT"].Value = maxCount;

            using (FbDataReader rdr = comm.ExecuteReader())
            {
                if (rdr.HasRows)
                {
                    int midLogo = rdr.GetOrdinal("MSGID");
                    int eLogo = rdr.GetOrdinal("EMAIL");
                    int dnLogo = rdr.GetOrdinal("DISPLAYNAME");
                    int tLogo = rdr.GetOrdinal("TYPE");

                    while (rdr.Read())
                    {
                        Dal.Elements.Email.Address address = new Dal.Elements.Email.Address(
                            (rdr.IsDBNull(dnLogo)) ? string.Empty : rdr.GetString(dnLogo),
                            rdr.GetString(eLogo),
                            (Dal.Elements.Email.AddressType)rdr.GetByte(tLogo));

                        // A list is created the first time a MSGID is seen. MSGID is read again
                        // from the current row each time it is needed.
                        if (!ids.ContainsKey(rdr.GetInt32(midLogo)))
                            ids.Add(rdr.GetInt32(midLogo), new List<Dal.Elements.Email.Address>());

                        ids[rdr.GetInt32(midLogo)].Add(address);
                    }
                }
            }

            return ids;
        }
        internal Dictionary<int, List<Dal.Elements.Email.Address>> GetBulkAddressCollection(
            long start, long end,
            DateTime? startDate, DateTime? endDate,
            int maxCount,
            AdaToken[] tokens, bool fullAccess)
        {
            FbCommand comm = this.PrepareGetBulkAddresses();

            object sd = null;
            object ed = null;

            // A missing date is sent as DBNull so the procedure receives SQL NULL. A present date
            // is boxed and bound as a TIMESTAMP.
            if (startDate.HasValue == false)
                sd = System.DBNull.Value;
            else
                sd = startDate;

            if (endDate.HasValue == false)
                ed = System.DBNull.Value;
            else
                ed = endDate;

            Dictionary<int, List<Dal.Elements.Email.Address>> ids = new Dictionary<int, List<Dal.Elements.Email.Address>>();

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            comm.Parameters["@STARTTS"].Value = start;
            comm.Parameters["@ENDTS"].Value = end;
            comm.Parameters["@STARTDATE"].Value = sd;
            comm.Parameters["@ENDDATE"].Value = ed;
            comm.Parameters["@MAXCOUNT"].Value = maxCount;

            using (FbDataReader rdr = comm.ExecuteReader())
            {
                if (rdr.HasRows)
                {
                    int midLogo = rdr.GetOrdinal("MSGID");
                    int eLogo = rdr.GetOrdinal("EMAIL");
                    int dnLogo = rdr.GetOrdinal("DISPLAYNAME");
                    int tLogo = rdr.GetOrdinal("TYPE");

                    while (rdr.Read())
                    {
                        Dal.Elements.Email.Address address = new Dal.Elements.Email.Address(
                            (rdr.IsDBNull(dnLogo)) ? string.Empty : rdr.GetString(dnLogo),
                            rdr.GetString(eLogo),
                            (Dal.Elements.Email.AddressType)rdr.GetByte(tLogo));

                        if (!ids.ContainsKey(rdr.GetInt32(midLogo)))
                            ids.Add(rdr.GetInt32(midLogo), new List<Dal.Elements.Email.Address>());

                        ids[rdr.GetInt32(midLogo)].Add(address);
                    }
                }
            }

            return ids;
        }
        /// <summary>
        /// Normal variant: a single start timestamp plus the transaction timestamp, with the same
        /// optional dates, row limit and MSGID grouping as the bulk read.
        /// </summary>
        internal Dictionary<int, List<Dal.Elements.Email.Address>> GetNormalAddressCollection(
            long start,
            DateTime? startDate, DateTime? endDate,
            long transactionTimeStamp,
            int maxCount,
            AdaToken[] tokens, bool fullAccess)
        {
            FbCommand comm = this.PrepareGetNormalAddresses();
            Dictionary<int, List<Dal.Elements.Email.Address>> ids = new Dictionary<int, List<Dal.Elements.Email.Address>>();

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            // Same null-to-DBNull handling as the bulk read, written as conditional expressions.
            object sd = startDate.HasValue ? (object)startDate.Value : System.DBNull.Value;
            object ed = endDate.HasValue ? (object)endDate.Value : System.DBNull.Value;

            comm.Parameters["@STARTTS"].Value = start;
            comm.Parameters["@MAXCOUNT"].Value = maxCount;
            comm.Parameters["@TXTIMESTAMP"].Value = transactionTimeStamp;
            comm.Parameters["@STARTDATE"].Value = sd;
            comm.Parameters["@ENDDATE"].Value = ed;

            using (FbDataReader rdr = comm.ExecuteReader())
            {
                if (rdr.HasRows)
                {
                    int midLogo = rdr.GetOrdinal("MSGID");
                    int eLogo = rdr.GetOrdinal("EMAIL");
                    int dnLogo = rdr.GetOrdinal("DISPLAYNAME");
                    int tLogo = rdr.GetOrdinal("TYPE");

                    while (rdr.Read())
                    {
                        Dal.Elements.Email.Address address = new Dal.Elements.Email.Address(
                            (rdr.IsDBNull(dnLogo)) ? string.Empty : rdr.GetString(dnLogo),
                            rdr.GetString(eLogo),
                            (Dal.Elements.Email.AddressType)rdr.GetByte(tLogo));

                        if (!ids.ContainsKey(rdr.GetInt32(midLogo)))
                            ids.Add(rdr.GetInt32(midLogo), new List<Dal.Elements.Email.Address>());

                        ids[rdr.GetInt32(midLogo)].Add(address);
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Owner counterpart of the range address read, grouped by MSGID. Each message's list keeps
        /// reader order and holds primary and non-primary owners alike, since no primary filter is
        /// offered here.
        /// </summary>
        internal Dictionary<int, List<Dal.Elements.Email.Owner>> GetOwnersCollection(
            long start, long end,
            int maxCount,
            AdaToken[] tokens, bool fullAccess)
        {
            FbCommand comm = this.PrepareGetOwners(fullAccess);

            Dictionary<int, List<Dal.Elements.Email.Owner>> ids = new Dictionary<int, List<Dal.Elements.Email.Owner>>();

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            comm.Parameters["@START"].Value = start;
            comm.Parameters["@END"].Value = end;
            comm.Parameters["@MAXCOUNT"].Value = maxCount;

            using (FbDataReader rdr = comm.ExecuteReader())
            {
                if (rdr.HasRows)
                {
                    int midLogo = rdr.GetOrdinal("MSGID");
                    int nLogo = rdr.GetOrdinal("NAME");
                    int uLogo = rdr.GetOrdinal("USERNAME");
                    int pLogo = rdr.GetOrdinal("PRIMARY");

                    while (rdr.Read())
                    {
                        Dal.Elements.Email.Owner owner = new Dal.Elements.Email.Owner(
                            rdr.GetString(nLogo),
                            (rdr.IsDBNull(uLogo) == true) ? null : rdr.GetString(uLogo),
                            (rdr.GetString(pLogo).CompareTo("1") == 0));

                        if (!ids.ContainsKey(rdr.GetInt32(midLogo)))
                            ids.Add(rdr.GetInt32(midLogo), new List<Dal.Elements.Email.Owner>());

                        ids[rdr.GetInt32(midLogo)].Add(owner);
                    }
                }
            }

            return ids;
        }
        /// <summary>
        /// Owner counterpart of GetBulkAddressCollection, with the same parameters, the same DBNull
        /// handling of missing dates and the same grouping.
        /// </summary>
        internal Dictionary<int, List<Dal.Elements.Email.Owner>> GetBulkOwnersCollection(
            long start, long end,
            DateTime? startDate, DateTime? endDate,
            int maxCount,
            AdaToken[] tokens, bool fullAccess)
        {
            FbCommand comm = this.PrepareBulkGetOwners();

            object sd = null;
            object ed = null;

            if (startDate.HasValue == false)
                sd = System.DBNull.Value;
            else
                sd = startDate;

            if (endDate.HasValue == false)
                ed = System.DBNull.Value;
            else
                ed = endDate;

            Dictionary<int, List<Dal.Elements.Email.Owner>> ids = new Dictionary<int, List<Dal.Elements.Email.Owner>>();

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            comm.Parameters["@STARTTS"].Value = start;
            comm.Parameters["@ENDTS"].Value = end;
            comm.Parameters["@STARTDATE"].Value = sd;
            comm.Parameters["@ENDDATE"].Value = ed;
            comm.Parameters["@MAXCOUNT"].Value = maxCount;

            using (FbDataReader rdr = comm.ExecuteReader())
            {
                if (rdr.HasRows)
                {
                    int midLogo = rdr.GetOrdinal("MSGID");
                    int nLogo = rdr.GetOrdinal("NAME");
                    int uLogo = rdr.GetOrdinal("USERNAME");
                    int pLogo = rdr.GetOrdinal("PRIMARY");

                    while (rdr.Read())
                    {
                        Dal.Elements.Email.Owner owner = new Dal.Elements.Email.Owner(
                            rdr.GetString(nLogo),
                            (rdr.IsDBNull(uLogo) == true) ? null : rdr.GetString(uLogo),
                            (rdr.GetString(pLogo).CompareTo("1") == 0));

                        if (!ids.ContainsKey(rdr.GetInt32(midLogo)))
                            ids.Add(rdr.GetInt32(midLogo), new List<Dal.Elements.Email.Owner>());

                        ids[rdr.GetInt32(midLogo)].Add(owner);
                    }
                }
            }

            return ids;
        }
        /// <summary>
        /// Owner counterpart of GetNormalAddressCollection, with the same parameters and grouping.
        /// </summary>
        internal Dictionary<int, List<Dal.Elements.Email.Owner>> GetNormalOwnersCollection(
            long start,
            DateTime? startDate, DateTime? endDate,
            long transactionTimeStamp,
            int maxCount,
            AdaToken[] tokens, bool fullAccess)
        {
            FbCommand comm = this.PrepareNormalGetOwners();

            Dictionary<int, List<Dal.Elements.Email.Owner>> ids = new Dictionary<int, List<Dal.Elements.Email.Owner>>();

            object sd = startDate.HasValue ? (object)startDate.Value : System.DBNull.Value;
            object ed = endDate.HasValue ? (object)endDate.Value : System.DBNull.Value;

            if (fullAccess == true)
                comm.Parameters["@HASH"].Value = tokens[0].ToInt64();
            else
                comm.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), comm.Parameters["@HASHLIST"].Size);

            comm.Parameters["@STARTTS"].Value = start;
            comm.Parameters["@MAXCOUNT"].Value = maxCount;
            comm.Parameters["@TXTIMESTAMP"].Value = transactionTimeStamp;
            comm.Parameters["@STARTDATE"].Value = sd;
            comm.Parameters["@ENDDATE"].Value = ed;

            using (FbDataReader rdr = comm.ExecuteReader())
            {
                if (rdr.HasRows)
                {
                    int midLogo = rdr.GetOrdinal("MSGID");
                    int nLogo = rdr.GetOrdinal("NAME");
                    int uLogo = rdr.GetOrdinal("USERNAME");
                    int pLogo = rdr.GetOrdinal("PRIMARY");

                    while (rdr.Read())
                    {
                        Dal.Elements.Email.Owner owner = new Dal.Elements.Email.Owner(
                            rdr.GetString(nLogo),
                            (rdr.IsDBNull(uLogo) == true) ? null : rdr.GetString(uLogo),
                            (rdr.GetString(pLogo).CompareTo("1") == 0));

                        if (!ids.ContainsKey(rdr.GetInt32(midLogo)))
                            ids.Add(rdr.GetInt32(midLogo), new List<Dal.Elements.Email.Owner>());

                        ids[rdr.GetInt32(midLogo)].Add(owner);
                    }
                }
            }

            return ids;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Public entry point: releases the cached commands through Dispose(true), then suppresses
        /// the finalizer, whose Dispose(false) would release nothing more.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
