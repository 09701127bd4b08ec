/*
 * Derives from MemoryStack and supplies two command strings plus five typed SqliteParameter slots.
 * AllocateSolution fills the slots from CloseDialog, each time with a StubToken key and a DbType:
 * three are Int64 and two are Int32. The public properties only forward to the private fields,
 * which hold null until AllocateSolution assigns them. BatchBuildServer lets callers read or
 * replace the inherited connection.
 */
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CoreLib
{
	internal class ActionResolver : MemoryStack
	{
		public SqliteParameter SessionParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter StartTimeParam
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		public SqliteParameter EndTimeParam
		{
			get{return this.variableHeader;}
			set{this.variableHeader=value;}
		}
		public SqliteParameter ExtraSamplesBeforeParam
		{
			get{return this.childUserData;}
			set{this.childUserData=value;}
		}
		public SqliteParameter MaxSamplesToLoad
		{
			get{return this.firstName;}
			set{this.firstName=value;}
		}
		public SqliteConnection BatchBuildServer
		{
			get{return this.connection;}
			set{this.connection=value;}
		}
		/// <summary>
		/// These are zero-based ordinals running from 0 to 3, so FourthColumn is index 3, not 4.
		/// </summary>
		public const int FirstColumn=0;
		public const int SecondColumn=1;
		public const int ThirdColumn=2;
		public const int FourthColumn=3;
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;
		private SqliteParameter variableHeader;
		private SqliteParameter childUserData;
		private SqliteParameter firstName;
		private bool isReady;
		
		public ActionResolver()
		{
		}

		/// <summary>
		/// A second command string, kept apart from NavigateCondition. Both come from StubToken by
		/// integer key.
		/// </summary>
		protected override string UpdateOutline
		{
			get
			{
				return StubToken.NavigateCondition(32102);
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(33610);
			}
		}

		/// <summary>
		/// Each line stores the SqliteParameter that CloseDialog returns for one key and type. Key
		/// 29081 is also the Session key in ReferenceQueue and RegistryStream.
		/// </summary>
		protected override void AllocateSolution()
		{
			SessionParam = CloseDialog(StubToken.NavigateCondition(29081), DbType.Int64);
			StartTimeParam = CloseDialog(StubToken.NavigateCondition(35026), DbType.Int64);
			EndTimeParam = CloseDialog(StubToken.NavigateCondition(35047), DbType.Int64);
			ExtraSamplesBeforeParam = CloseDialog(StubToken.NavigateCondition(35064), DbType.Int32);
			MaxSamplesToLoad = CloseDialog(StubToken.NavigateCondition(35101), DbType.Int32);
		}
	}
}
