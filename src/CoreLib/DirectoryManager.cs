/*
 * Binds four parameters to the statement from NavigateCondition: Int64 start and end dates, an
 * Int32 host key and an Int64 session key. AllocateSolution creates all four through CloseDialog.
 * BatchBuildServer passes reads and writes straight through to the inherited connection field.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class DirectoryManager : MemoryStack
	{
		#region Fields

		private SqliteParameter   captionInstance;

		private SqliteParameter   uriPosition;

		private SqliteParameter   variableHeader;

		private SqliteParameter   childUserData;

		#endregion

		#region Constructors

		public DirectoryManager()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter StartDateParam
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

		public SqliteParameter EndDataParam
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

		public SqliteParameter HostDbIDParam
		{
			get
			{
				return this.variableHeader;
			}
			set
			{
				this.variableHeader = value;
			}
		}

		public SqliteParameter SessionDbIDParam
		{
			get
			{
				return this.childUserData;
			}
			set
			{
				this.childUserData = value;
			}
		}

		/// <summary>
		/// No check is made, so assigning null stores null in the inherited connection field.
		/// </summary>
		public SqliteConnection BatchBuildServer
		{
			get
			{
				return this.connection;
			}
			set
			{
				this.connection = value;
			}
		}
		
		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(37647);
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// HostDbIDParam is the only Int32 of the four. The date parameters use keys 40527 and
			// 40548, not the 35026 and 35047 of the StartTime and EndTime siblings.
			this.StartDateParam   = this.CloseDialog(StubToken.NavigateCondition(40527), DbType.Int64);
			this.EndDataParam     = this.CloseDialog(StubToken.NavigateCondition(40548), DbType.Int64);
			this.HostDbIDParam    = this.CloseDialog(StubToken.NavigateCondition(40565), DbType.Int32);
			this.SessionDbIDParam = this.CloseDialog(StubToken.NavigateCondition(15931), DbType.Int64);
		}

		#endregion
	}
}
