/*
 * Plain data holders for a workspace import. PartitionDictionary gathers the squad, the workspace
 * state and the legacy import result. PackageResolver pairs an import operation with a lazily
 * started task that yields such a PartitionDictionary. Neither type does any work itself.
 */
using System;
using System.Threading.Tasks;

using Seldevel.ViewModel;
using Seldevel.Persistence;

namespace CoreLib
{
	public class PartitionDictionary
	{
		private ISquad newSquad;
		private WorkspaceState workspaceState;
		private DirectorySet legacyWorkspaceResult;

		public ISquad NewSquad
		{
			get => newSquad;
			set => newSquad = value;
		}

		public WorkspaceState WorkspaceState
		{
			get => workspaceState;
			set => workspaceState = value;
		}

		public DirectorySet LegacyWorkspaceResult
		{
			get => legacyWorkspaceResult;
			set => legacyWorkspaceResult = value;
		}
	}

	public class PackageResolver
	{
		private Domain importOperation;
		private System.Lazy<System.Threading.Tasks.Task<PartitionDictionary>> importTask;
		public Domain ImportOperation
		{
			get => importOperation;
			set => importOperation = value;
		}
		public System.Lazy<System.Threading.Tasks.Task<PartitionDictionary>> ImportTask
		{
			get => importTask;
			set => importTask = value;
		}
	}
}
