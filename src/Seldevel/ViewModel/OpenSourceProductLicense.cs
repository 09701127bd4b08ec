/*
 * License record that TemplateInvoker fills from four lines of a resource text, numbering IDs from
 * one.
 */
namespace Seldevel.ViewModel
{
	public class OpenSourceProductLicense
	{
		public string ID { get; set; }
		public string ProductName { get; set; }
		public string LicenseType { get; set; }
		public string LicenseLink { get; set; }
		public string LicenseContent { get; set; }
	}
}
