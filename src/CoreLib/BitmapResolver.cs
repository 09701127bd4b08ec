/*
 * A public MemoryStack subclass that overrides only NavigateCondition, not UpdateOutline. It holds
 * six parameter slots: IDParam and HostIDParam are Int32, IP, DNS and Description are String, and
 * UpdateNumber is Int64. AllocateSolution fills every slot through CloseDialog.
 */
using System.Data.Common;
using System;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CoreLib
{
	public class BitmapResolver : MemoryStack
	{
		public SqliteParameter IDParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter IPParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		public SqliteParameter DNSParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		public SqliteParameter DescriptionParam
		{
			get{return this.childUserData;}
			set{this.childUserData=value;}
		}
		public SqliteParameter HostIDParam
		{
			get{return this.firstName;}
			set{this.firstName=value;}
		}
		public SqliteParameter UpdateNumber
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

		public BitmapResolver()
		{
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(36276);
			}
		}

		/// <summary>
		/// The keys for IP, DNS, Description and HostID match the ones HostInsert uses. The keys
		/// and types match those, except that IDParam is extra here.
		/// </summary>
		protected override void AllocateSolution()
		{
			IDParam = CloseDialog(StubToken.NavigateCondition(16743), DbType.Int32);
			IPParam = CloseDialog(StubToken.NavigateCondition(36235), DbType.String);
			DNSParam = CloseDialog(StubToken.NavigateCondition(36242), DbType.String);
			DescriptionParam = CloseDialog(StubToken.NavigateCondition(36251), DbType.String);
			HostIDParam = CloseDialog(StubToken.NavigateCondition(17188), DbType.Int32);
			UpdateNumber = CloseDialog(StubToken.NavigateCondition(35464), DbType.Int64);
		}
	}
}
