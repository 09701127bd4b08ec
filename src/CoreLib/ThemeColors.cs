/*
 * Defines the application's palette as static FileStack values and picks between paired variants
 * for a given MemoryAttribute theme. Every Get* method returns the *Dark field when the theme
 * equals MemoryAttribute.uriPosition and the light field for any other value. Single colours come
 * back as the shared static fields. GetMarkers, GetGraph and GetStatusBackgrounds instead bundle
 * related colours into a new MarkerColors, GraphColors or StatusColors object on each call.
 */
using System.Linq;
using NGraphics;

namespace CoreLib
{
	/// <summary>
	/// Instances carry no state, since every colour and selector is static.
	/// </summary>
	public class ThemeColors
	{


		public ThemeColors()
		{
		}

		#region Flat Colors

		/// <summary>
		/// Static readonly initializers run once, in textual order, when the class is first used.
		/// Colours are built from a string key via Join, from four floats or four bytes via
		/// SelectGroup, or from four floats via HideSymbol.
		/// </summary>
		public static readonly FileStack PrimaryLight = FileStack.Join(StubToken.NavigateCondition(76831), 1);
		public static readonly FileStack PrimaryDark = FileStack.Join(StubToken.NavigateCondition(76844), 1);
		public static readonly FileStack SecondaryLight = FileStack.Join(StubToken.NavigateCondition(76857), 1);
		public static readonly FileStack SecondaryDark = FileStack.Join(StubToken.NavigateCondition(76870), 1);
		public static readonly FileStack TertiaryLight = FileStack.Join(StubToken.NavigateCondition(76883), 1);
		public static readonly FileStack TertiaryDark = FileStack.Join(StubToken.NavigateCondition(76896), 1);
		public static readonly FileStack PrimaryAlternateLight = FileStack.Join(StubToken.NavigateCondition(76909), 1);
		public static readonly FileStack SecondaryAlternateLight = FileStack.Join(StubToken.NavigateCondition(76922), 1);
		public static readonly FileStack FlatColor9 = FileStack.Join(StubToken.NavigateCondition(76935), 1);
		public static readonly FileStack FlatColor10 = FileStack.Join(StubToken.NavigateCondition(76948), 1);
		public static readonly FileStack FlatColor11 = FileStack.Join(StubToken.NavigateCondition(76961), 1);
		public static readonly FileStack PacketLossLight = FileStack.Join(StubToken.NavigateCondition(76974), 1);
		public static readonly FileStack PacketLossDark = FileStack.Join(StubToken.NavigateCondition(76987), 1);
		public static readonly FileStack PacketLossBorderLight = FileStack.Join(StubToken.NavigateCondition(77000), 1);
		public static readonly FileStack PacketLossBorderDark = FileStack.Join(StubToken.NavigateCondition(77013), 1);
		/// <summary>
		/// MarkerCircle has no paired variant; GetMarkers returns it for both themes.
		/// </summary>
		public static readonly FileStack MarkerCircle = FileStack.SelectGroup(1f, 0f, 0f, .8f);
		public static readonly FileStack MarkerCrossLight = FileStack.SelectGroup(0f, 0f, 1f, .8f);
		/// <summary>
		/// The casts to byte select SelectGroup's byte overload rather than the float overload used
		/// just above.
		/// </summary>
		public static readonly FileStack MarkerCrossDark = FileStack.SelectGroup((byte)0, (byte)172, (byte)218, (byte)255);
		public static readonly FileStack MinAndMaxBarLight = FileStack.SelectGroup(.2f, .2f, .2f, .8f);
		public static readonly FileStack MinAndMaxBarDark = FileStack.SelectGroup(.8f, .8f, .8f, .8f);
		public static readonly FileStack FlatColor16 = FileStack.Join(StubToken.NavigateCondition(77026), 1);
		public static readonly FileStack FlatColor17 = FileStack.Join(StubToken.NavigateCondition(77039), 1);
		public static readonly FileStack NearWhite = FileStack.HideSymbol(0f, 0f, .96f, 1f);
		public static readonly FileStack IndicatorLight = FileStack.SelectGroup((byte)28, (byte)58, (byte)14, (byte)180);
		public static readonly FileStack IndicatorDark = FileStack.HideSymbol(0f, 0f, .75f, 1f);
		/// <summary>
		/// Black and White are taken as they are from static FileStack members rather than built
		/// here.
		/// </summary>
		public static readonly FileStack Black = FileStack.NavigateCondition;
		public static readonly FileStack Slate = FileStack.SelectGroup((byte)112, (byte)112, (byte)117, (byte)255);
		public static readonly FileStack StatusLight = FileStack.Join(StubToken.NavigateCondition(77052), 1);
		/// <summary>
		/// StatusDark uses the same HideSymbol arguments as IndicatorDark, so GetStatus and
		/// GetIndicator give equal colours in the uriPosition theme.
		/// </summary>
		public static readonly FileStack StatusDark = FileStack.HideSymbol(0f, 0f, .75f, 1f);
		public static readonly FileStack DarkRed = FileStack.SelectGroup((byte)110, (byte)0, (byte)1, (byte)255);
		public static readonly FileStack ShadeLight = FileStack.HideSymbol(0f, 0f, .03f, .08f);
		public static readonly FileStack ShadeDark = FileStack.HideSymbol(0f, 0f, .03f, .4f);
		public static readonly FileStack StrongShadeLight = FileStack.HideSymbol(0f, 0f, .03f, .21f);
		public static readonly FileStack StrongShadeDark = FileStack.HideSymbol(0f, 0f, .03f, .35f);
		public static readonly FileStack OverlayLight = FileStack.HideSymbol(0f, 0f, .7f, .6f);
		public static readonly FileStack OverlaySoft = FileStack.HideSymbol(0f, 0f, .7f, .35f);
		public static readonly FileStack White = FileStack.RegisterPackage;
		/// <summary>
		/// Binds to the float overload because .6f cannot convert to byte, even though the zeros
		/// are int literals.
		/// </summary>
		public static readonly FileStack OverlayDark = FileStack.SelectGroup(0, 0, 0, .6f);
		public static readonly FileStack StatusTextLight = FileStack.HideSymbol(0f, 0f, .1f, 1f);
		public static readonly FileStack StatusTextDark = FileStack.HideSymbol(0f, 0f, 1f, 1f);
		public static readonly FileStack DarkGray = FileStack.HideSymbol(0f, 0f, .25f, 1f);
		/// <summary>
		/// Neutral1 through Neutral4 all copy DarkGray. They must stay below it, because a static
		/// initializer placed earlier would read DarkGray before it is assigned.
		/// </summary>
		public static readonly FileStack Neutral1 = DarkGray;
		public static readonly FileStack Neutral2 = DarkGray;
		public static readonly FileStack Neutral3 = DarkGray;
		public static readonly FileStack Neutral4 = DarkGray;
		public static readonly FileStack ErrorRed = FileStack.SelectGroup((byte)195, (byte)0, (byte)0, (byte)255);
		/// <summary>
		/// AlertRed is built from the same byte arguments as ErrorRed.
		/// </summary>
		public static readonly FileStack AlertRed = FileStack.SelectGroup((byte)195, (byte)0, (byte)0, (byte)255);
		public static readonly FileStack MediumDarkGray = FileStack.HideSymbol(0f, 0f, .35f, 1f);
		public static readonly FileStack MediumLightGray = FileStack.HideSymbol(0f, 0f, .65f, 1f);
		/// <summary>
		/// FaintAccent is the only Join call here whose second argument is not 1.
		/// </summary>
		public static readonly FileStack FaintAccent = FileStack.Join(StubToken.NavigateCondition(1929), .3f);
		public static readonly FileStack MutedAccent = FileStack.Join(StubToken.NavigateCondition(77065), 1f);
		public static readonly FileStack HoverLight = FileStack.HideSymbol(0f, 0f, .1f, .08f);
		public static readonly FileStack HoverDark = FileStack.HideSymbol(0f, 0f, .9f, .16f);
		public static readonly FileStack GraphLineLight = FileStack.Join(StubToken.NavigateCondition(77078), 1);
		/// <summary>
		/// GraphLineDark uses the same key, 76883, as TertiaryLight.
		/// </summary>
		public static readonly FileStack GraphLineDark = FileStack.Join(StubToken.NavigateCondition(76883), 1);
		public static readonly FileStack GraphTargetLineLight = FileStack.Join(StubToken.NavigateCondition(77091), 1);
		public static readonly FileStack GraphTargetLineDark = FileStack.SelectGroup((byte)163, (byte)172, (byte)160, (byte)255);
		public static readonly FileStack GraphBackgroundLight = FileStack.SelectGroup(1f, 1f, 1f, .75f);
		public static readonly FileStack GraphBackgroundDark = FileStack.SelectGroup((byte)50, (byte)50, (byte)50, (byte)255);
		public static readonly FileStack ErrorBackgroundLight = FileStack.SelectGroup((byte)254, (byte)210, (byte)206, (byte)255);
		public static readonly FileStack ErrorBackgroundDark = FileStack.SelectGroup((byte)86, (byte)46, (byte)45, (byte)255);
		public static readonly FileStack WarningBackgroundLight = FileStack.SelectGroup((byte)255, (byte)236, (byte)207, (byte)255);
		public static readonly FileStack WarningBackgroundDark = FileStack.SelectGroup((byte)95, (byte)80, (byte)33, (byte)255);
		public static readonly FileStack SuccessBackgroundLight = FileStack.SelectGroup((byte)224, (byte)240, (byte)215, (byte)255);
		public static readonly FileStack SuccessBackgroundDark = FileStack.SelectGroup((byte)46, (byte)77, (byte)41, (byte)255);



