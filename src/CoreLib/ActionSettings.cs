namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	/// <summary>
	/// Statement with session and route parameters. Its AllocateSolution adds none, so both
	/// properties stay null until a caller assigns them.
	/// </summary>
	internal class ActionSettings : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		#endregion

		#region Constructors

		public ActionSettings()
		{
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter SessionParam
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

		/// <summary>
		/// Query text is fixed per type and read from StubToken on every access.
		/// </summary>
		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(36818);
			}
		}

		#endregion
	}
}
