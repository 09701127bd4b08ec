/*
 * Binds an Int64 session key, start time and end time to the statement from NavigateCondition.
 * AllocateSolution creates them through CloseDialog, and each property can also be set by a
 * caller.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class PluginManager : MemoryStack
	{
		#region Fields

		/// <summary>
		/// Here the first field backs SessionDbID and the other two back the times, unlike siblings
		/// where the first field backs StartTime.
		/// </summary>
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		private SqliteParameter variableHeader;

		#endregion

		#region Constructors

		public PluginManager()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter SessionDbID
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

		public SqliteParameter StartTime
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

		public SqliteParameter EndTime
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

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// Creates SessionDbID first, then StartTime and EndTime, using the same keys and Int64
			// type as the sibling time-range statements.
			this.SessionDbID = this.CloseDialog(StubToken.NavigateCondition(15931), DbType.Int64);
			this.StartTime   = this.CloseDialog(StubToken.NavigateCondition(35026), DbType.Int64);
			this.EndTime     = this.CloseDialog(StubToken.NavigateCondition(35047), DbType.Int64);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(46237);
			}
		}

		#endregion
	}
}
