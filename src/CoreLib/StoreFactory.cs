/*
 * Binds an Int64 cloud ID parameter and a String parameter named ExceptionBundleParam to the
 * statement from NavigateCondition, both created in AllocateSolution.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class StoreFactory : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		private SqliteParameter uriPosition;

		#endregion

		#region Constructors

		public StoreFactory()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter CloudIDParam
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

		public SqliteParameter ExceptionBundleParam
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
		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(47682);
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// The keys 47872 and 47889 appear in no other statement shown here, and the second
			// parameter is typed String while the first is Int64.
			this.CloudIDParam        = this.CloseDialog(StubToken.NavigateCondition(47872), DbType.Int64);
			this.ExceptionBundleParam = this.CloseDialog(StubToken.NavigateCondition(47889), DbType.String);
		}

		#endregion
	}
}
