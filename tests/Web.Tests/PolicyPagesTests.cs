using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// Retention and categorization policies (retention.aspx, categorization.aspx) with their wizard popups
	/// (retention_configure.aspx, categorization_configure.aspx): what the page's script and the popup's RadWindow
	/// do in a browser is done here with the same posts.
	/// </summary>
	public class PolicyPagesTests : IClassFixture<WebSiteFixture>
	{
		private readonly WebSiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();
		private string wizard;

		public PolicyPagesTests(WebSiteFixture site)
		{
			this.site = site;
			Send("remotingtest.ashx", null);
			site.SignIn("admin", "Admin#2026", cookies);
		}

		[Fact]
		public void A_retention_policy_made_in_the_wizard_and_saved_is_in_the_configuration()
		{
			Assert.Contains("href=\"retention.aspx\"", Send("navigation.aspx", null));
			const string Step = "ctlWizardStepret_";
			AddThroughWizard("retention.aspx", "retention_configure.aspx", "retPolicyNameList", step =>
			{
				// general, text (a subject keyword), body, addresses, recipient, actions (365 days), review.
				step = Post(step, "btnNext", Step + "general$txtName", "Old newsletters", Step + "general$cbEnabled", "on");
				step = Post(step, Step + "text$btnAdd", Step + "text$txtSubject", "newsletter");
				for (int i = 0; i < 4; i++)
					step = Post(step, "btnNext");
				step = Post(step, "btnNext", Step + "actions$txtDays", "365");
				Assert.Contains(">'newsletter'</span>", step);
				return step;
			});
			Assert.Contains("<td>Old newsletters</td>", Send("retention.aspx", null));

			Rule rule = Read(cs => cs.Retention).Policies[0].Rules.Single(r => r.Description == "Old newsletters");
			Assert.True(rule.Enabled);
			Assert.Equal(365, rule.Actions.Single(a => a.Type == ActionType.Delete).RetentionPeriod);
			Assert.Equal(PropertyType.Subject, Assert.IsType<SimpleCondition>(rule.Condition).Property);
		}

		[Fact]
		public void A_categorization_policy_made_in_the_wizard_and_saved_is_in_the_configuration()
		{
			Assert.Contains("href=\"categorization.aspx\"", Send("navigation.aspx", null));
			const string Step = "ctlWizardStepcat_";
			AddThroughWizard("categorization.aspx", "categorization_configure.aspx", "catPolicyNameList", step =>
			{
				// general, subject (a keyword), body, sender, recipient, labels (a new label), review.
				step = Post(step, "btnNext", Step + "general$txtName", "Invoices", Step + "general$cbEnabled", "on");
				step = Post(step, Step + "subject$btnAdd", Step + "subject$txtSubject", "invoice");
				for (int i = 0; i < 4; i++)
					step = Post(step, "btnNext");
				step = Post(step, "btnNext", Step + "labels$comboRetentionLabels$text", "Finance");
				Assert.Contains("The label 'Finance' is put on", step);
				return step;
			});

			CategoryRule rule = Read(cs => cs.Category).Rules.Single(r => r.Description == "Invoices");
			Assert.Equal("Finance", rule.Labels.Single().Value);
			Assert.Equal("invoice", Assert.IsType<SimpleCondition>(rule.Condition).Value);
		}

		/// <summary>
		/// The list page's Add opens the popup, which reads the page's hidden fields (GetConfigXml...) and posts them
		/// back; walk takes the first step to the review step; Finish's return value goes back to the page
		/// (WindowCallback), and the master's Save stores the list.
		/// </summary>
		private void AddThroughWizard(string list, string popupPage, string namesField, Func<string, string> walk)
		{
			wizard = popupPage;
			Dictionary<string, string> page = Hidden(Send(list, null));
			page["ctl00$plhContent$btnAdd"] = "Add...";
			page = Hidden(Send(list, Form(page)));
			Dictionary<string, string> popup = Hidden(Send(wizard, null));
			foreach (string field in new[] { "configXml", "configId", namesField })
				popup[field] = page[field];
			popup["__EVENTTARGET"] = "__Page";
			Match returned = Regex.Match(Post(walk(Send(wizard, Form(popup))), "btnFinish"), "radWindow.Close\\('([^']*)'\\)");
			Assert.True(returned.Success);

			page["ctl00_plhContent_newdbs"] = returned.Groups[1].Value;
			page["__EVENTTARGET"] = "__Page";
			page.Remove("ctl00$plhContent$btnAdd");
			Dictionary<string, string> added = Hidden(Send(list, Form(page)));
			added["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Send(list, Form(added)));
		}

		/// <summary>Posts the wizard's step as the browser would, with the given field values and button.</summary>
		private string Post(string step, string button, params string[] fields)
		{
			Dictionary<string, string> form = FormOf(step);
			for (int i = 0; i < fields.Length; i += 2)
				form[fields[i]] = fields[i + 1];
			form[button] = "x";
			string next = Send(wizard, Form(form));
			Assert.DoesNotContain("class=\"error\"", next);
			return next;
		}

		private string Send(string path, string form)
		{
			return site.Page(cookies, path, form);
		}
	}
}
