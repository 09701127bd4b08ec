/*
 * Carries an Int32 ID parameter and an Int32 route ID parameter for the statement named by
 * NavigateCondition, both created by AllocateSolution through CloseDialog.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class BookmarkSettings : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		#endregion

		#region Constructors

		public BookmarkSettings()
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
				return StubToken.NavigateCondition(37093);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Both are declared Int32, while RouteInsert declares the parameter under the same route
		/// key, 37076, as Int64.
		/// </summary>
		protected override void AllocateSolution()
		{
			this.IDParam      = this.CloseDialog(StubToken.NavigateCondition(16743), DbType.Int32);
			this.RouteIDParam = this.CloseDialog(StubToken.NavigateCondition(37076), DbType.Int32);
		}

		#endregion
	}
}
