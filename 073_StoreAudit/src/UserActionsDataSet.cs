using System;
using System.Data;
using System.Runtime.Serialization;

namespace Store.Audit
{
    /// <summary>
    /// The typed data set of the user audit trail: UserActions (the actions of one caller,
    /// grouped by user) and UserDateActions (the actions of a day, each with its user). The
    /// audit database's GetUserActions and GetUserDateActions procedures fill it.
    /// </summary>
    [Serializable]
    public class UserActionsDataSet : DataSet
    {
        private UserActionsDataTable tableUserActions;
        private UserDateActionsDataTable tableUserDateActions;

        public UserActionsDataSet()
        {
            InitClass();
        }

        protected UserActionsDataSet(SerializationInfo info, StreamingContext context)
            : base(info, context, false)
        {
            InitClass();
            GetSerializationData(info, context);
        }

        public UserActionsDataTable UserActions
        {
            get { return tableUserActions; }
        }

        public UserDateActionsDataTable UserDateActions
        {
            get { return tableUserDateActions; }
        }

        private void InitClass()
        {
            DataSetName = "UserActionsDataSet";
            tableUserActions = new UserActionsDataTable();
            tableUserDateActions = new UserDateActionsDataTable();
            Tables.Add(tableUserActions);
            Tables.Add(tableUserDateActions);
        }

        /// <summary>
        /// The actions of a caller: UserActionId, CallerId, Action.
        /// </summary>
        [Serializable]
        public class UserActionsDataTable : DataTable
        {
            public UserActionsDataTable() : base("UserActions")
            {
                Columns.Add("UserActionId", typeof(long));
                Columns.Add("CallerId", typeof(string));
                Columns.Add("Action", typeof(string));
            }

            protected UserActionsDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public UserActionsRow this[int index]
            {
                get { return (UserActionsRow)Rows[index]; }
            }

            public UserActionsRow NewUserActionsRow()
            {
                return (UserActionsRow)NewRow();
            }

            public void AddUserActionsRow(UserActionsRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                return new UserActionsDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(UserActionsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new UserActionsRow(builder);
            }
        }

        /// <summary>
        /// The actions of a day with their users: UserActionId, UserName, UserDisplayName,
        /// UserGuid, Action.
        /// </summary>
        [Serializable]
        public class UserDateActionsDataTable : DataTable
        {
            public UserDateActionsDataTable() : base("UserDateActions")
            {
                Columns.Add("UserActionId", typeof(long));
                Columns.Add("UserName", typeof(string));
                Columns.Add("UserDisplayName", typeof(string));
                Columns.Add("UserGuid", typeof(string));
                Columns.Add("Action", typeof(string));
            }

            protected UserDateActionsDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public UserDateActionsRow this[int index]
            {
                get { return (UserDateActionsRow)Rows[index]; }
            }

            public UserDateActionsRow NewUserDateActionsRow()
            {
                return (UserDateActionsRow)NewRow();
            }

            public void AddUserDateActionsRow(UserDateActionsRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                return new UserDateActionsDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(UserDateActionsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new UserDateActionsRow(builder);
            }
        }

        public class UserActionsRow : DataRow
        {
            internal UserActionsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public long UserActionId
            {
                get { return (long)this["UserActionId"]; }
                set { this["UserActionId"] = value; }
            }

            public string CallerId
            {
                get { return this["CallerId"] as string; }
                set { this["CallerId"] = value; }
            }

            public string Action
            {
                get { return this["Action"] as string; }
                set { this["Action"] = value; }
            }
        }

        public class UserDateActionsRow : DataRow
        {
            internal UserDateActionsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public long UserActionId
            {
                get { return (long)this["UserActionId"]; }
                set { this["UserActionId"] = value; }
            }

            public string UserName
            {
                get { return this["UserName"] as string; }
                set { this["UserName"] = value; }
            }

            public string UserDisplayName
            {
                get { return this["UserDisplayName"] as string; }
                set { this["UserDisplayName"] = value; }
            }

            public string UserGuid
            {
                get { return this["UserGuid"] as string; }
                set { this["UserGuid"] = value; }
            }

            public string Action
            {
                get { return this["Action"] as string; }
                set { this["Action"] = value; }
            }

            public bool IsUserNameNull()
            {
                return IsNull("UserName");
            }

            public bool IsUserDisplayNameNull()
            {
                return IsNull("UserDisplayName");
            }
        }
    }
}
