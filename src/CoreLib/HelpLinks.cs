/*
 * Holds twelve read-only strings, Article1 through Article12. Each is resolved by
 * StubToken.NavigateCondition from a fixed numeric key when the class is first initialized, so
 * each lookup runs once and every reader shares the results.
 */
namespace CoreLib
{
	public static class HelpLinks
	{
		public static readonly string Article1 = StubToken.NavigateCondition(77104);
		public static readonly string Article2 = StubToken.NavigateCondition(77159);
		public static readonly string Article3 = StubToken.NavigateCondition(77240);
		public static readonly string Article4 = StubToken.NavigateCondition(77305);
		public static readonly string Article5 = StubToken.NavigateCondition(77378);
		public static readonly string Article6 = StubToken.NavigateCondition(77524);
		public static readonly string Article7 = StubToken.NavigateCondition(77660);
		public static readonly string Article8 = StubToken.NavigateCondition(77725);
		public static readonly string Article9 = StubToken.NavigateCondition(77806);
		public static readonly string Article10 = StubToken.NavigateCondition(77889);
		public static readonly string Article11 = StubToken.NavigateCondition(77968);
		public static readonly string Article12 = StubToken.NavigateCondition(78053);
	}
}
