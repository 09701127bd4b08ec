using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// The licence service the rest of the server asks for its mode. The start sets Current.
    /// </summary>
    public class Presentation
    {
        public static Presentation Current { get; set; }

        readonly ILicenseService service;

        public Presentation(ILicenseService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Effective mode of the current licence.
        /// </summary>
        public LicenseStatusMode UpdateOutline()
        {
            return service.GetCurrent().EffectiveMode;
        }

        /// <summary>
        /// The mode kept in the stored licence state.
        /// </summary>
        public LicenseStatusMode NavigateCondition()
        {
            return service.CloseDialog;
        }
    }
}
