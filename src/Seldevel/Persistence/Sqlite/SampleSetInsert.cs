/*
 * A public OptionsManager subclass with three parameters: RouteParam (Int32), DateTimeParam
 * (Int64) and LatenciesParam (Binary). It is run through the inherited methods, which throw when
 * ExtractTemplate returns below 1.
 */
using System.Security.Cryptography;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;


namespace Seldevel.Persistence.Sqlite
{
	public class SampleSetInsert : CoreLib.OptionsManager
	{
		public SqliteParameter RouteParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter DateTimeParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		public SqliteParameter LatenciesParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		private SqliteParameter variableHeader;

		public SampleSetInsert()
		{
		}

		protected override string NavigateCondition
		{
			get
			{
				return CoreLib.StubToken.NavigateCondition(28404);
			}
		}

		protected override void AllocateSolution()
		{
			RouteParam = CloseDialog(CoreLib.StubToken.NavigateCondition(28586), DbType.Int32);
			DateTimeParam = CloseDialog(CoreLib.StubToken.NavigateCondition(28599), DbType.Int64);
			// This is the only Binary parameter in the shown commands, so callers assign a byte
			// payload here rather than a number or string.
			LatenciesParam = CloseDialog(CoreLib.StubToken.NavigateCondition(28618), DbType.Binary);
		}
	}
}
