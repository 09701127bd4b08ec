/*
 * Saves the current session as a zip archive at sessionFilePath. It first adds a workspace JSON
 * entry built from the squad and workspace info, then one entry per collector session holding the
 * bytes returned by SavePP2. The using block disposes the archive whether the loop finishes or
 * throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace CoreLib
{
	public static class TreeNodeCollection
	{
		public static async Task NavigateCondition(IPingServer server, ISquad trace, JObject workspaceInfo, string sessionFilePath, ILicense license, CancellationToken? cancelToken = null)
		{
			using (ZipFile zipfile = ZipFile.Create(sessionFilePath))
			{
				//Add the trace file
				string workspaceJson = WorkspaceState.Create(trace, workspaceInfo).ToJson();
				TextFileSerializer.AllocateSolution(zipfile, StubToken.NavigateCondition(99152), workspaceJson);

				//Add the packet files
				ICollectorSessionData[] sessions = server.GetCollectorSessionData();
				// With a null token no cancellation is checked; otherwise it is checked before the
				// loop and again before each session.
				cancelToken?.ThrowIfCancellationRequested();
				foreach (var session in sessions){
					cancelToken?.ThrowIfCancellationRequested();
					DateTime dateTime = default(DateTime);
					// dateTime is filled twice: the first value becomes the start time and the
					// second the end time passed to SavePP2.
					DirectoryEventArgs.NavigateCondition(ref dateTime);
					DateTime startTime = dateTime;
					DirectoryEventArgs.NavigateCondition(ref dateTime);
					byte[] pcapFile = await server.SavePP2(session.CollectorID, startTime, dateTime, -1, license);
					TextFileSerializer.AllocateSolution(zipfile, VectorContext.NavigateCondition(session.SessionID, StubToken.NavigateCondition(92514)), pcapFile);
				}
			}
		}
	}

}
