/*
 * Wizard page that collects the user's contact details and the date and place of purchase. The
 * constructor keeps the shared global data and the resource manager it is given, then loads the
 * banner logo and the localized label text. The Next button is enabled only while both the name
 * and company boxes hold text. That state is recomputed when the page activates and on every edit
 * of those two boxes. When the user presses Next, the same check runs again; if it passes, every
 * field is written into OutputInformation as a fixed-width text block.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Wizard.UI;

#endregion

namespace ProductSpecific
{
	/// <summary>
	/// This page collects the contact details of the user along with
	/// the date and place of purchase of the product.
	/// </summary>
	public class PageOne : InternalWizardPage
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblCompany;
		private System.Windows.Forms.TextBox txtCompany;
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.Label lblCountry;
		private System.Windows.Forms.TextBox txtCountry;
		private System.Windows.Forms.Label lblTelephone;
		private System.Windows.Forms.TextBox txtTelephone;
		private System.Windows.Forms.Label lblFax;
		private System.Windows.Forms.TextBox txtFax;
		private System.Windows.Forms.Label lblEmailAddress;
		private System.Windows.Forms.TextBox txtEmailAddress;
		private System.Windows.Forms.Label lblDateOfPruchase;
		private System.Windows.Forms.Label lblPlaceOfPurchase;
		private System.Windows.Forms.TextBox txtPlaceOfPurchase;
		private System.Windows.Forms.DateTimePicker dtpDateOfPurchase;

		private Troubleshooter.GlobalData
			LocalWizardGlobalData; // This is where we are going to store the local copy of our wizard global data.

		/// <summary>
		/// Red asterisks that mark the required fields: label1 sits at x=232, where txtName ends
		/// (24+208), and label2 sits at x=472, where txtCompany ends (264+208).
		/// </summary>
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Supplies the localized banner and label strings; it is the same instance the caller
		/// passed in.
		/// </summary>
		private ResourceManager LocalQuestionsMngr;

		/// <summary>
		/// The ref parameters are only read here. InitializeComponent must run first, because the
		/// label fields stay null until it creates them.
		/// </summary>
		public PageOne(
			ref Troubleshooter.GlobalData WizardGlobalData,
			ref System.Resources.ResourceManager QuestionsMngrParam
			)
		{
			//
			// Required for WinForms Designer support
			//
			InitializeComponent();

			//
			// We want to create a local copy of the Wizard Global data.
			// This is good enough for our purposes of sharing the instance of our
			// data.
			//
			LocalWizardGlobalData = WizardGlobalData;

			//
			// Load in our Resource String Manager.
			//
			LocalQuestionsMngr = QuestionsMngrParam;

			//
			// First reset the string.
			//
			OutputInformation = "";

			//
			// Load the image for the banner
			//
			wizardBanner1.LogoGraphic =
				(Image)LocalWizardGlobalData.MyManager.GetObject("Logo Graphic");

			//
			// Here load in the different Strings
			//
			this.wizardBanner1.Title = LocalQuestionsMngr.GetString("Contact Details Title");
			this.wizardBanner1.Subtitle = LocalQuestionsMngr.GetString("Contact Details Subtitle");

			// These resource strings replace the designer text such as "N&ame". A keyboard
			// mnemonic survives only if the resource text itself contains an ampersand.
			lblName.Text = LocalQuestionsMngr.GetString("Name");
			lblCompany.Text = LocalQuestionsMngr.GetString("Company");
			lblAddress.Text = LocalQuestionsMngr.GetString("Address");
			lblCountry.Text = LocalQuestionsMngr.GetString("Country");
			lblTelephone.Text = LocalQuestionsMngr.GetString("Telephone");
			lblFax.Text = LocalQuestionsMngr.GetString("Fax");
			lblEmailAddress.Text = LocalQuestionsMngr.GetString("Email Address");
			lblDateOfPruchase.Text = LocalQuestionsMngr.GetString("Date of Purchase");
			lblPlaceOfPurchase.Text = LocalQuestionsMngr.GetString("Place of Purchase");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The tab indexes run in pairs, each label followed by its box. Calling SetChildIndex(…,
		/// 0) in sequence brings each control to the front in turn, so the last one named ends up
		/// topmost. This method also hooks the WizardNext and SetActive handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.lblCompany = new System.Windows.Forms.Label();
			this.txtCompany = new System.Windows.Forms.TextBox();
			this.lblAddress = new System.Windows.Forms.Label();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.lblCountry = new System.Windows.Forms.Label();
			this.txtCountry = new System.Windows.Forms.TextBox();
			this.lblTelephone = new System.Windows.Forms.Label();
			this.txtTelephone = new System.Windows.Forms.TextBox();
			this.lblFax = new System.Windows.Forms.Label();
			this.txtFax = new System.Windows.Forms.TextBox();
			this.lblEmailAddress = new System.Windows.Forms.Label();
			this.txtEmailAddress = new System.Windows.Forms.TextBox();
			this.lblDateOfPruchase = new System.Windows.Forms.Label();
			this.lblPlaceOfPurchase = new System.Windows.Forms.Label();
			this.txtPlaceOfPurchase = new System.Windows.Forms.TextBox();
			this.dtpDateOfPurchase = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// wizardBanner1
			// 
			this.wizardBanner1.Name = "wizardBanner1";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(24, 80);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(208, 20);
			this.txtName.TabIndex = 3;
			this.txtName.Text = "";
			this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			// 
			// lblName
			// 
			this.lblName.BackColor = System.Drawing.SystemColors.Control;
			this.lblName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblName.Location = new System.Drawing.Point(24, 64);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(152, 16);
			this.lblName.TabIndex = 2;
			this.lblName.Text = "N&ame";
			// 
			// lblCompany
			// 
			this.lblCompany.BackColor = System.Drawing.SystemColors.Control;
			this.lblCompany.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblCompany.Location = new System.Drawing.Point(264, 64);
			this.lblCompany.Name = "lblCompany";
			this.lblCompany.Size = new System.Drawing.Size(152, 16);
			this.lblCompany.TabIndex = 4;
			this.lblCompany.Text = "C&ompany";
			// 
			// txtCompany
			// 
			this.txtCompany.Location = new System.Drawing.Point(264, 80);
			this.txtCompany.Name = "txtCompany";
			this.txtCompany.Size = new System.Drawing.Size(208, 20);
			this.txtCompany.TabIndex = 5;
			this.txtCompany.Text = "";
			this.txtCompany.TextChanged += new System.EventHandler(this.txtCompany_TextChanged);
			// 
			// lblAddress
			// 
			this.lblAddress.BackColor = System.Drawing.SystemColors.Control;
			this.lblAddress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblAddress.Location = new System.Drawing.Point(24, 104);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(152, 16);
			this.lblAddress.TabIndex = 6;
			this.lblAddress.Text = "A&ddress";
			// 
			// txtAddress
			// 
			this.txtAddress.Location = new System.Drawing.Point(24, 120);
			this.txtAddress.Name = "txtAddress";
			this.txtAddress.Size = new System.Drawing.Size(448, 20);
			this.txtAddress.TabIndex = 7;
			this.txtAddress.Text = "";
			// 
			// lblCountry
			// 
			this.lblCountry.BackColor = System.Drawing.SystemColors.Control;
			this.lblCountry.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblCountry.Location = new System.Drawing.Point(24, 144);
			this.lblCountry.Name = "lblCountry";
			this.lblCountry.Size = new System.Drawing.Size(152, 16);
			this.lblCountry.TabIndex = 8;
			this.lblCountry.Text = "Count&ry";
			// 
			// txtCountry
			// 
			this.txtCountry.Location = new System.Drawing.Point(24, 160);
			this.txtCountry.Name = "txtCountry";
			this.txtCountry.Size = new System.Drawing.Size(208, 20);
			this.txtCountry.TabIndex = 9;
			this.txtCountry.Text = "";
			// 
			// lblTelephone
			// 
			this.lblTelephone.BackColor = System.Drawing.SystemColors.Control;
			this.lblTelephone.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblTelephone.Location = new System.Drawing.Point(24, 184);
			this.lblTelephone.Name = "lblTelephone";
			this.lblTelephone.Size = new System.Drawing.Size(152, 16);
			this.lblTelephone.TabIndex = 10;
			this.lblTelephone.Text = "&Telephone";
			// 
			// txtTelephone
			// 
			this.txtTelephone.Location = new System.Drawing.Point(24, 200);
			this.txtTelephone.Name = "txtTelephone";
			this.txtTelephone.Size = new System.Drawing.Size(208, 20);
			this.txtTelephone.TabIndex = 11;
			this.txtTelephone.Text = "";
			// 
			// lblFax
			// 
			this.lblFax.BackColor = System.Drawing.SystemColors.Control;
			this.lblFax.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblFax.Location = new System.Drawing.Point(264, 184);
			this.lblFax.Name = "lblFax";
			this.lblFax.Size = new System.Drawing.Size(152, 16);
			this.lblFax.TabIndex = 12;
			this.lblFax.Text = "&Fax";
			// 
			// txtFax
			// 
			this.txtFax.Location = new System.Drawing.Point(264, 200);
			this.txtFax.Name = "txtFax";
			this.txtFax.Size = new System.Drawing.Size(208, 20);
			this.txtFax.TabIndex = 13;
			this.txtFax.Text = "";
			// 
			// lblEmailAddress
			// 
			this.lblEmailAddress.BackColor = System.Drawing.SystemColors.Control;
			this.lblEmailAddress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblEmailAddress.Location = new System.Drawing.Point(24, 224);
			this.lblEmailAddress.Name = "lblEmailAddress";
			this.lblEmailAddress.Size = new System.Drawing.Size(152, 16);
			this.lblEmailAddress.TabIndex = 14;
			this.lblEmailAddress.Text = "&Email Address";
			// 
			// txtEmailAddress
			// 
			this.txtEmailAddress.Location = new System.Drawing.Point(24, 240);
			this.txtEmailAddress.Name = "txtEmailAddress";
			this.txtEmailAddress.Size = new System.Drawing.Size(448, 20);
			this.txtEmailAddress.TabIndex = 15;
			this.txtEmailAddress.Text = "";
			// 
			// lblDateOfPruchase
			// 
			this.lblDateOfPruchase.BackColor = System.Drawing.SystemColors.Control;
			this.lblDateOfPruchase.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblDateOfPruchase.Location = new System.Drawing.Point(24, 264);
			this.lblDateOfPruchase.Name = "lblDateOfPruchase";
			this.lblDateOfPruchase.Size = new System.Drawing.Size(152, 16);
			this.lblDateOfPruchase.TabIndex = 16;
			this.lblDateOfPruchase.Text = "Date of Purc&hase";
			// 
			// lblPlaceOfPurchase
			// 
			this.lblPlaceOfPurchase.BackColor = System.Drawing.SystemColors.Control;
			this.lblPlaceOfPurchase.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblPlaceOfPurchase.Location = new System.Drawing.Point(264, 264);
			this.lblPlaceOfPurchase.Name = "lblPlaceOfPurchase";
			this.lblPlaceOfPurchase.Size = new System.Drawing.Size(152, 16);
			this.lblPlaceOfPurchase.TabIndex = 18;
			this.lblPlaceOfPurchase.Text = "P&lace of Purchase";
			// 
			// txtPlaceOfPurchase
			// 
			this.txtPlaceOfPurchase.Location = new System.Drawing.Point(264, 280);
			this.txtPlaceOfPurchase.Name = "txtPlaceOfPurchase";
			this.txtPlaceOfPurchase.Size = new System.Drawing.Size(208, 20);
			this.txtPlaceOfPurchase.TabIndex = 19;
			this.txtPlaceOfPurchase.Text = "";
			// 
			// dtpDateOfPurchase
			// 
			this.dtpDateOfPurchase.Location = new System.Drawing.Point(24, 280);
			this.dtpDateOfPurchase.Name = "dtpDateOfPurchase";
			this.dtpDateOfPurchase.Size = new System.Drawing.Size(208, 20);
			this.dtpDateOfPurchase.TabIndex = 17;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.Red;
			this.label1.Location = new System.Drawing.Point(232, 88);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(8, 8);
			this.label1.TabIndex = 20;
			this.label1.Text = "*";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.Control;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(472, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(8, 8);
			this.label2.TabIndex = 21;
			this.label2.Text = "*";
			// 
			// PageOne
			// 
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dtpDateOfPurchase);
			this.Controls.Add(this.lblPlaceOfPurchase);
			this.Controls.Add(this.txtPlaceOfPurchase);
			this.Controls.Add(this.lblDateOfPruchase);
			this.Controls.Add(this.lblEmailAddress);
			this.Controls.Add(this.txtEmailAddress);
			this.Controls.Add(this.lblFax);
			this.Controls.Add(this.txtFax);
			this.Controls.Add(this.lblTelephone);
			this.Controls.Add(this.txtTelephone);
			this.Controls.Add(this.lblCountry);
			this.Controls.Add(this.txtCountry);
			this.Controls.Add(this.lblAddress);
			this.Controls.Add(this.txtAddress);
			this.Controls.Add(this.lblCompany);
			this.Controls.Add(this.txtCompany);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtName);
			this.Name = "PageOne";
			this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.PageOne_WizardNext);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.PageOne_SetActive);
			this.Controls.SetChildIndex(this.wizardBanner1, 0);
			this.Controls.SetChildIndex(this.txtName, 0);
			this.Controls.SetChildIndex(this.lblName, 0);
			this.Controls.SetChildIndex(this.txtCompany, 0);
			this.Controls.SetChildIndex(this.lblCompany, 0);
			this.Controls.SetChildIndex(this.txtAddress, 0);
			this.Controls.SetChildIndex(this.lblAddress, 0);
			this.Controls.SetChildIndex(this.txtCountry, 0);
			this.Controls.SetChildIndex(this.lblCountry, 0);
			this.Controls.SetChildIndex(this.txtTelephone, 0);
			this.Controls.SetChildIndex(this.lblTelephone, 0);
			this.Controls.SetChildIndex(this.txtFax, 0);
			this.Controls.SetChildIndex(this.lblFax, 0);
			this.Controls.SetChildIndex(this.txtEmailAddress, 0);
			this.Controls.SetChildIndex(this.lblEmailAddress, 0);
			this.Controls.SetChildIndex(this.lblDateOfPruchase, 0);
			this.Controls.SetChildIndex(this.txtPlaceOfPurchase, 0);
			this.Controls.SetChildIndex(this.lblPlaceOfPurchase, 0);
			this.Controls.SetChildIndex(this.dtpDateOfPurchase, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// This is called when the page is set to active. This is generally
		/// called when the user clicks on the "NEXT" button.
		/// </summary>
		private void PageOne_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//
			// Set the buttons before we have to :)
			//
			RequiredFieldsFilled();
		}

		/// <summary>
		/// This is called when the user moves on to the next page.
		/// </summary>
		private void PageOne_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
		{
			// 
			// Let us validate if any of the required fields are missing.
			// 
			if (txtName.Text.Length == 0 || txtCompany.Text.Length == 0)
			{
				// Keeps the wizard on this page. This repeats the button check at the moment of
				// leaving, so OutputInformation is never filled with a missing name or company.
				e.Cancel = true;
				return;
			}

			// Runs only after validation passes, so OutputInformation reflects the last accepted
			// set of entries.
			FillTheOutputString();
		}

		#region Extra Event Handlers

		/// <summary>
		/// This is called when the text changes in any of the required fields.
		/// </summary>
		private void txtName_TextChanged(object sender, System.EventArgs e)
		{
			// Only the name and company boxes trigger a recompute, because the other fields are
			// optional.
			RequiredFieldsFilled();
		}

		/// <summary>
		/// This is called when the text changes in any of the required fields.
		/// </summary>
		private void txtCompany_TextChanged(object sender, System.EventArgs e)
		{
			RequiredFieldsFilled();
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// This function checks to see if either of the required fields are
		/// empty. If they are empty, then the user cannot move on to the next page.
		/// But if they are present we also enable the Next button.
		/// </summary>
		private void RequiredFieldsFilled()
		{
			// Only a zero length counts as empty, so a box holding just a space still enables
			// Next.
			if (txtName.Text.Length == 0 || txtCompany.Text.Length == 0)
			{
				SetWizardButtons(Wizard.UI.WizardButtons.Back |
					Wizard.UI.WizardButtons.Cancel);
			}
			else
			{
				SetWizardButtons(Wizard.UI.WizardButtons.Next |
					Wizard.UI.WizardButtons.Cancel |
					Wizard.UI.WizardButtons.Back);
			}
		}

		/// <summary>
		/// This function fills in the Output String which will be used by
		/// the main dialog to display the result of the Wizard or generate
		/// the report containing the outcome of the wizard.
		/// </summary>
		private void FillTheOutputString()
		{
			// 
			// Reset the string to blank.
			// 
			OutputInformation = "";

			// A blank line and a banner of equals signs frame the section heading.
			OutputInformation += "\r\n";
			OutputInformation +=
				"==============================================================================\r\n";
			OutputInformation += "Contact Details\r\n";
			OutputInformation +=
				"==============================================================================\r\n";
			OutputInformation += "\r\n";

			// {0,-24} left-aligns the label in a 24-character field. For example, "Name" gets 20
			// trailing spaces, giving "[Name" + 20 spaces + "] :: " followed by the typed text.
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Name", txtName.Text);
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Company", txtCompany.Text);
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Address", txtAddress.Text);
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Country", txtCountry.Text);
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Telephone", txtTelephone.Text);
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Fax", txtFax.Text);
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Email Address", txtEmailAddress.Text);
			// Uses the picker's displayed text, so the date appears in whatever format the control
			// currently shows.
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Date of Purchase", dtpDateOfPurchase.Text);
			OutputInformation += String.Format("[{0,-24}] :: {1}\r\n",
				"Place of Purchase", txtPlaceOfPurchase.Text);

			// Trailing blank line that separates this block from any text that follows it.
			OutputInformation += "\r\n";
		}

		#endregion
	}
}
