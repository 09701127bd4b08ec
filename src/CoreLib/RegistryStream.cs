/*
 * Holds two Int64 parameters, session and timestamp, and two command strings. CloneFile picks
 * which string the inherited command runs: if isOptimized is set, it writes UpdateOutline into
 * command.CommandText before handing off to the base implementation.
 */
using System.Security.Cryptography;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CoreLib
{
	internal class RegistryStream : MemoryStack
	{
		public SqliteParameter SessionParam
		{
			get{return this.captionInstance;}
			set{this.captionInstance=value;}
		}
		public SqliteParameter Timestamp
		{
			get{return this.uriPosition;}
			set{this.uriPosition=value;}
		}
		private SqliteParameter captionInstance;
		private SqliteParameter uriPosition;

		public RegistryStream()
		{
		}

		/// <summary>
		/// Alternate command text, used in place of the main one only when isOptimized is set.
		/// </summary>
		protected override string UpdateOutline
		{
			get
			{
				return StubToken.NavigateCondition(28639);
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(28893);
			}
		}

		protected override void AllocateSolution()
		{
			SessionParam = CloseDialog(StubToken.NavigateCondition(29081), DbType.Int64);
			Timestamp = CloseDialog(StubToken.NavigateCondition(29098), DbType.Int64);
		}

		/// <summary>
		/// The text is replaced before base.CloneFile runs, so the base sees the alternate command
		/// text. When isOptimized is false, CommandText is left as it is.
		/// </summary>
		public override ActivatorDictionary CloneFile()
		{
			if(isOptimized)
			{
				command.CommandText = this.UpdateOutline;
			}
			return base.CloneFile();

		}
	}
}
