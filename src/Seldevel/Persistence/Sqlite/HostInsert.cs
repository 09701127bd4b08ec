/*
 * A public OptionsManager subclass that creates five parameters: IP, DNS and Description as
 * String, HostID as Int32 and UpdateNumber as Int64. The keys and types match BitmapResolver's
 * slots of the same name. Its results come from the inherited run methods, which check
 * ExtractTemplate first.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using System.Data;
using System;
using System.Security.Cryptography;


namespace Seldevel.Persistence.Sqlite
{
	public class HostInsert : CoreLib.OptionsManager
	{
		public SqliteParameter IPParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter DNSParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		public SqliteParameter DescriptionParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		public SqliteParameter HostIDParam
		{
			get{return this.childUserData;}
			set{this.childUserData=value;}
		}
		public SqliteParameter UpdateNumber
		{
			get{return this.firstName;}
			set{this.firstName=value;}
		}
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		private SqliteParameter variableHeader;
		private SqliteParameter childUserData;
		private SqliteParameter firstName;

		public HostInsert()
		{
			
		}

		protected override string NavigateCondition
		{
			get
			{
				return CoreLib.StubToken.NavigateCondition(35973);
			}
		}

		/// <summary>
		/// Key 17188 maps to HostIDParam as Int32 here, and it does so in BitmapResolver as well.
		/// </summary>
		protected override void AllocateSolution()
		{
			IPParam = CloseDialog(CoreLib.StubToken.NavigateCondition(36235), DbType.String);
			DNSParam = CloseDialog(CoreLib.StubToken.NavigateCondition(36242), DbType.String);
			DescriptionParam = CloseDialog(CoreLib.StubToken.NavigateCondition(36251), DbType.String);
			HostIDParam = CloseDialog(CoreLib.StubToken.NavigateCondition(17188), DbType.Int32);
			UpdateNumber = CloseDialog(CoreLib.StubToken.NavigateCondition(35464), DbType.Int64);
		}
	}
}