		#endregion

		/// <summary>
		/// Holds the marker colours for one theme; GetMarkers fills every property.
		/// </summary>
		public class MarkerColors
		{
			public FileStack Circle { get; set; }
			public FileStack Cross { get; set; }
			public FileStack PacketLoss { get; set; }
			public FileStack PacketLossBorder { get; set; }
			public FileStack MinAndMaxBar { get; set; }
		}

		public class GraphColors
		{
			public FileStack Background { get; set; }
			public FileStack Line { get; set; }
			public FileStack TargetLine { get; set; }
		}

		/// <summary>
		/// Unlike the other bundles, this one exposes public fields rather than properties. Text
		/// holds a status text colour alongside the three backgrounds.
		/// </summary>
		public class StatusColors
		{
			public FileStack Success;
			public FileStack Warning;
			public FileStack Error;
			public FileStack Text;
		}

		/// <summary>
		/// Only uriPosition selects the dark field; every other theme value falls through to the
		/// light one.
		/// </summary>
		public static FileStack GetPrimary(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return PrimaryDark;
			}
			return ThemeColors.PrimaryLight;
		}
		public static FileStack GetSecondary(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return SecondaryDark;
			}
			return SecondaryLight;
		}
		public static FileStack GetTertiary(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return TertiaryDark;
			}
			return TertiaryLight;
		}
		/// <summary>
		/// In the uriPosition theme the alternate is the same PrimaryDark that GetPrimary returns;
		/// only the light side has a distinct alternate.
		/// </summary>
		public static FileStack GetPrimaryAlternate(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return PrimaryDark;
			}
			return PrimaryAlternateLight;
		}
		/// <summary>
		/// Follows the same pattern as GetPrimaryAlternate: the uriPosition theme shares
		/// SecondaryDark, and the light side has its own alternate.
		/// </summary>
		public static FileStack GetSecondaryAlternate(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return SecondaryDark;
			}
			return SecondaryAlternateLight;
		}
		public static MarkerColors GetMarkers(MemoryAttribute theme)
		{
			// Each call builds a new MarkerColors, so a caller that reassigns a property changes
			// only its own object and leaves the static fields untouched.
			return new MarkerColors
			{
				Circle = MarkerCircle,
				Cross = theme == MemoryAttribute.uriPosition ? MarkerCrossDark : MarkerCrossLight,
				PacketLoss = theme == MemoryAttribute.uriPosition ? PacketLossDark : PacketLossLight,
				PacketLossBorder = theme == MemoryAttribute.uriPosition ? PacketLossBorderDark : PacketLossBorderLight,
				MinAndMaxBar = theme == MemoryAttribute.uriPosition ? MinAndMaxBarDark : MinAndMaxBarLight
			};
		}
		public static FileStack GetOverlay(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return OverlayDark;
			}
			return OverlayLight;
		}
		public static FileStack GetIndicator(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return IndicatorDark;
			}
			return IndicatorLight;
		}
		/// <summary>
		/// Returns the single status colour. The success, warning and error backgrounds come
		/// separately from GetStatusBackgrounds.
		/// </summary>
		public static FileStack GetStatus(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return StatusDark;
			}
			return StatusLight;
		}
		public static FileStack GetShade(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return ShadeDark;
			}
			return ShadeLight;
		}
		public static FileStack GetStrongShade(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return StrongShadeDark;
			}
			return StrongShadeLight;
		}
		public static FileStack GetHover(MemoryAttribute theme)
		{
			if (theme == MemoryAttribute.uriPosition)
			{
				return HoverDark;
			}
			return HoverLight;
		}

		public static GraphColors GetGraph(MemoryAttribute theme)
		{
			// Builds a new GraphColors on each call, choosing background, line and target line by
			// the same uriPosition test.
			return new GraphColors
			{
				Background = theme == MemoryAttribute.uriPosition ? GraphBackgroundDark : GraphBackgroundLight,
				Line = theme == MemoryAttribute.uriPosition ? GraphLineDark : GraphLineLight,
				TargetLine = theme == MemoryAttribute.uriPosition ? GraphTargetLineDark : GraphTargetLineLight
			};
		}

		public static StatusColors GetStatusBackgrounds(MemoryAttribute theme)
		{
			// Text is taken from StatusTextDark or StatusTextLight, not from a background field.
			return new StatusColors
			{
				Success = theme == MemoryAttribute.uriPosition ? SuccessBackgroundDark : SuccessBackgroundLight,
				Warning = theme == MemoryAttribute.uriPosition ? WarningBackgroundDark : WarningBackgroundLight,
				Error = theme == MemoryAttribute.uriPosition ? ErrorBackgroundDark : ErrorBackgroundLight,
				Text = theme == MemoryAttribute.uriPosition ? StatusTextDark : StatusTextLight
			};
		}
	}
}
