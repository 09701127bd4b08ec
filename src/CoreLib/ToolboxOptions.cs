/*
 * Binds one String session parameter and exposes the inherited connection field as
 * BatchBuildServer for reading or replacing.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class ToolboxOptions : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		#endregion

		#region Constructors

		public ToolboxOptions()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter SessionID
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

		/// <summary>
		/// Passes straight through to the inherited connection field, and null is stored without a
		/// check.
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

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// Same key, 16187, and String type as the session parameter in DriveFactory and
			// TextFileConverter.
			this.SessionID = this.CloseDialog(StubToken.NavigateCondition(16187), DbType.String);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(41912);
			}
		}

		#endregion
	}
}
