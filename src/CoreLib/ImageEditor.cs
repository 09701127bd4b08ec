/*
 * Binds an Int32 ID parameter and an Int32 popularity parameter to the statement from
 * NavigateCondition through AllocateSolution.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class ImageEditor : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		#endregion

		#region Constructors

		public ImageEditor()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter IDParam
		{
			get
			{
				return this.captionInstance;
			}
			set
			{
				this.captionInstance = value;
			}
		}

		public SqliteParameter PopularityParam
		{
			get
			{
				return this.uriPosition;
			}
			set
			{
				this.uriPosition = value;
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(37283);
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// IDParam shares key 16743 and Int32 with BookmarkSettings. PopularityParam shares key
			// 37053 with RouteInsert, which types it Int64.
			this.IDParam         = this.CloseDialog(StubToken.NavigateCondition(16743), DbType.Int32);
			this.PopularityParam = this.CloseDialog(StubToken.NavigateCondition(37053), DbType.Int32);
		}

		#endregion
	}
}
