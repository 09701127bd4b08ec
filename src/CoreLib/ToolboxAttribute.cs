/*
 * Binds one Int64 ID parameter to the statement from NavigateCondition, and AllocateSolution
 * creates it through CloseDialog.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class ToolboxAttribute : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		#endregion

		#region Constructors

		public ToolboxAttribute()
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

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(47593);
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// Key 47576 with Int64, unlike the Int32 IDParam under key 16743 in BookmarkSettings
			// and ImageEditor.
			this.IDParam = this.CloseDialog(StubToken.NavigateCondition(47576), DbType.Int64);
		}

		#endregion
	}
}
