/*
 * Binds an Int64 start time, an Int64 end time and a String session ID to the statement from
 * NavigateCondition, all three created in AllocateSolution through CloseDialog.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class SymbolEditor : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		private SqliteParameter variableHeader;

		#endregion

		#region Constructors

		public SymbolEditor()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter StartTime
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

		public SqliteParameter EndTime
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

		public SqliteParameter SessionID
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
			this.StartTime = this.CloseDialog(StubToken.NavigateCondition(35026), DbType.Int64);
			this.EndTime   = this.CloseDialog(StubToken.NavigateCondition(35047), DbType.Int64);
			// The session is bound as String under key 16187, as in DriveFactory, not as the Int64
			// SessionDbID under 15931 that the other time-range statements use.
			this.SessionID = this.CloseDialog(StubToken.NavigateCondition(16187), DbType.String);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(42690);
			}
		}

		#endregion
	}
}
