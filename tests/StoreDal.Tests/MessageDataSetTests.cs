using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Store.Dal.Elements.Email;
using Xunit;

namespace StoreDal.Tests
{
    public class MessageDataSetTests
    {
        private static MessageDataSet Conversation()
        {
            MessageDataSet ds = new MessageDataSet();
            ds.MessageDataTable.Rows.Add(1, null, 7, "AAAA", new DateTime(2020, 1, 1), "ann@example.org", "Ann", null, "Hello", 100, 0, null);
            ds.MessageDataTable.Rows.Add(2, 1, 7, "AAAABB", new DateTime(2020, 1, 2), "bob@example.org", "Bob", null, "Re: Hello", 200, 1, "red");
            ds.MessageDataTable.Rows.Add(3, 1, 7, "AAAACC", new DateTime(2020, 1, 3), "cy@example.org", null, null, "Re: Hello", 300, 0, null);
            return ds;
        }

        [Fact]
        public void RepliesHangUnderTheirParent()
        {
            MessageDataSet ds = Conversation();
            MessageDataSet.MessageDataTableRow root = ds.MessageDataTable[0];
            Assert.Single(root.Table.ChildRelations);
            var children = root.GetChildRows(root.Table.ChildRelations[0]);
            Assert.Equal(2, children.Length);
            Assert.Null(root.GetParentRow(root.Table.ParentRelations[0]));
            Assert.Same(root, ds.MessageDataTable[2].GetParentRow(root.Table.ParentRelations[0]));
        }

        [Fact]
        public void NullColumnsAreReportedAndTypedReadsFailOnThem()
        {
            MessageDataSet ds = Conversation();
            MessageDataSet.MessageDataTableRow row = ds.MessageDataTable[2];
            Assert.True(row.IsFromNameNull());
            Assert.True(row.IsFlagNull());
            Assert.False(row.IsFromNull());
            Assert.Equal("red", ds.MessageDataTable[1].Flag);
            Assert.Throws<System.Data.StrongTypingException>(() => row.Flag);
        }

        [Fact]
        public void DuplicateMessageIdsBreakTheKeyWhenConstraintsReturn()
        {
            MessageDataSet ds = Conversation();
            ds.EnforceConstraints = false;
            ds.MessageDataTable.Rows.Add(3, 1, 7, "AAAADD", DateTime.Now, "x", "x", null, "x", 1, 0, null);
            Assert.Throws<System.Data.ConstraintException>(() => ds.EnforceConstraints = true);
        }

        [Fact]
        public void SerializedCopyKeepsTypedTableAndRelation()
        {
            MemoryStream buffer = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(buffer, Conversation());
            buffer.Position = 0;
            MessageDataSet copy = (MessageDataSet)formatter.Deserialize(buffer);

            Assert.Equal(3, copy.MessageDataTable.Count);
            Assert.Equal("Re: Hello", copy.MessageDataTable[1].Subject);
            Assert.Equal(2, copy.MessageDataTable[0].GetChildRows(MessageDataSet.RELATION_NAME).Length);
        }
    }
}
