/*
 * Binds one String session parameter, SessionID, to the statement given by NavigateCondition, and
 * AllocateSolution creates it through CloseDialog.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class TextFileConverter : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		#endregion

		#region Constructors

		public TextFileConverter()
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

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// Typed String under key 16187, like DriveFactory and ToolboxOptions, not the Int64
			// session key some siblings use.
			this.SessionID = this.CloseDialog(StubToken.NavigateCondition(16187), DbType.String);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(44862);
			}
		}

		#endregion
	}
}
