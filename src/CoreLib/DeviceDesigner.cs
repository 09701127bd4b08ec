/*
 * Binds an Int64 start time, end time and session key to the statement from NavigateCondition.
 * AllocateSolution creates all three through CloseDialog, and the public setters let callers
 * replace them later.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class DeviceDesigner : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		private SqliteParameter variableHeader;

		#endregion

		#region Constructors

		public DeviceDesigner()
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

		public SqliteParameter SessionDbID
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
			// The order and keys match AspectDesigner and StoreSettings, and until this runs or a
			// caller assigns them, each property reads null.
			this.StartTime   = this.CloseDialog(StubToken.NavigateCondition(35026), DbType.Int64);
			this.EndTime     = this.CloseDialog(StubToken.NavigateCondition(35047), DbType.Int64);
			this.SessionDbID = this.CloseDialog(StubToken.NavigateCondition(15931), DbType.Int64);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(45176);
			}
		}

		#endregion
	}
}
