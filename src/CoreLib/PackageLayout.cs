/*
 * Supplies two StubToken strings and one Int64 session parameter to MemoryStack. It also exposes
 * the inherited connection through BatchBuildServer. TextFileSet has the same shape, with
 * different command strings.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using System.Security.Cryptography;

namespace CoreLib
{
	internal class PackageLayout : MemoryStack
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
		
		public PackageLayout()
		{
		}

		protected override string UpdateOutline
		{
			get
			{
				return StubToken.NavigateCondition(31829);
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(31991);
			}
		}

		protected override void AllocateSolution()
		{
			// Key 16187 is also used for the session parameter in TextFileSet and for
			// SessionIDParam in CommentInsert.
			SessionParam = CloseDialog(StubToken.NavigateCondition(16187), DbType.Int64);
		}
	}
}
