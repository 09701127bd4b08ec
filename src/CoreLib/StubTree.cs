using Newtonsoft.Json.Linq;
using NGraphics;
using System;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// Helper methods for querying the mode and state of a license.
    /// </summary>
    public static class StubTree
    {
        /// <summary>
        /// Determines whether the license mode is the free mode.
        /// </summary>
        /// <param name="rhs">The RHS.</param>
        /// <returns><c>true</c> if the specified mode is the free mode; otherwise, <c>false</c>.</returns>
        public static Boolean NavigateCondition(this LicenseStatusMode rhs)
        {
            // Equality test only. Any mode other than Free, including Standard and Professional,
            // gives false.
            return rhs == LicenseStatusMode.Free;
        }

        /// <summary>
        /// Overload for a deferred mode source. The delegate is invoked once on each call, so a
        /// delegate that reads live state reflects the mode at the moment of the check.
        /// </summary>
        public static Boolean NavigateCondition(this Func<LicenseStatusMode> rhs)
        {
            // A null delegate throws NullReferenceException here.
            return rhs() == LicenseStatusMode.Free;
        }

        /// <summary>
        /// Determines whether the license is in free mode.
        /// </summary>
        /// <param name="NavigateCondition">The license.</param>
        /// <returns><c>true</c> if the license is in free mode; otherwise, <c>false</c>.</returns>
        public static Boolean NavigateCondition(ILicense NavigateCondition)
        {
            // Tests EffectiveMode, not EntitledMode. A license entitled to more than Free but
            // currently running as Free still counts as free here.
            return NavigateCondition.EffectiveMode == LicenseStatusMode.Free ;
        }

        /// <summary>
        /// Determines whether <paramref name="OutlineInstance"/> this instance is Professional.
        /// </summary>
        /// <param name="OutlineInstance">The outline instance.</param>
        /// <returns><c>true</c> if the specified outline instance is Professional; otherwise, <c>false</c>.</returns>
        public static Boolean UpdateOutline(ILicense OutlineInstance)
        {
            // Compares EffectiveMode only. AllowedModes and maintenance state play no part in this
            // check.
            return OutlineInstance.EffectiveMode == LicenseStatusMode.Professional;
        }

        /// <summary>
        /// Determines whether <paramref name="OutlineInstance"/> this instance is Standard.
        /// </summary>
        /// <param name="OutlineInstance">The outline instance.</param>
        /// <returns><c>true</c> if the specified outline instance is Standard; otherwise, <c>false</c>.</returns>
        public static Boolean AllocateSolution(ILicense OutlineInstance)
        {
            // Compares EffectiveMode only. A Professional license is not Standard for this check.
            return OutlineInstance.EffectiveMode == LicenseStatusMode.Standard;
        }

        /// <summary>
        /// Determines whether cloud connect is available -- only Standard and Professional licenses
        /// with active maintenance qualify.
        /// </summary>
        /// <param name="OutlineInstance">The outline instance.</param>
        /// <returns><c>true</c> if ... otherwise, <c>false</c>.</returns>
        public static Boolean RegisterPackage(ILicense OutlineInstance)
        {
            // Both tier and maintenance must hold. A Free license never qualifies, even with
            // active maintenance or a subscription.
            if (OutlineInstance.IsProMode() || OutlineInstance.IsStdMode())
                return OutlineInstance.IsMaintenanceActive();

            return false;
        }

        /// <summary>
        /// Determines whether this instance is maintenance active.
        /// </summary>
        /// <param name="OutlineInstance">The outline instance.</param>
        /// <returns><c>true</c> if the maintenance is still good or the license is a subscription; otherwise, <c>false</c>.</returns>
        public static Boolean ExtractTemplate(ILicense OutlineInstance)
        {
            // A subscription short-circuits the date test. So a subscription counts as active even
            // after MaintenanceGoodThrough has passed. DateTime.Now is local time, so the
            // good-through date is compared against the local clock.
            return MemoryScope.NavigateCondition(OutlineInstance.MaintenanceGoodThrough, DateTime.Now) || OutlineInstance.IsSubscription;
        }

        /// <summary>
        /// Maps a mode to a product code string. The flag selects an alternate code only for
        /// Standard. Free and Professional return the same code whichever flag is passed.
        /// </summary>
        static String CloneFile(LicenseStatusMode effective, Boolean localeName)
        {
            switch (effective)
            {
                case LicenseStatusMode.Free: return StubToken.NavigateCondition(60210);
                case LicenseStatusMode.Standard: return localeName ? StubToken.NavigateCondition(60243) : StubToken.NavigateCondition(60226);
                case LicenseStatusMode.Professional: return StubToken.NavigateCondition(60219);
            }
            // Reached for any mode value that is not one of the three named cases.
            return StubToken.NavigateCondition(60250);
        }

        /// <summary>
        /// Code for the mode currently in effect, using the default Standard variant.
        /// </summary>
        public static string PrintAddin(this ILicense OutlineInstance)
        {
            return CloneFile(OutlineInstance.EffectiveMode, false);
        }

        /// <summary>
        /// Code for the mode currently in effect, using the alternate Standard variant.
        /// </summary>
        public static string RegisterTextFile(this ILicense OutlineInstance)
        {
            return CloneFile(OutlineInstance.EffectiveMode, true);
        }

        /// <summary>
        /// Same lookup as PrintAddin but driven by EntitledMode. The two differ whenever the
        /// license runs in a mode other than the one it is entitled to.
        /// </summary>
        public static string CleanComponent(this ILicense OutlineInstance)
        {
            return CloneFile(OutlineInstance.EntitledMode, false);
        }

        /// <summary>
        /// EntitledMode with the alternate Standard variant.
        /// </summary>
        public static string CloseDialog(this ILicense OutlineInstance)
        {
            return CloneFile(OutlineInstance.EntitledMode, true);
        }

        public static string EnableDirectory(this ILicense OutlineInstance)
        {
            // Starts from the base address, which is returned unchanged when there is no key code.
            string pathname = CommandTable.uriPosition;

            // Both null and empty key codes skip the key step, so the base address is returned as
            // is.
            if (! String.IsNullOrEmpty(OutlineInstance.LicenseKeyCode))
            {
                // The key code is passed to ProjectResolver together with a fixed token string,
                // and the result replaces the base address.
                pathname = ProjectResolver.NavigateCondition(pathname, StubToken.NavigateCondition(60265), OutlineInstance.LicenseKeyCode);
            }

            return pathname;
        }
    }
}
