using System;
using System.Collections;
using System.IO;
using System.Text;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Store.Dal;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.Retention;
using Tests.Shared;
using Xunit;
using AddressType = Store.Dal.Elements.Email.AddressType;
using BodyType = Store.Dal.Elements.Email.BodyType;
using MessageType = BradaTro.CS.MessageType;

namespace StoreRetention.Tests
{
	/// <summary>
	/// The retention rules (the rule engine that Store.Core runs on archived messages) and the
	/// daily retention job (Store.Retention.Maintenance, a Store.Maintenance plug-in) on a Firebird
	/// store.
	/// </summary>
	[Collection("Retention")]
	public class RetentionTests
	{
		private static readonly AdaToken FullAccess = new AdaToken(4242);
		private readonly RetentionFixture store;

		public RetentionTests(RetentionFixture store)
		{
			this.store = store;
			TestDomain.UseSystemPrincipal();
		}

		private static BradaTro.CS.Rule SubjectRule(string guid, int priority, string subject, int retentionDays)
		{
			BradaTro.CS.Rule rule = new BradaTro.CS.Rule();
			rule.Guid = guid;
			rule.Description = "Subject " + subject;
			rule.Enabled = true;
			rule.Priority = priority;
			rule.Condition = new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, subject);
			rule.AddAction(new BradaTro.CS.Action(ActionType.Delete, null, null, retentionDays));
			return rule;
		}

		/// <summary>
		/// The shipped retention section with the rules in its e-mail policy, as the retention wizard saves them.
		/// </summary>
		private CSRetention Retention(params BradaTro.CS.Rule[] rules)
		{
			CSRetention retention = new CSRetention(store.ShippedRetention);
			retention.Policies[0].Rules = rules;
			return retention;
		}

		/// <summary>
		/// A rule engine with no retention rule and one enabled category rule, as the categorization wizard saves it.
		/// </summary>
		private Store.Retention.Retention CategoryEngine(Condition condition, string label)
		{
			CategoryRule rule = new CategoryRule();
			rule.Enabled = true;
			rule.Condition = condition;
			rule.AddLabel(new CategorizationLabel(label));
			CSCategory category = new CSCategory();
			category.Rules = new CategoryRule[] { rule };
			return new Store.Retention.Retention(store.Configuration.Store, Retention(), category);
		}

		/// <summary>
		/// Uploads two messages (a subject and a body each) under the category rule: the first gets its label, the
		/// second none.
		/// </summary>
		private void AssertOnlyTheFirstIsLabelled(Condition condition, string label, string subject, string body, string otherSubject, string otherBody)
		{
			Store.Retention.Retention engine = CategoryEngine(condition, label);
			Hashtable envelopes = new Hashtable();
			envelopes.Add(1, TestEnvelope.New(store.DataDir, TestEnvelope.NewMessageId(), subject, "Subject: " + subject, body));
			envelopes.Add(2, TestEnvelope.New(store.DataDir, TestEnvelope.NewMessageId(), otherSubject, "Subject: " + otherSubject, otherBody));

			Hashtable result = engine.ResolveMessageRule(MessageType.Eml, envelopes);

			Assert.Equal(label, ((RetentionWrapper)result[1]).Rules[0].Tags);
			Assert.Equal(String.Empty, ((RetentionWrapper)result[2]).Rules[0].Tags);
		}

		private static DetailedMessage NewMessage(string subject)
		{
			DetailedMessage message = new DetailedMessage(0, "AQHW" + Guid.NewGuid().ToString("N") + "XXXXXXXX", DateTime.Now, DateTime.Now,
				DateTime.Now.AddMinutes(-5), subject, subject, "<" + Guid.NewGuid().ToString("N") + "@example.org>", 2048, 0, false, false, 0);
			message.AddressCollection = new Address[] {
				new Address("Ann", "ann@example.org", AddressType.From),
				new Address("Bob", "bob@example.org", AddressType.To) };
			message.OwnerCollection = new Owner[] { new Owner("Bob", "EXAMPLE\\bob", true, AddressType.To) };
			message.AttachmentCollection = new Attachment[0];
			message.Direction = MessageDirection.Inbound;
			return message;
		}

