/*
 * Mutable message and status pair filled by DSTest's ref ProcessTest.
 */
namespace BradaTro.Web
{
	public class TestResult
	{
		public string message;
		public int responseCode;

		public TestResult(string message, int responseCode)
		{
			this.message = message;
			this.responseCode = responseCode;
		}
	}
}
