/*
 * Six parameter slots for one command, filled by AllocateSolution. ID and Deleted are Int32,
 * Contents is String, and CommentID, UpdateNumber and Date are Int64. Several keys (35424, 35445,
 * 35464, 35508) are the same ones CommentInsert and PageSerializer use for the fields of the same
 * name.
 */
using System;
using System.Data.Common;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using System.Data;


namespace CoreLib
{
	internal class ViewConverter : MemoryStack
	{
		public SqliteParameter IDParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter CommentIDParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		public SqliteParameter ContentsParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		public SqliteParameter UpdateNumberParam
		{
			get{return this.childUserData;}
			set{this.childUserData=value;}
		}
		public SqliteParameter DeletedParam
		{
			get{return this.firstName;}
			set{this.firstName=value;}
		}
		public SqliteParameter DateParam
		{
			get{return this.syncObjectList;}
			set{this.syncObjectList=value;}
		}
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		private SqliteParameter variableHeader;
		private SqliteParameter childUserData;
		private SqliteParameter firstName;
		private SqliteParameter syncObjectList;

		public ViewConverter()
		{
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(35136);
			}
		}

		protected override void AllocateSolution()
		{
			// The assignment order matches the property order. The DbType for each slot comes from
			// the second argument, not from the key.
			IDParam = CloseDialog(StubToken.NavigateCondition(16743), DbType.Int32);
			CommentIDParam = CloseDialog(StubToken.NavigateCondition(35424), DbType.Int64);
			ContentsParam = CloseDialog(StubToken.NavigateCondition(35445), DbType.String);
			UpdateNumberParam = CloseDialog(StubToken.NavigateCondition(35464), DbType.Int64);
			DeletedParam = CloseDialog(StubToken.NavigateCondition(35491), DbType.Int32);
			DateParam = CloseDialog(StubToken.NavigateCondition(35508), DbType.Int64);
		}
	}
}
