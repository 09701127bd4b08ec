/*
 * Defines the concrete grid columns over RegistryResolver rows. Each constructor fills in the
 * display metadata, the statistic names and a starting width, and each class decides how a row's
 * cell text is built and how two rows are ordered. ContextCollection's default order uses an
 * integer statistic, and OutlineInvoker's uses a float statistic. OutlineInvoker also picks how
 * many decimals fit the column width by measuring sample text through TextMeasurer and caching the
 * results, and it raises ape when a width change alters that count. Descendants override
 * UpdateOutline and Compare separately, so a column's sort order can rest on different data than
 * its text.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// ホスト情報列を表すクラス。
    /// </summary>
    public class ContextCollection : FunctionDesigner
    {
        public ContextCollection()
        {
            Align = ActivatorSet.variableHeader;
        }
        /// <summary>
        /// Looks up the definition of the first StatsNeeded name in each row's stats, falling back
        /// to DriveResolver.captionInstance when the row or its Stats is null. It then compares the
        /// values read as int?. Nullable.Compare puts a missing value before any number and treats
        /// two missing values as equal.
        /// </summary>
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            var xDef = x?.Stats?.StatDefs.CloneFile(StatsNeeded[0]) ?? DriveResolver.captionInstance;
            var yDef = y?.Stats?.StatDefs.CloneFile(StatsNeeded[0]) ?? DriveResolver.captionInstance;

            return Nullable.Compare(x?.Stats?.GetValue<int?>(xDef, (int?)null), y?.Stats?.GetValue<int?>(yDef, (int?)null));
        }
    }
    /// <summary>
    /// 数値を列幅に合わせた小数桁数で表示する列を表すクラス。
    /// </summary>
    public class OutlineInvoker : FunctionDesigner
    {
        /// <summary>
        /// Lowest decimal count CalculateDecimals steps down to. With the default 0, a column that
        /// cannot fit one decimal ends at 0 without measuring the zero-decimal sample.
        /// </summary>
        public int uriPosition;
        /// <summary>
        /// Set by NavigateCondition when a width change alters the decimal count, and cleared by
        /// each CloneFile call that reaches the formatting step.
        /// </summary>
        public bool ape;
        /// <summary>
        /// Measured sample widths keyed by decimal count. The dictionary is created on first use,
        /// and each count is measured once and then reused by later width checks.
        /// </summary>
        private Dictionary<int, float> _widthCache;
        /// <summary>
        /// Width that _decimals was last computed for. It starts at 0, so the first CloneFile call
        /// with a non-zero width recomputes the decimals.
        /// </summary>
        private float _lastWidth;
        /// <summary>
        /// Largest decimal count, which CalculateDecimals tries first; ToolboxList raises it to 3.
        /// </summary>
        public int captionInstance = 2;
        /// <summary>
        /// Number of integer '9' digits in the measuring sample.
        /// </summary>
        public int variableHeader = 4;
        /// <summary>
        /// Decimal count that CloneFile formats with. It is refreshed only when AllocateSolution
        /// differs from _lastWidth.
        /// </summary>
        private int _decimals = 2;

        public OutlineInvoker()
        {
            Align = ActivatorSet.variableHeader;
        }
        /// <summary>
        /// Runs on every AllocateSolution assignment, including the ones in subclass constructors.
        /// The test runs before allocateSolution takes the new value, so CalculateDecimals measures
        /// against the previous width. For example, in ToolboxList's constructor captionInstance is
        /// already 3 and TextMeasurer is null, so CalculateDecimals returns 3, which differs from
        /// _decimals (2), and ape becomes true. The other subclasses get 2 and leave ape false.
        /// </summary>
        protected override void NavigateCondition(float width)
        {
            if (!ape && allocateSolution != width)
            {
                if (_decimals != CalculateDecimals())
                {
                    ape = true;
                }
            }
            allocateSolution = width;
        }
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            var xDef = x?.Stats?.StatDefs.CloneFile(StatsNeeded[0]) ?? DriveResolver.captionInstance;
            var yDef = y?.Stats?.StatDefs.CloneFile(StatsNeeded[0]) ?? DriveResolver.captionInstance;

            return Nullable.Compare(x?.Stats?.GetValue<float?>(xDef, (float?)null), y?.Stats?.GetValue<float?>(yDef, (float?)null));
        }
        /// <summary>
        /// Counts down from captionInstance until the sample fits AllocateSolution or the count
        /// reaches uriPosition. With the defaults 2 and 4, it first measures "9999" plus the
        /// StubToken string plus "99", and if that is too wide it tries one decimal. If that is
        /// also too wide, decimals drops to 0 and the loop stops without measuring. With no
        /// TextMeasurer the loop never runs, and captionInstance is returned.
        /// </summary>
        private int CalculateDecimals()
        {
            int decimals = captionInstance;
            while (decimals > uriPosition && TextMeasurer != null)
            {
                if (_widthCache == null)
                {
                    _widthCache = new Dictionary<int, float>();
                }
                float width;
                if (!_widthCache.TryGetValue(decimals, out width))
                {
                    string sample = new string('9', variableHeader);
                    if (decimals > 0)
                    {
                        sample = sample + StubToken.NavigateCondition(752) + new string('9', decimals);
                    }
                    width = TextMeasurer.NavigateCondition(this, sample);
                    _widthCache.Add(decimals, width);
                }
                if (width <= AllocateSolution)
                {
                    break;
                }
                decimals--;
            }
            return decimals;
        }
        /// <summary>
        /// NaN gives empty text before any state changes. Otherwise _decimals is recomputed only if
        /// the width changed since the last call, ape is cleared, and the count is inserted into
        /// the format string from StubToken via string.Format.
        /// </summary>
        public string CloneFile(float? value)
        {
            if (value.HasValue && float.IsNaN(value.Value))
            {
                return string.Empty;
            }
            if (_lastWidth != AllocateSolution)
            {
                _lastWidth = AllocateSolution;
                _decimals = CalculateDecimals();
            }
            ape = false;
            return value.Value.ToString(string.Format(StubToken.NavigateCondition(68112), _decimals));
        }
        /// <summary>
        /// A missing host, empty StatsNeeded or absent value gives empty text, so this path hands
        /// CloneFile only values that exist.
        /// </summary>
        public override string UpdateOutline(RegistryResolver host)
        {
            if (host != null && StatsNeeded?.Length > 0)
            {
                var statDef = host.Stats?.StatDefs.CloneFile(StatsNeeded[0]) ?? DriveResolver.captionInstance;
                var value = host.Stats?.GetValue<float?>(statDef, (float?)null);
                if (value.HasValue)
                {
                    return CloneFile(value);
                }
            }
            return "";
        }
    }
    /// <summary>
    /// 途中ロスト数情報を表す列を表すクラス。
    /// </summary>
    public class OutlineDictionary : ContextCollection
    {
        public const string captionInstance = "Err";
        public OutlineDictionary()
        {
            this.Name = StubToken.NavigateCondition(68115);
            this.Caption = StubToken.NavigateCondition(68115);
            this.MenuCaption = StubToken.NavigateCondition(68122);
            this.Hint = StubToken.NavigateCondition(68135);
            this.CanChangeVisible = true;
            this.SizeAbility = 0f;
            this.StatsNeeded = new[] { StubToken.NavigateCondition(68214) };
            this.Visible = false;
            this.AllocateSolution = 45f;
        }

        /// <summary>
        /// Zero lost packets shows as blank rather than "0". The count comes from LostPacketCount,
        /// not from the StatsNeeded statistic.
        /// </summary>
        public override string UpdateOutline(RegistryResolver host)
        {
            if (host != null)
            {
                if (host.LostPacketCount > 0)
                {
                    return host.LostPacketCount.ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// Sorts by LostPacketCount directly, so rows with zero still sort as 0 even though their
        /// cell is blank. A null row sorts first.
        /// </summary>
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            return Nullable.Compare(x?.LostPacketCount, y?.LostPacketCount);
        }
    }
    /// <summary>
    /// 有効Pingパケット数情報を表す列を表すクラス。
    /// </summary>
    public class ControlContext : ContextCollection
    {
        public const string captionInstance = "Count";
        public ControlContext()
        {
            this.Name = StubToken.NavigateCondition(68245);
            this.Caption = StubToken.NavigateCondition(68245);
            this.MenuCaption = StubToken.NavigateCondition(68245);
            this.Hint = StubToken.NavigateCondition(68256);
            this.CanChangeVisible = true;
            this.SizeAbility = 0.0f;
            this.StatsNeeded = new[] { StubToken.NavigateCondition(68367) };
            this.Visible = true;
            this.AllocateSolution = 50f;
        }
        public override string UpdateOutline(RegistryResolver host)
        {
            // The "?? true" makes a null row, a null Host, or a Host whose IsEmpty returns true
            // all give blank text.
            if (host?.Host?.IsEmpty() ?? true)
            { return ""; }

            return host.TotalPacketCount.ToString();

        }
        /// <summary>
        /// Compares TotalPacketCount even for rows whose cell is blank.
        /// </summary>
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {

            return Nullable.Compare(x?.TotalPacketCount, y?.TotalPacketCount);
        }
    }
    /// <summary>
    /// ホスト名・アイコン情報を持つ列を表すクラス。
    /// </summary>
    public class RegistryService : FunctionDesigner
    {
        public const string captionInstance = "ConfigName";
        public RegistryService()
        {
            this.Name = StubToken.NavigateCondition(3524);
            this.Caption = StubToken.NavigateCondition(68400);
            this.MenuCaption = StubToken.NavigateCondition(68400);
            this.Hint = StubToken.NavigateCondition(68415);
            this.CanChangeVisible = true;
            this.SizeAbility = 1.5f;
            this.StatsNeeded = new[] { StubToken.NavigateCondition(3524) };
            this.Visible = true;
            this.AllocateSolution = 120f;
            // Replaces the default combination of GridType flags with the single variableHeader
            // value.
            this.GridType = StreamList.variableHeader;

        }
        /// <summary>
        /// There is no Compare override, so rows sort by ordinal comparison of ConfigName through
        /// FunctionDesigner.Compare, with null names treated as empty.
        /// </summary>
        public override string UpdateOutline(RegistryResolver host)
        {
            if (host == null) return string.Empty;

            return host.ConfigName;
        }
    }
    /// <summary>
    /// 送信元・送信先ホスト名・アイコン情報を持つ列を表すクラス。
    /// </summary>
    public class LineResolver : FunctionDesigner
    {
        public const string captionInstance = "Agent";
        public const string uriPosition = "Local Machine";
        public LineResolver()
        {
            this.Name = StubToken.NavigateCondition(68515);
            this.Caption = StubToken.NavigateCondition(68515);
            this.MenuCaption = StubToken.NavigateCondition(68515);
            this.Hint = StubToken.NavigateCondition(68526);
            this.CanChangeVisible = true;
            this.SizeAbility = 1.5f;
            this.StatsNeeded = new[] { StubToken.NavigateCondition(68647) };
            this.Visible = true;
            this.AllocateSolution = 50f;
            this.GridType = StreamList.variableHeader;
        }
        /// <summary>
        /// A null or empty SentinelName shows the fixed StubToken text instead. Because Compare is
        /// inherited from FunctionDesigner, those rows also sort by that text.
        /// </summary>
        public override string UpdateOutline(RegistryResolver host)
        {
            if (host != null)
            {
                if (string.IsNullOrEmpty(host.SentinelName))
                {
                    return StubToken.NavigateCondition(68488);
                }
                else
                {
                    return host.SentinelName;
                }
            }
            return string.Empty;
        }
    }
    /// <summary>
    /// 平均応答時間情報を表す列を表す抽象クラス。
    /// </summary>
    public class ActivitySite : OutlineInvoker
    {
        /// <summary>
        /// The "new" keyword hides the inherited int captionInstance field for name lookup inside
        /// this class. CalculateDecimals still reads the int field, which keeps its default of 2.
        /// </summary>
        public new const string captionInstance = "Average";
        public ActivitySite()
        {
            Name = StubToken.NavigateCondition(2003);
            Caption = StubToken.NavigateCondition(4015);
            MenuCaption = StubToken.NavigateCondition(68672);
            Hint = StubToken.NavigateCondition(68703);
            CanChangeVisible = true;
            SizeAbility = 0f;
            // Both the cell text and the sort order come from this one statistic through
            // OutlineInvoker.
            StatsNeeded = new[] { StubToken.NavigateCondition(2003) };
            Visible = true;
            AllocateSolution = 45f;
        }
    }
    /// <summary>
    /// 最小応答時間情報を表す列を表す抽象クラス。
    /// </summary>
    public class OutlineLoader : OutlineInvoker
    {
        public new const string captionInstance = "Minimum";
        public OutlineLoader()
        {
            this.Name = StubToken.NavigateCondition(68830);
            this.Caption = StubToken.NavigateCondition(4001);
            this.MenuCaption = StubToken.NavigateCondition(68845);
            this.Hint = StubToken.NavigateCondition(68876);
            this.CanChangeVisible = true;
            this.SizeAbility = 0f;
            this.StatsNeeded = new[] { StubToken.NavigateCondition(68830) };
            this.Visible = true;
            this.AllocateSolution = 45f;
        }
    }
    /// <summary>
    /// 最大応答時間情報を表す列を表す抽象クラス。
    /// </summary>
    public class ConnectionStream : OutlineInvoker
    {
        public new const string captionInstance = "Maximum";
        public ConnectionStream()
        {
            this.Name = StubToken.NavigateCondition(68989);
            this.Caption = StubToken.NavigateCondition(4008);
            this.MenuCaption = StubToken.NavigateCondition(69004);
            this.Hint = StubToken.NavigateCondition(69035);
            this.CanChangeVisible = true;
            this.SizeAbility = 0f;
            this.StatsNeeded = new[] { StubToken.NavigateCondition(68989) };
            // Hidden by default, but still sortable and formatted the same way as the other
            // OutlineInvoker columns.
            this.Visible = false;
            this.AllocateSolution = 45f;
        }
    }
    /// <summary>
    /// 応答時間情報を表す列を表す抽象クラス。
    /// </summary>
    public class ClientSet : OutlineInvoker
    {
        public new const string captionInstance = "Current";
        public ClientSet()
        {
            this.Name = StubToken.NavigateCondition(2018);
            this.Caption = StubToken.NavigateCondition(69148);
            this.MenuCaption = StubToken.NavigateCondition(69155);
            this.Hint = StubToken.NavigateCondition(69186);
            this.CanChangeVisible = true;
            this.SizeAbility = 0f;
            // Compare is inherited, so rows sort by this statistic while the cell shows
            // LastLatency.
            this.StatsNeeded = new[] { StubToken.NavigateCondition(69297) };
            this.Visible = true;
            this.AllocateSolution = 45f;
        }
        public override string UpdateOutline(RegistryResolver host)
        {
            if (host == null) return "";
            // Latency that passes the LatencyValue.IsLost check shows fixed text. A negative latency
            // shows as blank. Every other value is formatted with the width-fitted decimals.
            if (LatencyValue.IsLost(host.LastLatency))
            {
                return StubToken.NavigateCondition(5448);
            }
            else if (host.LastLatency < 0)
            {
                return "";
            }
            // Reached only for latency that is neither lost nor negative, which goes to the shared
            // width-fitted formatter.
            return CloneFile(host.LastLatency);
        }
    }
    public class DirectoryConverter : OutlineInvoker
    {
        public new const string captionInstance = "Jitter";
        public DirectoryConverter()
        {
            Name = StubToken.NavigateCondition(67967);
            Caption = StubToken.NavigateCondition(69320);
            MenuCaption = StubToken.NavigateCondition(67967);
            Hint = StubToken.NavigateCondition(69329);
            CanChangeVisible = true;
            SizeAbility = 0.0f;
            StatsNeeded = new[] { StubToken.NavigateCondition(67967) };
            // Hidden by default. Its text and order both come from its single statistic through
            // OutlineInvoker.
            Visible = false;
            AllocateSolution = 45f;
        }
    }
    /// <summary>
    /// パケットロス率情報を表す列を表す抽象クラス。
    /// </summary>
    public class ToolboxList : OutlineInvoker
    {
        public new const string captionInstance = "PacketLoss";

        public ToolboxList()
        {
            this.Name = StubToken.NavigateCondition(69412);
            this.Caption = StubToken.NavigateCondition(3994);
            this.MenuCaption = StubToken.NavigateCondition(69433);
            this.Hint = StubToken.NavigateCondition(69456);
            this.CanChangeVisible = true;
            this.SizeAbility = 0f;
            // "base." is needed because this class's const captionInstance hides the int field.
            // Setting it to 3 makes CalculateDecimals start from three decimals.
            base.captionInstance = 3;
            this.StatsNeeded = new[]
            {
                StubToken.NavigateCondition(68214),
                StubToken.NavigateCondition(68367),
            };

            this.Visible = true;
            this.AllocateSolution = 45f;
        }
        public override string UpdateOutline(RegistryResolver host)
        {
            // If Stats is null the lifted comparison sees null, and null > 0 is false, so the cell
            // stays blank. Otherwise PacketLoss is shown only when the indexer reports more than
            // zero lost packets.
            if (host != null && host.Stats?.StatDefs.LostPacketCount[host.Stats, 0] > 0)
            {
                return CloneFile(host.PacketLoss);
            }
            return string.Empty;
        }
        /// <summary>
        /// Sorts by PacketLoss even for rows whose cell is blank.
        /// </summary>
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            return Nullable.Compare(x?.PacketLoss, y?.PacketLoss);
        }
    }
    /// <summary>
    /// ルート長を表す列を表す抽象クラス。
    /// </summary>
    public class LineTable : ContextCollection
    {
        public const string captionInstance = "RouteLength";
        public LineTable()
        {
            this.Name = StubToken.NavigateCondition(68072);
            this.Caption = StubToken.NavigateCondition(69547);
            MenuCaption = StubToken.NavigateCondition(69547);
            GridType = StreamList.variableHeader;
            Hint = StubToken.NavigateCondition(69556);
            CanChangeVisible = true;
            SizeAbility = 0;
            StatsNeeded = new[] { StubToken.NavigateCondition(68072) };
            Visible = false;
            AllocateSolution = 40.0f;
        }
        public override string UpdateOutline(RegistryResolver host)
        {
            // The "?." covers the ToString call too, so a null row gives null, which then becomes
            // empty text. Compare is inherited from ContextCollection and reads the first
            // StatsNeeded statistic as an int, not RouteLength.
            return host?.RouteLength.ToString() ?? string.Empty;
        }
    }
    /// <summary>
    /// 宛先アプリケーションまでのホップ数情報を表す列を表す抽象クラス。
    /// </summary>
    public class ViewEventArgs : FunctionDesigner
    {
        public const string captionInstance = "Hop";
        /// <summary>
        /// gridType is tested with == against uriPosition, so only that exact value selects the
        /// first caption, hint, stats and width 55. Any other value, including combined flags,
        /// selects the others and width 60. GridType itself keeps its default.
        /// </summary>
        public ViewEventArgs(StreamList gridType)
        {
            this.Name = StubToken.NavigateCondition(3978);

            this.Caption = gridType == StreamList.uriPosition ? StubToken.NavigateCondition(3978) : StubToken.NavigateCondition(69637);

            this.MenuCaption = gridType == StreamList.uriPosition ? StubToken.NavigateCondition(3978) : StubToken.NavigateCondition(69637);

            this.Hint = gridType == StreamList.uriPosition ?
                StubToken.NavigateCondition(69697)
                : StubToken.NavigateCondition(69650);

            this.CanChangeVisible = false;
            this.SizeAbility = 0;
            this.StatsNeeded = (gridType == StreamList.uriPosition) ?
                    new[] { StubToken.NavigateCondition(2003), StubToken.NavigateCondition(69829) }
                    : new[] { StubToken.NavigateCondition(2003), StubToken.NavigateCondition(69798), StubToken.NavigateCondition(69829) };

            Visible = true;
            AllocateSolution = gridType == StreamList.uriPosition ? 55 : 60;
        }
        public override string UpdateOutline(RegistryResolver host)
        {
            return host?.Hop.ToString() ?? string.Empty;
        }
        /// <summary>
        /// Ignores Hop. It orders by CollectorStatus, then HasTimegraph, then HasAlert, moving to
        /// the next key only on a tie, and Nullable.Compare sorts null rows first.
        /// </summary>
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            // いったんカテゴリで判定
            int category;
            category = Nullable.Compare(x?.CollectorStatus, y?.CollectorStatus);
            if (category == 0)
            {
                category = Nullable.Compare(x?.HasTimegraph, y?.HasTimegraph);
            }
            if (category == 0)
            {
                category = Nullable.Compare(x?.HasAlert, y?.HasAlert);
            }

            return category;
        }
    }
    /// <summary>
    /// IPアドレス情報を表す列を表す抽象クラス。
    /// </summary>
    public class ServerEventArgs : FunctionDesigner
    {
        public const string captionInstance = "IP";
        /// <summary>
        /// StatsNeeded stays null here; the overrides below never read it.
        /// </summary>
        public ServerEventArgs()
        {
            this.Name = StubToken.NavigateCondition(3519);
            this.Caption = StubToken.NavigateCondition(3519);
            this.MenuCaption = StubToken.NavigateCondition(69856);
            this.Hint = StubToken.NavigateCondition(69877);
            this.CanChangeVisible = true;
            this.SizeAbility = 1.0f;
            this.Visible = true;
            this.AllocateSolution = 135f;
        }
        public override string UpdateOutline(RegistryResolver host)
        {
            // A null row yields null rather than empty text.
            return host?.IPString;
        }
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            // Sorts by the numeric IPInt, not by the displayed string.
            return Nullable.Compare(x?.IPInt, y?.IPInt);
        }
    }

    /// <summary>
    /// チャートを表す列を表すクラス。
    /// </summary>
    public class EditorStack : BuilderToken
    {
        public const string captionInstance = "Graph";
        public EditorStack()
        {
            this.Name = StubToken.NavigateCondition(1992);
            this.Caption = StubToken.NavigateCondition(69932);
            this.MenuCaption = StubToken.NavigateCondition(69932);
            this.Hint = StubToken.NavigateCondition(69959);
            this.CanChangeVisible = true;
            this.SizeAbility = 1.5f;
            // These statistics are listed, but UpdateOutline is not overridden, so the cell text
            // is BuilderToken's empty string.
            this.StatsNeeded = new[] {
                StubToken.NavigateCondition(69297), StubToken.NavigateCondition(68830),
                StubToken.NavigateCondition(68989), StubToken.NavigateCondition(2003),
                StubToken.NavigateCondition(68214)
            };
            this.Visible = true;
            this.AllocateSolution = 150f;
        }
        /// <summary>
        /// Every pair compares equal, so sorting on this column imposes no ordering of its own.
        /// </summary>
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            return 0; // 比較しない
        }

    }
}
