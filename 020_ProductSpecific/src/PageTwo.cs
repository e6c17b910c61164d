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
	/// This page collects a description of the problem and the steps
	/// needed to reproduce it.
	/// </summary>
	public class PageTwo : InternalWizardPage
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblProblemDescription;
		private System.Windows.Forms.TextBox txtProblemDescription;
		private System.Windows.Forms.Label lblStepsToReproduce;
		private System.Windows.Forms.TextBox txtStepsToReproduce;

		private Troubleshooter.GlobalData
			LocalWizardGlobalData; // This is where we are going to store the local copy of our wizard global data.

		private System.Windows.Forms.Label label2;
		private ResourceManager LocalQuestionsMngr;

		public PageTwo(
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
			this.wizardBanner1.Title = LocalQuestionsMngr.GetString("Problem Description Title");
			this.wizardBanner1.Subtitle =
				LocalQuestionsMngr.GetString("Problem Description Subtitle");
			lblProblemDescription.Text =
				LocalQuestionsMngr.GetString("Problem Description");
			lblStepsToReproduce.Text =
				LocalQuestionsMngr.GetString("Steps to Reproduce");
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

		private void InitializeComponent()
		{
			this.lblProblemDescription = new System.Windows.Forms.Label();
			this.txtProblemDescription = new System.Windows.Forms.TextBox();
			this.lblStepsToReproduce = new System.Windows.Forms.Label();
			this.txtStepsToReproduce = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// wizardBanner1
			// 
			this.wizardBanner1.Name = "wizardBanner1";
			// 
			// lblProblemDescription
			// 
			this.lblProblemDescription.BackColor = System.Drawing.SystemColors.Control;
			this.lblProblemDescription.Location = new System.Drawing.Point(24, 64);
			this.lblProblemDescription.Name = "lblProblemDescription";
			this.lblProblemDescription.Size = new System.Drawing.Size(464, 16);
			this.lblProblemDescription.TabIndex = 2;
			this.lblProblemDescription.Text = "Please describe in detail the problem you are having:";
			// 
			// txtProblemDescription
			// 
			this.txtProblemDescription.AcceptsReturn = true;
			this.txtProblemDescription.Location = new System.Drawing.Point(24, 80);
			this.txtProblemDescription.Multiline = true;
			this.txtProblemDescription.Name = "txtProblemDescription";
			this.txtProblemDescription.ScrollBars =
				System.Windows.Forms.ScrollBars.Vertical;
			this.txtProblemDescription.Size = new System.Drawing.Size(448, 96);
			this.txtProblemDescription.TabIndex = 3;
			this.txtProblemDescription.Text = "";
			this.txtProblemDescription.TextChanged +=
				new System.EventHandler(this.txtProblemDescription_TextChanged);
			// 
			// lblStepsToReproduce
			// 
			this.lblStepsToReproduce.BackColor = System.Drawing.SystemColors.Control;
			this.lblStepsToReproduce.Location = new System.Drawing.Point(24, 184);
			this.lblStepsToReproduce.Name = "lblStepsToReproduce";
			this.lblStepsToReproduce.Size = new System.Drawing.Size(464, 16);
			this.lblStepsToReproduce.TabIndex = 4;
			this.lblStepsToReproduce.Text = "If it can be reproduced, please explain how.";
			// 
			// txtStepsToReproduce
			// 
			this.txtStepsToReproduce.AcceptsReturn = true;
			this.txtStepsToReproduce.Location = new System.Drawing.Point(24, 200);
			this.txtStepsToReproduce.Multiline = true;
			this.txtStepsToReproduce.Name = "txtStepsToReproduce";
			this.txtStepsToReproduce.ScrollBars =
				System.Windows.Forms.ScrollBars.Vertical;
			this.txtStepsToReproduce.Size = new System.Drawing.Size(448, 96);
			this.txtStepsToReproduce.TabIndex = 5;
			this.txtStepsToReproduce.Text = "";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.Control;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F,
				((System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point,
				((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(472, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(8, 8);
			this.label2.TabIndex = 22;
			this.label2.Text = "*";
			// 
			// PageTwo
			// 
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtStepsToReproduce);
			this.Controls.Add(this.lblStepsToReproduce);
			this.Controls.Add(this.txtProblemDescription);
			this.Controls.Add(this.lblProblemDescription);
			this.Name = "PageTwo";
			this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.PageTwo_WizardNext);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.PageTwo_SetActive);
			this.Controls.SetChildIndex(this.wizardBanner1, 0);
			this.Controls.SetChildIndex(this.lblProblemDescription, 0);
			this.Controls.SetChildIndex(this.txtProblemDescription, 0);
			this.Controls.SetChildIndex(this.lblStepsToReproduce, 0);
			this.Controls.SetChildIndex(this.txtStepsToReproduce, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// This is called when the page is set to active. This is generally
		/// called when the user clicks on the "NEXT" button.
		/// </summary>
		private void PageTwo_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//
			// Set the buttons before we have to :)
			//
			RequiredFieldsFilled();
		}

		/// <summary>
		/// This is called when the user moves on to the next page.
		/// </summary>
		private void PageTwo_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
		{
			// 
			// Let us validate if any of the required fields are missing.
			// 
			if (txtProblemDescription.Text.Length == 0)
			{
				// Returning here leaves OutputInformation unchanged, so any text from an earlier
				// successful Next is kept.
				e.Cancel = true;
				return;
			}

			// The output is refreshed only on a successful Next, so edits made after going back
			// are picked up the next time the user moves forward.
			FillTheOutputString();
		}

		#region Extra Event Handlers

		/// <summary>
		/// This is called when the text changes in any of the required fields.
		/// </summary>
		private void txtProblemDescription_TextChanged(object sender, System.EventArgs e)
		{
			// Steps to reproduce has no TextChanged handler because it never affects whether Next
			// is allowed.
			RequiredFieldsFilled();
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// This function checks to see if the required field is
		/// empty. If it is empty, then the user cannot move on to the next page.
		/// But if it is present we also enable the Next button.
		/// </summary>
		private void RequiredFieldsFilled()
		{
			// Only the problem description is required, marked by the asterisk beside that box.
			// Steps to reproduce may be left empty and still produces its heading in the report.
			if (txtProblemDescription.Text.Length == 0)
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

			OutputInformation += "\r\n";
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "Problem description\r\n";
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "\r\n";

			// Both texts are appended exactly as typed. Multiline boxes with AcceptsReturn can
			// hold several lines, and each line keeps its own line breaks.
			OutputInformation += txtProblemDescription.Text;

			// Two line breaks end the description text and leave a blank line before the next
			// heading.
			OutputInformation += "\r\n";
			OutputInformation += "\r\n";

			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "Steps to reproduce\r\n";
			OutputInformation += "==============================================================================\r\n";
			OutputInformation += "\r\n";

			OutputInformation += txtStepsToReproduce.Text;

			// No trailing blank line is added here. Whatever follows in the report must supply its
			// own spacing, as PageOne does with its leading line break.
			OutputInformation += "\r\n";
		}

		#endregion
	}
}
