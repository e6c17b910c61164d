#region

using System.Resources;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using Wizard.UI;

#endregion

namespace ProductSpecific
{
	/// <summary>
	/// This class manages the questions for the application.
	/// Have the class here which returns these pages as an
	/// IList and also has other public functions which are
	/// handy in the interface to display the various layout flavors in
	/// which this wizard will be rendered.
	/// Here we have tried to create a version of the wizard that will ONLY
	/// have 2 pages.
	/// </summary>
	public class QuestionsManager
	{
		Troubleshooter.GlobalData
			LocalWizardGlobalData; // This is where we are going to store the local copy of our wizard global data.
		private IList _QuestionPages = new ArrayList();
		private Assembly QuestionsAsm;
		private ResourceManager QuestionsMngr;

		/// <summary>
		/// This is the constructor of the QuestionsManager class which is
		/// responsible for maintaing the questions for the application.
		/// It also decides which pages should be displayed in the wizard.
		/// </summary>
		public QuestionsManager(
			ref Troubleshooter.GlobalData WizardGlobalData
			)
		{
			// First set the local copy of WizardGlobalData
			LocalWizardGlobalData = WizardGlobalData;

			// Get the resource manager
			QuestionsAsm = Assembly.GetExecutingAssembly();
			// The resource base name must match the embedded resource in this assembly, or every
			// GetString call below fails at runtime.
			QuestionsMngr = new ResourceManager(
				"ProductSpecific.resources", QuestionsAsm);

			// Product welcome message and product upload note.
			LocalWizardGlobalData.ProductSpecificWelcomeMessage =
				QuestionsMngr.GetString("Product Specific Welcome Note");
			// These notes are written into the shared global data before the pages are built, so
			// later screens can read them from there.
			LocalWizardGlobalData.ProductSpecificUploadNotes =
				QuestionsMngr.GetString("Product Specific Upload Note");

			//
			// Create each of the pages and then have them in the arraylist.
			//
			_QuestionPages.Add(new PageOne(ref WizardGlobalData, ref QuestionsMngr));
			// The pages are shown in the order they are added. Both pages receive the same
			// GlobalData and resource manager instances.
			_QuestionPages.Add(new PageTwo(ref WizardGlobalData, ref QuestionsMngr));
		}

		/// <summary>
		/// This is the get property for getting the Page Collection
		/// inside of the Question Manager object.
		/// </summary>
		public IList QuestionPages
		{
			get
			{
				return _QuestionPages;
			}
		}

		/// <summary>
		/// This function reads in the corresponding product key
		/// for this assembly and registers the same with the global
		/// data variable.
		/// </summary>
		public static void GetProductKey(
			ref Troubleshooter.GlobalData WizardGlobalData
			)
		{
			// First set the local copy of WizardGlobalData
			Troubleshooter.GlobalData LocalWizardGlobalData = WizardGlobalData;

			// Get the resource manager
			Assembly QuestionsAsm = Assembly.GetExecutingAssembly();
			// This creates a separate resource manager because the method is static and cannot use
			// the instance field. It reads from the same resource base name.
			ResourceManager QuestionsMngr = new ResourceManager(
				"ProductSpecific.resources", QuestionsAsm);

			// Product Key
			LocalWizardGlobalData.ProductRegKey =
				QuestionsMngr.GetString("ProductRegKey");
		}
	}
}
