/*
 * Binds an Int64 popularity parameter and an Int64 route ID parameter to the statement from
 * NavigateCondition. Unlike the CoreLib statements, it derives from OptionsManager, and its
 * AllocateSolution calls CloseDialog through that base.
 */
namespace Seldevel.Persistence.Sqlite
{
	using System.Data;
	using CoreLib;
	using Microsoft.Data.Sqlite;

	public class RouteInsert : OptionsManager
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		#endregion

		#region Constructors

		public RouteInsert()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter PopularityParam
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

		public SqliteParameter RouteIDParam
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
				return StubToken.NavigateCondition(36909);
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// Reuses the popularity key 37053 of ImageEditor and the route key 37076 of
			// BookmarkSettings, but declares both Int64 where those declare Int32.
			this.PopularityParam = this.CloseDialog(StubToken.NavigateCondition(37053), DbType.Int64);
			this.RouteIDParam    = this.CloseDialog(StubToken.NavigateCondition(37076), DbType.Int64);
		}

		#endregion
	}
}
