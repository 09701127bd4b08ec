/*
 * An OptionsManager subclass, so it runs through IncreaseTextFile or InsertToolbar. Both throw
 * when ExtractTemplate returns less than 1. AllocateSolution creates five parameters: session and
 * CommentID, plus the same Contents, Date and UpdateNumber used in ViewConverter, each with the
 * same key and type.
 */
using CoreLib;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using System.Data;
using System;
using System.Security.Cryptography;


namespace Seldevel.Persistence.Sqlite
{
	internal class CommentInsert : CoreLib.OptionsManager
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
		public SqliteParameter SessionIDParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		public SqliteParameter ContentsParam
		{
			get{return this.childUserData;}
			set{this.childUserData=value;}
		}
		public SqliteParameter DateParam
		{
			get{return this.firstName;}
			set{this.firstName=value;}
		}
		public SqliteParameter UpdateNumberParam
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
		
		public CommentInsert()
		{
			
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(35695);
			}
		}

		/// <summary>
		/// The calls run in a different order from the property declarations. The session comes
		/// first, and it uses key 16187, the same session key as PackageLayout and TextFileSet.
		/// </summary>
		protected override void AllocateSolution()
		{
			SessionIDParam = CloseDialog(StubToken.NavigateCondition(16187), DbType.Int64);
			ContentsParam = CloseDialog(StubToken.NavigateCondition(35445), DbType.String);
			DateParam = CloseDialog(StubToken.NavigateCondition(35508), DbType.Int64);
			CommentIDParam = CloseDialog(StubToken.NavigateCondition(35424), DbType.Int64);
			UpdateNumberParam = CloseDialog(StubToken.NavigateCondition(35464), DbType.Int64);
		}
	}
}