		private int Archive(FBEmailProvider provider, string subject, string ruleGuid, string body = "Hello Bob")
		{
			int id;
			DetailedMessage message = NewMessage(subject);
			provider.BeginTransaction(TransactionOperation.StartUpload);
			provider.SaveEmail(message, new Body(BodyType.Txt, "utf-8"), new MemoryStream(Encoding.UTF8.GetBytes(body)), new Source(false, "sig"),
				new MemoryStream(Encoding.UTF8.GetBytes("Subject: " + subject + "\r\n\r\n" + body)), null, true, out id);
			// The retention rule the message is kept under, as the upload stores it.
			if (ruleGuid != null)
				Assert.True(provider.SavePolicy(id, ruleGuid));
			provider.EndTransaction(TransactionOperation.Commit);
			return id;
		}

		[Fact]
		public void RuleWhoseConditionMatchesIsAllocatedToTheMessage()
		{
			string budgetRule = Guid.NewGuid().ToString();
			string lunchRule = Guid.NewGuid().ToString();
			CSRetention retention = Retention(SubjectRule(lunchRule, 2, "*lunch*", 30), SubjectRule(budgetRule, 1, "budget", 365));
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, retention, new CSCategory());
			DetailedMessage budget = NewMessage("Re: budget 2027");
			budget.MessageId = 1;
			DetailedMessage lunch = NewMessage("Team lunches");
			lunch.MessageId = 2;
			DetailedMessage other = NewMessage("Budgets");
			other.MessageId = 3;

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml, new DetailedMessage[] { budget, lunch, other }, false);

			Assert.Equal(budgetRule, ((RetentionWrapper)result[1]).Rules[0].RuleGuid);
			Assert.Equal(lunchRule, ((RetentionWrapper)result[2]).Rules[0].RuleGuid);
			// "budget" stands as a whole word only, so "Budgets" is kept under no rule.
			RuleDetails none = ((RetentionWrapper)result[3]).Rules[0];
			Assert.Null(none.RuleGuid);
			Assert.Equal(store.StoreGuid, none.DBGuid);
		}

		[Fact]
		public void NotAndNorConditionsNegateTheirSecondChild()
		{
			string notRule = Guid.NewGuid().ToString();
			string norRule = Guid.NewGuid().ToString();
			BradaTro.CS.Rule reportNotDraft = SubjectRule(notRule, 1, "*report*", 30);
			ComplexCondition not = new ComplexCondition(OperandType.ANDNOT);
			not.AddCondition(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "*report*"));
			not.AddCondition(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "*draft*"));
			reportNotDraft.Condition = not;
			BradaTro.CS.Rule memoOrNotReport = SubjectRule(norRule, 2, "*memo*", 365);
			ComplexCondition nor = new ComplexCondition(OperandType.ORNOT);
			nor.AddCondition(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "*memo*"));
			nor.AddCondition(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "*report*"));
			memoOrNotReport.Condition = nor;
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, Retention(reportNotDraft, memoOrNotReport), new CSCategory());
			DetailedMessage report = NewMessage("Weekly report");
			report.MessageId = 1;
			DetailedMessage draft = NewMessage("Weekly report draft");
			draft.MessageId = 2;
			DetailedMessage lunch = NewMessage("Lunch");
			lunch.MessageId = 3;

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml, new DetailedMessage[] { report, draft, lunch }, false);

			Assert.Equal(notRule, ((RetentionWrapper)result[1]).Rules[0].RuleGuid);
			Assert.Null(((RetentionWrapper)result[2]).Rules[0].RuleGuid);
			Assert.Equal(norRule, ((RetentionWrapper)result[3]).Rules[0].RuleGuid);
		}

		/// <summary>
		/// A sent-date rule: Before holds for a message sent before its date, After for one sent after it.
		/// </summary>
		[Fact]
		public void SentDateRulesMatchMessagesSentBeforeAndAfterTheirDate()
		{
			string beforeRule = Guid.NewGuid().ToString();
			string afterRule = Guid.NewGuid().ToString();
			BradaTro.CS.Rule before = SubjectRule(beforeRule, 1, "*", 30);
			before.Condition = new SimpleCondition(PropertyType.Date, OperatorType.SMALLER, "2020-01-01");
			BradaTro.CS.Rule after = SubjectRule(afterRule, 2, "*", 365);
			after.Condition = new SimpleCondition(PropertyType.Date, OperatorType.GREATER, "2020-01-01");
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, Retention(before, after), new CSCategory());
			DetailedMessage old = NewMessage("Old");
			old.MessageId = 1;
			old.SentDate = new DateTime(2019, 6, 1);
			DetailedMessage recent = NewMessage("Recent");
			recent.MessageId = 2;

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml, new DetailedMessage[] { old, recent }, false);

			Assert.Equal(beforeRule, ((RetentionWrapper)result[1]).Rules[0].RuleGuid);
			Assert.Equal(afterRule, ((RetentionWrapper)result[2]).Rules[0].RuleGuid);
		}

		/// <summary>
		/// An owner of unknown type takes it from the addresses of its own message: a user who sends one
		/// message of a batch and receives the next is a recipient of the second.
		/// </summary>
		[Fact]
		public void OwnerTypeOfEachMessageOfABatchComesFromItsOwnAddresses()
		{
			const string Bob = "0d2a5b7e-1c3f-4e6a-9b8d-000000000004";
			string toBobRule = Guid.NewGuid().ToString();
			BradaTro.CS.Rule toBob = SubjectRule(toBobRule, 1, "*", 30);
			toBob.Condition = new SimpleCondition(PropertyType.Recipient, OperatorType.LIKE, "{" + Bob + "}");
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, Retention(toBob), new CSCategory());
			DetailedMessage sent = NewMessage("From Bob");
			sent.MessageId = 1;
			sent.AddressCollection = new Address[] {
				new Address("Bob", "bob@example.test", AddressType.From),
				new Address("Carol", "carol@example.test", AddressType.To) };
			sent.OwnerCollection = new Owner[] { new Owner(Bob, @"LANDETRO\bob", true, AddressType.Unknown) };
			DetailedMessage received = NewMessage("To Bob");
			received.MessageId = 2;
			received.AddressCollection = new Address[] {
				new Address("Alice", "alice@example.test", AddressType.From),
				new Address("Bob", "bob@example.test", AddressType.To) };
			received.OwnerCollection = new Owner[] { new Owner(Bob, @"LANDETRO\bob", true, AddressType.Unknown) };

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml, new DetailedMessage[] { sent, received }, false);

			Assert.Null(((RetentionWrapper)result[1]).Rules[0].RuleGuid);
			Assert.Equal(toBobRule, ((RetentionWrapper)result[2]).Rules[0].RuleGuid);
		}

		[Fact]
		public void CategoryWithTwoBodyKeywordsNeedsBothInTheBody()
		{
			// The body keywords of a category rule, as the categorization wizard saves them.
			ComplexCondition both = new ComplexCondition(OperandType.AND);
			both.AddCondition(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*invoice*"));
			both.AddCondition(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*overdue*"));
			AssertOnlyTheFirstIsLabelled(both, "Billing", "Reminder", "Your invoice is overdue", "Paid", "Your invoice is paid");
		}

		[Fact]
		public void CategoryWithABodyKeywordLeavesAMessageWithoutBodyUntagged()
		{
			Store.Retention.Retention engine = CategoryEngine(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*invoice*"), "Billing");
			BradaTro.Enveloping.Envelope scan = TestEnvelope.New(store.DataDir, TestEnvelope.NewMessageId(), "Scan", "Subject: Scan", String.Empty);
			// The enveloper's record of a message with neither a text nor an HTML part.
			scan.Body.Type = BradaTro.Enveloping.BodyType.Empty;
			scan.Body.File = String.Empty;
			Hashtable envelopes = new Hashtable();
			envelopes.Add(1, scan);

			Hashtable result = engine.ResolveMessageRule(MessageType.Eml, envelopes);

			Assert.Equal(String.Empty, ((RetentionWrapper)result[1]).Rules[0].Tags);
		}

		[Fact]
		public void CategoryNotConditionHoldsWhenTheBodyLacksTheKeyword()
		{
			ComplexCondition unpaid = new ComplexCondition(OperandType.ANDNOT);
			unpaid.AddCondition(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "*invoice*"));
			unpaid.AddCondition(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*paid*"));
			AssertOnlyTheFirstIsLabelled(unpaid, "Open", "Invoice 7", "Please pay by Friday", "Invoice 8", "This invoice is paid");
		}

		[Fact]
		public void CategoryJoiningABodyKeywordAndASubjectByAndNeedsBoth()
		{
			ComplexCondition both = new ComplexCondition(OperandType.AND);
			both.AddCondition(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*invoice*"));
			both.AddCondition(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "reminder"));
			AssertOnlyTheFirstIsLabelled(both, "Billing", "Reminder", "Your invoice is overdue", "Paid", "Your invoice is paid");
		}

		/// <summary>
		/// The retroactive scan reads an archived body over 80 KB through a temporary file.
		/// </summary>
		[Fact]
		public void BodyKeywordOfALargeArchivedBodyIsFoundByTheRetroactiveScan()
		{
			string invoiceRule = Guid.NewGuid().ToString();
			BradaTro.CS.Rule invoices = SubjectRule(invoiceRule, 1, "*invoice*", 30);
			invoices.Condition = new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*invoice*");
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, Retention(invoices), new CSCategory());
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int id = Archive(provider, "Statement", null, new StringBuilder().Insert(0, "Dear Bob, ", 10000).Append("your invoice is attached.").ToString());

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml, new DetailedMessage[] { provider.GetDetailedMessage(id, FullAccess) }, false);

			Assert.Equal(invoiceRule, ((RetentionWrapper)result[id]).Rules[0].RuleGuid);
		}

		/// <summary>
		/// Every rule of the retroactive scan reads the whole body, not only the first one that
		/// looks at it.
		/// </summary>
		[Fact]
		public void SecondBodyRuleOfTheRetroactiveScanReadsTheBodyAgain()
		{
			string contractRule = Guid.NewGuid().ToString();
			string invoiceRule = Guid.NewGuid().ToString();
			BradaTro.CS.Rule contracts = SubjectRule(contractRule, 1, "*contract*", 3650);
			contracts.Condition = new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*contract*");
			BradaTro.CS.Rule invoices = SubjectRule(invoiceRule, 2, "*invoice*", 30);
			invoices.Condition = new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*invoice*");
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, Retention(contracts, invoices), new CSCategory());
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int id = Archive(provider, "Statement", null, "Dear Bob, your invoice is attached.");

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml, new DetailedMessage[] { provider.GetDetailedMessage(id, FullAccess) }, false);

			Assert.Equal(invoiceRule, ((RetentionWrapper)result[id]).Rules[0].RuleGuid);
		}

		/// <summary>
		/// Body keywords joined by AND in the retroactive scan (a message marked not spam) must all
		/// be in the body, as in the scan on upload.
		/// </summary>
		[Fact]
		public void RetroactiveRuleWithTwoBodyKeywordsNeedsBothInTheBody()
		{
			string overdueRule = Guid.NewGuid().ToString();
			BradaTro.CS.Rule overdue = SubjectRule(overdueRule, 1, "*invoice*", 30);
			ComplexCondition both = new ComplexCondition(OperandType.AND);
			both.AddCondition(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*invoice*"));
			both.AddCondition(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*overdue*"));
			overdue.Condition = both;
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, Retention(overdue), new CSCategory());
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int reminder = Archive(provider, "Reminder", null, "Your invoice is overdue");
			int paid = Archive(provider, "Paid", null, "Your invoice is paid");

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml,
				new DetailedMessage[] { provider.GetDetailedMessage(reminder, FullAccess), provider.GetDetailedMessage(paid, FullAccess) }, false);

			Assert.Equal(overdueRule, ((RetentionWrapper)result[reminder]).Rules[0].RuleGuid);
			Assert.Null(((RetentionWrapper)result[paid]).Rules[0].RuleGuid);
		}

		/// <summary>
		/// A Not condition of the retroactive scan holds when its body keyword is missing from the
		/// body.
		/// </summary>
		[Fact]
		public void RetroactiveNotConditionHoldsWhenTheBodyLacksTheKeyword()
		{
			string openRule = Guid.NewGuid().ToString();
			BradaTro.CS.Rule open = SubjectRule(openRule, 1, "*invoice*", 30);
			ComplexCondition unpaid = new ComplexCondition(OperandType.ANDNOT);
			unpaid.AddCondition(new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "*invoice*"));
			unpaid.AddCondition(new SimpleCondition(PropertyType.Body, OperatorType.LIKE, "*paid*"));
			open.Condition = unpaid;
			Store.Retention.Retention engine = new Store.Retention.Retention(store.Configuration.Store, Retention(open), new CSCategory());
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int due = Archive(provider, "Invoice 7", null, "Please pay by Friday");
			int paid = Archive(provider, "Invoice 8", null, "This invoice is paid");

			Hashtable result = engine.ResolveMessageRule(store.StoreGuid, MessageType.Eml,
				new DetailedMessage[] { provider.GetDetailedMessage(due, FullAccess), provider.GetDetailedMessage(paid, FullAccess) }, false);

			Assert.Equal(openRule, ((RetentionWrapper)result[due]).Rules[0].RuleGuid);
			Assert.Null(((RetentionWrapper)result[paid]).Rules[0].RuleGuid);
		}

		[Fact]
		public void DailyRetentionDeletesTheMessagesOfItsRulesOnly()
		{
			string expiring = Guid.NewGuid().ToString();
			string kept = Guid.NewGuid().ToString();
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int old1 = Archive(provider, "Old newsletter", expiring);
			int old2 = Archive(provider, "Old offer", expiring);
			int contract = Archive(provider, "Contract", kept);
			int plain = Archive(provider, "No rule", null);
			// Retention period 0 days: everything archived up to the end of today has expired.
			store.Configuration.Retention = Retention(SubjectRule(expiring, 1, "*old*", 0), SubjectRule(kept, 2, "contract", 3650));

			new Store.Retention.Maintenance(store.DataDir).PerformDailyMaintenance(MessageType.Eml, store.StoreGuid);

			// The store answers a message it no longer holds with null.
			Assert.Null(provider.GetDetailedMessage(old1, FullAccess));
			Assert.Null(provider.GetDetailedMessage(old2, FullAccess));
			Assert.Equal("Contract", provider.GetDetailedMessage(contract, FullAccess).Subject);
			Assert.Equal("No rule", provider.GetDetailedMessage(plain, FullAccess).Subject);
		}

		[Fact]
		public void RetentionOnHoldDeletesNothing()
		{
			string expiring = Guid.NewGuid().ToString();
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int id = Archive(provider, "Old memo", expiring);
			CSRetention retention = Retention(SubjectRule(expiring, 1, "*old*", 0));
			retention.OnHold = true;
			store.Configuration.Retention = retention;

			new Store.Retention.Maintenance(store.DataDir).PerformDailyMaintenance(MessageType.Eml, store.StoreGuid);

			Assert.Equal("Old memo", provider.GetDetailedMessage(id, FullAccess).Subject);
		}
	}
}
