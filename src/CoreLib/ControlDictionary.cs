/*
 * Binds an Int64 start time and end time to the statement from NavigateCondition. It also exposes
 * the inherited connection field as BatchBuildServer, so a caller can read or replace it.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class ControlDictionary : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		#endregion

		#region Constructors

		public ControlDictionary()
		{
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// Uses the same keys as the other time-range statements, 35026 for the start and 35047
			// for the end.
			this.StartTime = this.CloseDialog(StubToken.NavigateCondition(35026), DbType.Int64);
			this.EndTime   = this.CloseDialog(StubToken.NavigateCondition(35047), DbType.Int64);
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

		/// <summary>
		/// Reads and writes the inherited connection field directly with no check, so a null
		/// assignment is stored as given.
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
				return StubToken.NavigateCondition(40584);
			}
		}

		#endregion
	}
}
