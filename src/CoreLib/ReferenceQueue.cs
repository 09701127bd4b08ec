/*
 * Overrides both command strings and creates four parameters. Three are Int64: session, start and
 * end IDs. LimitParam is Int32. The properties are plain forwarders, so callers set the values on
 * the returned parameter objects.
 */
using System.Security.Cryptography;
using System.Data;
using Microsoft.Data.Sqlite;
using System.Security;
using System.Data.Common;


namespace CoreLib
{
	internal class ReferenceQueue : MemoryStack
	{
		public SqliteParameter SessionParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter StartDbIDParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		public SqliteParameter EndDbIDParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		public SqliteParameter LimitParam
		{
			get{return this.childUserData;}
			set{this.childUserData=value;}
		}
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		private SqliteParameter variableHeader;
		private SqliteParameter childUserData;
		
		public ReferenceQueue()
		{
			
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(29119);
			}
		}

		protected override string UpdateOutline
		{
			get
			{
				return StubToken.NavigateCondition(30179);
			}
		}

		/// <summary>
		/// Session reuses key 29081, like ActionResolver and RegistryStream. Only the limit uses
		/// Int32; the rest use Int64.
		/// </summary>
		protected override void AllocateSolution()
		{
			SessionParam = CloseDialog(StubToken.NavigateCondition(29081), DbType.Int64);
			StartDbIDParam = CloseDialog(StubToken.NavigateCondition(31331), DbType.Int64);
			EndDbIDParam = CloseDialog(StubToken.NavigateCondition(31346), DbType.Int64);
			LimitParam = CloseDialog(StubToken.NavigateCondition(31359), DbType.Int32);
		}
	}
}
