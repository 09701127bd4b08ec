/*
 * Defines a UI addin that displays a resolver's Name, or an empty string when the resolver is
 * null. Its constructor takes its captions and hint from numbered StubToken lookups, makes it
 * visible and lets the user toggle it.
 */
using Jint.Native;
using Jint.Native.Function;

namespace CoreLib
{
    /// <summary>
    /// Addin that shows the name of a host.
    /// </summary>
    public class AddinFactory : FunctionDesigner
    {
        public const string DnsNameField = "DNSName";

        public AddinFactory()
        {
            Name = StubToken.NavigateCondition(1977);
            Caption = StubToken.NavigateCondition(2339);
            MenuCaption = StubToken.NavigateCondition(70052);
            Hint = StubToken.NavigateCondition(70071);
            CanChangeVisible = true;
            SizeAbility = 1.5f;
            Visible = true;
            AllocateSolution = 175;
        }

        public override string UpdateOutline(RegistryResolver resolver) => resolver != null ? resolver.Name : string.Empty;
    }
}
