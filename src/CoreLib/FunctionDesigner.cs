/*
 * Provides the default text column: UpdateOutline reads the host statistic named by the first
 * StatsNeeded entry, or gives empty text without a host or stat names. Compare orders two rows by
 * ordinal comparison of that text, treating null text as empty.
 */
using Seldevel.Model;
using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// 関数の情報を持つ列を表す抽象クラス。
    /// </summary>
    public class FunctionDesigner : BuilderToken
    {
        public FunctionDesigner()
        {
            Align = ActivatorSet.captionInstance;
        }
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            var xText = this.UpdateOutline(x);
            var yText = this.UpdateOutline(y);

            return string.CompareOrdinal(xText ?? string.Empty, yText ?? string.Empty);
        }
        public override string UpdateOutline(RegistryResolver host)
        {
            if (host != null && StatsNeeded?.Length > 0)
            {
                return host.Stats[host.Stats.StatDefs.CloneFile(StatsNeeded[0])]?.ToString() ?? string.Empty;
            }
            return "";
        }
    }
}
