/*
 * Binds three Int32 parameters, for route, host and hop, to the statement from NavigateCondition.
 * AllocateSolution creates them in that order through CloseDialog, and each property has a public
 * setter.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class TextFileInvoker : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		private SqliteParameter variableHeader;

		#endregion

		#region Constructors

		public TextFileInvoker()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter RouteParam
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

		public SqliteParameter HostParam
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

		public SqliteParameter HopParam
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

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(37485);
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// All three are Int32. The route key here, 28586, differs from the key 37076 that
			// BookmarkSettings and RouteInsert use for RouteIDParam.
			this.RouteParam = this.CloseDialog(StubToken.NavigateCondition(28586), DbType.Int32);
			this.HostParam  = this.CloseDialog(StubToken.NavigateCondition(37627), DbType.Int32);
			this.HopParam   = this.CloseDialog(StubToken.NavigateCondition(37638), DbType.Int32);
		}

		#endregion
	}
}
