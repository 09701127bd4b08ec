/*
 * A public MemoryStack subclass with one command string and two Int64 parameter slots, IDParam and
 * LastHubSampleSetIDParam. AllocateSolution assigns both through CloseDialog with StubToken keys,
 * and the properties forward to the private fields.
 */
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CoreLib
{
	public class QueueLoader : MemoryStack
	{
		public SqliteParameter IDParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter LastHubSampleSetIDParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		
		public QueueLoader()
		{
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(36620);
			}
		}

		protected override void AllocateSolution()
		{
			IDParam = CloseDialog(StubToken.NavigateCondition(36772), DbType.Int64);
			LastHubSampleSetIDParam = CloseDialog(StubToken.NavigateCondition(36779), DbType.Int64);
		}
	}
}
