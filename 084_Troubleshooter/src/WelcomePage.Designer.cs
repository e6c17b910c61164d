using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Wizard.UI;

namespace Troubleshooter
{
	public class WelcomePage : ExternalWizardPage
	{
		private System.Windows.Forms.Label WelcomeMessageOne;
		private System.Windows.Forms.Label WelcomeMessageTwo;
		private System.Windows.Forms.Label WelcomeMessageThree;

		private System.ComponentModel.IContainer components = null;
		
		private GlobalData LocalWizardGlobalData;

		public WelcomePage(ref GlobalData WizardGlobalData)
		{
			InitializeComponent();

			this.LocalWizardGlobalData = WizardGlobalData;

			//Setting sidebar graphic from embedded resource file
			this.wizardSidebar1.SidebarGraphic = (System.Drawing.Image)LocalWizardGlobalData.MyManager.GetObject("Sidebar Graphic");

			//extracting language string from resourece file and applying them
			this.WelcomeMessageOne.Text = LocalWizardGlobalData.MyManager.GetString("Welcome Message");
			this.WelcomeMessageTwo.Text = LocalWizardGlobalData.ProductSpecificWelcomeMessage;
			this.WelcomeMessageThree.Text = LocalWizardGlobalData.MyManager.GetString("Click Next To Continue");
				
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			WelcomeMessageOne = new System.Windows.Forms.Label();
			WelcomeMessageTwo = new System.Windows.Forms.Label();
			WelcomeMessageThree = new System.Windows.Forms.Label();
			this.SuspendLayout();

			WelcomeMessageOne.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			WelcomeMessageOne.Location = new System.Drawing.Point(184, 8);
			WelcomeMessageOne.Name = "WelcomeMessageOne";
			WelcomeMessageOne.Size = new System.Drawing.Size(288, 96);
			WelcomeMessageOne.TabIndex = 1;
			WelcomeMessageOne.Text = "Welcome to the Northwind Troubleshooter Wizard";

			WelcomeMessageTwo.Location = new System.Drawing.Point(184, 104);
			WelcomeMessageTwo.Name = "WelcomeMessageTwo";
			WelcomeMessageTwo.Size = new System.Drawing.Size(288, 176);
			WelcomeMessageTwo.TabIndex = 2;
			WelcomeMessageTwo.Text = "This wizard will guide you step by step, to gather information on  your Northwind product.";

			WelcomeMessageThree.Location = new System.Drawing.Point(184, 280);
			WelcomeMessageThree.Name = "WelcomeMessageThree";
			WelcomeMessageThree.Size = new System.Drawing.Size(288, 23);
			WelcomeMessageThree.TabIndex = 3;
			WelcomeMessageThree.Text = "To continue, click Next.";

			this.Controls.Add(WelcomeMessageThree);
			this.Controls.Add(WelcomeMessageTwo);
			this.Controls.Add(WelcomeMessageOne);
			this.Name = "WelcomePage";
			this.Size = new System.Drawing.Size(496, 320);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomePage_SetActive);

			this.Controls.SetChildIndex(this.WelcomeMessageOne, 0);
			this.Controls.SetChildIndex(this.WelcomeMessageTwo, 0);
			this.Controls.SetChildIndex(this.WelcomeMessageThree, 0);
			this.Controls.SetChildIndex(this.wizardSidebar1, 0);

			this.ResumeLayout(false);


		}
		#endregion


		private void WelcomePage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SetWizardButtons( WizardButtons.Next | WizardButtons.Cancel);

		}	

	}
}
