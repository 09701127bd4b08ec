/*
 * Same layout as PackageLayout: one Int64 session parameter under key 16187, the inherited
 * connection exposed as BatchBuildServer, and two StubToken command strings. The strings use keys
 * 31556 and 31718 instead.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Security.Cryptography;

namespace CoreLib
{
	internal class TextFileSet : MemoryStack
	{
		public SqliteParameter SessionParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		/// <summary>
		/// Gives callers direct access to the base connection connection used to run this command.
		/// </summary>
		public SqliteConnection BatchBuildServer
		{
			get{return this.connection;}
			set{this.connection=value;}
		}
		private SqliteParameter captionInstance;
		
		public TextFileSet()
		{
		}

		protected override string UpdateOutline
		{
			get
			{
				return StubToken.NavigateCondition(31556);
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(31718);
			}
		}

		protected override void AllocateSolution()
		{
			SessionParam = CloseDialog(StubToken.NavigateCondition(16187), DbType.Int64);
		}
	}
}
