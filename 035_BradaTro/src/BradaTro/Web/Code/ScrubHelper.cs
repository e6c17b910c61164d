/*
 * Runs a COM HTML scrubber over a stream and writes the result to another stream. The constructor
 * picks a scrubber XML settings file by mode from a settings folder under the web application
 * root, then configures the scrubber with it. If configuring fails, the scrubber is released, so
 * later ScrubStream calls just return false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using LANDETRO.Utils;
using System.Configuration;
using System.Runtime.InteropServices;
using BradaTro.Utilities;
using System.Web;

namespace BradaTro.Web.Code {
	public class ScrubHelper : IDisposable {

		#region data members
		private const string _cat = "WebScrubber";
		private CHTMLScrubberClass scrubber;
		#endregion

		#region constructors
		public ScrubHelper():this(ScrubberMode.Normal) {
		}
		public ScrubHelper(ScrubberMode mode) {
			try {
				// Build valid paths to the appropriate files
				string physicalDir = HttpContext.Current.Request.PhysicalApplicationPath;
				// Needs a live HttpContext, and the SettingsDir app setting is taken as relative
				// to the application root.
				string settingsDir = Path.Combine(physicalDir, ConfigurationManager.AppSettings["SettingsDir"]);
				string registryPath = Path.Combine(settingsDir, "registrykey_web.ini");
				// A mode not matched below leaves this empty, so Config receives an empty path.
				string serviceFile = "";
				switch(mode) {
					case ScrubberMode.Normal:
						serviceFile = Path.Combine(settingsDir, "scrubber.xml");
						break;
					case ScrubberMode.Print:
						serviceFile = Path.Combine(settingsDir, "scrubber_print.xml");
						break;
					case ScrubberMode.NoImages:
						serviceFile = Path.Combine(settingsDir, "scrubber_noimages.xml");
						break;
				}
				Trace.WriteLine("Configuring scrubber from: " + serviceFile + " and: " + registryPath, _cat);

				// Configure the scrubber
				scrubber = new CHTMLScrubberClass();
				scrubber.Config(serviceFile, registryPath);
			} catch (COMException e) {
				Trace.WriteLine("Error: Error configuring scrubber: " + e.Message, _cat);
				// Clears scrubber so ScrubStream reports failure instead of using a
				// half-configured object.
				Dispose();
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Returns whether scrubbing ran without error; result is true only when ScrubSpec returned
		/// nonzero, e.g. a COM or IO error gives false and false.
		/// </summary>
		public bool ScrubStream(Stream inStream, Stream outStream, out bool result) {
			result = false;
			if(scrubber == null) return false;
			try {
				Trace.WriteLine("Scrubbing...", _cat);
				IStream instream = new ManagedIStream(inStream);
				IStream outstream = new ManagedIStream(outStream);
				int scrubRes = scrubber.ScrubSpec(instream, outstream, string.Empty);
				Trace.WriteLine("OK, scrubbed: " + scrubRes, _cat);
				result = scrubRes != 0;
				return true;
			} catch(COMException e) {
				Trace.WriteLine("Error: COM error: " + e.Message, _cat);
				return false;
			}catch(IOException e) {
				Trace.WriteLine("Error: IO error: " + e.Message, _cat);
				return false;
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Release all resources
		/// </summary>
		public void Dispose() {
			if(scrubber!=null) {
				// Releases repeatedly until the wrapper's reference count reaches zero, freeing
				// the COM object even if it was referenced more than once.
				while(Marshal.IsComObject(scrubber) && Marshal.ReleaseComObject(scrubber)>0) {}
				scrubber = null;
			}
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~ScrubHelper() {
			Dispose();
		}
		#endregion
	}
}
