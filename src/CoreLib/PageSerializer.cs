/*
 * Holds three parameter slots, filled by AllocateSolution: an Int32 ID and two Int64 values. Its
 * keys 16743, 35424 and 35464 are the same ones ViewConverter uses for the matching slots. The
 * only command string it overrides is NavigateCondition.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using System.Security.Cryptography;

namespace CoreLib
{
	internal class PageSerializer : MemoryStack
	{
		public SqliteParameter IDParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter CommentIDParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		public SqliteParameter UpdateNumberParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		private SqliteParameter variableHeader;

		public PageSerializer()
		{
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(35519);
			}
		}

		protected override void AllocateSolution()
		{
			// The order is ID, then CommentID, then UpdateNumber, with Int32 for the first and
			// Int64 for the other two.
			IDParam = CloseDialog(StubToken.NavigateCondition(16743), DbType.Int32);
			CommentIDParam = CloseDialog(StubToken.NavigateCondition(35424), DbType.Int64);
			UpdateNumberParam = CloseDialog(StubToken.NavigateCondition(35464), DbType.Int64);
		}
	}
}
