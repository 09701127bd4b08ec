/*
 * Runs several repeating network discovery loops (ARP table reads, reverse name lookups, SSDP,
 * mDNS and a subnet scan) that each merge the hosts they find into a shared WindowSerializer keyed
 * by IP address. Each loop registers a callback on the cancellation token that cancels a
 * TaskCompletionSource, then races every OutputAvailableAsync of its buffer against that task, so
 * cancellation returns at once even while the buffer is idle. A loop drains its buffer until the
 * buffer completes, waits one second and starts a new pass. Each registry update passes a factory
 * for a new GroupToken and an update callback that merges into an existing one and returns whether
 * anything changed. UpdateOutline loads a MAC vendor matcher once per process; until it finishes,
 * ARP entries get their vendor from an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MacAddressVendorLookup;
using SsdpRadar;
using Utils;
using Zeroconf;

namespace CoreLib
{
	public class ConnectionTree
	{
		// Fields

		private static readonly IPAddress EmptyIP = IPAddress.Parse( "0.0.0.0" );
		/// <summary>
		/// Together with EmptyIP, marks ARP entries that RegisterPackage skips instead of
		/// registering.
		/// </summary>
		private static readonly IPAddress BroadcastIP = IPAddress.Parse( "255.255.255.255" );
		/// <summary>
		/// Static, so all instances share one vendor database load; it stays null until the first
		/// UpdateOutline call creates it.
		/// </summary>
		private static TaskCompletionSource<AddressMatcher> MacAddressMatcherTask;
		/// <summary>
		/// Per-instance copy of the shared matcher; null until UpdateOutline has finished, and
		/// RegisterPackage checks for that null before looking up a vendor.
		/// </summary>
		private AddressMatcher macAddressMatcher;

		// Properties

		public Action<Exception> ErrorHandler;
		/// <summary>
		/// Factories invoked by the loops: the subnet scan hands this one on, RegisterPackage calls
		/// the converter factory once per pass, and ExtractTemplate calls the dictionary factory
		/// once per run and disposes the result.
		/// </summary>
		private readonly Func<AspectList> createAspectList;
		private readonly Func<ClientConverter> createClientConverter;
		private readonly Func<ClientDictionary> createClientDictionary;

		// Methods

		public ConnectionTree( Func<AspectList> createAspectList, Func<ClientConverter> createClientConverter, Func<ClientDictionary> createClientDictionary )
		{
			this.createAspectList = createAspectList;
			this.createClientConverter = createClientConverter;
			this.createClientDictionary = createClientDictionary;
		}

		/// <summary>
		/// Reading this before the first UpdateOutline call throws a NullReferenceException,
		/// because the static completion source does not exist yet.
		/// </summary>
		public Task<AddressMatcher> NavigateCondition => MacAddressMatcherTask.Task;

		public AddressMatcher MacAddressMatcher { get => macAddressMatcher; set => macAddressMatcher = value; }

		/// <summary>
		/// Declared async void, so callers cannot await or catch it; any exception goes to
		/// ErrorHandler instead.
		/// </summary>
		public async void UpdateOutline()
		{
			try
			{
				// load the vendor database only once
				if ( MacAddressMatcherTask == null )
				{
					// Assigned before the first await, so a later call that arrives while loading
					// is still in progress sees a non-null source and awaits the same result
					// instead of loading again.
					MacAddressMatcherTask = new TaskCompletionSource<AddressMatcher>();
					var reader = new MacVendorBinaryReader();
					var stream = await ManufBinResource.GetStream();
					using ( stream )
					{
						await reader.Init( stream );
						MacAddressMatcherTask.TrySetResult( new AddressMatcher( reader ));
					}
				}

				// Runs on every call, the loading one included, so each instance gets the shared
				// matcher.
				this.MacAddressMatcher = await MacAddressMatcherTask.Task;
			}
			catch ( Exception e )
			{
				this.ErrorHandler?.Invoke( e );
			}
		}

		/// <summary>
		/// Error callback for background tasks; cancellation, disposal and socket exceptions are
		/// expected when a loop stops, so only other exceptions reach ErrorHandler.
		/// </summary>
		private void AllocateSolution( Exception ex)
		{
			// filter
			if ( ex is OperationCanceledException || ex is ObjectDisposedException || ex is SocketException)
				return; // ignore, expected exception

			// report rest
			this.ErrorHandler?.Invoke( ex );
		}

		/// <summary>
		/// Repeatedly reads the ARP table and registers each IP with its MAC address and vendor
		/// name.
		/// </summary>
		public async Task RegisterPackage( WindowSerializer registry, CancellationToken cancellationToken )
		{
			// Completes as cancelled when the token fires, which lets Task.WhenAny below end the
			// wait without polling.
			var cancelled = new TaskCompletionSource<object>();
			CancellationTokenRegistration registration = cancellationToken.Register( () => cancelled.TrySetCanceled() );
			try
			{
				while ( !cancellationToken.IsCancellationRequested )
				{
					// read the ARP table in the background
					var entries = new BufferBlock<StoreDesigner>();
					// The producer enumerates the table on the thread pool and completes the
					// buffer at the end, which ends the inner loop through the break below.
					SolutionEditorBitmapScope.AllocateSolution( Task.Run( () =>
					{
						foreach ( StoreDesigner arpEntry in this.createClientConverter().NavigateCondition() )
							entries.Post( arpEntry );
						entries.Complete();
					}, cancellationToken ), this.AllocateSolution );

					while ( !cancellationToken.IsCancellationRequested )
					{
						Task<bool> available = entries.OutputAvailableAsync();
						if ( await Task.WhenAny( available, cancelled.Task ) == cancelled.Task )
							return;
						// False means the buffer is completed and empty, so the pass ends and a
						// new table read starts after the delay.
						if ( !await available )
							break;

						StoreDesigner entry = await entries.ReceiveAsync();
						if ( entry.IP.Equals( EmptyIP ) || entry.IP.Equals( BroadcastIP ))
							continue;

						// If the matcher is still null or has no entry for the MAC, the helper
						// receives an empty string.
						string vendor = DatabaseScopeBitmapScope.NavigateCondition( this.MacAddressMatcher?.FindInfo( entry.MacAddress )?.Organization ?? string.Empty );
						// A new host is created with the ARP protocol tag, MAC and vendor; for a
						// known host only differing fields are overwritten.
						registry.UpdateOutline( entry.IP, () => new GroupToken( entry.IP )
						{
							RegisterTextFile = new string[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME },
							UpdateOutline = entry.MacAddress,
							RegisterPackage = vendor
						}, existing =>
						{
							bool changed = false;

							// update co-found proto ...
							if ( !existing.RegisterTextFile.Contains( Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME ))
							{
								existing.RegisterTextFile = PaneSettingsBitmapScope.RegisterPackage( existing.RegisterTextFile, Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME );
								changed = true;
							}

							// The null test comes first, so Equals is never called on a missing
							// MAC.
							if ( existing.UpdateOutline == null || !existing.UpdateOutline.Equals( entry.MacAddress ) )
							{
								existing.UpdateOutline = entry.MacAddress;
								changed = true;
							}

							// update vendor name from mac info
							if ( existing.RegisterPackage != vendor )
							{
								// An empty vendor also overwrites a stored one: if the host had
								// vendor text and the matcher is not loaded yet, the field changes
								// to the helper's result for an empty string and changed becomes
								// true.
								existing.RegisterPackage = vendor;
								changed = true;
							}

							return changed;
						}, 0 );
					}

					// Skipped on cancellation, so stopping does not wait an extra second.
					if ( !cancellationToken.IsCancellationRequested )
						await Task.Delay( 1000 );
				}
			}
			finally
			{
				// unregister cancellation callback
				registration.Dispose();
			}
		}

		/// <summary>
		/// Looks up host names for items the registry reports, and writes the first name found back
		/// to the host.
		/// </summary>
		public async Task ExtractTemplate( WindowSerializer registry, CancellationToken cancellationToken )
		{
			var cancelled = new TaskCompletionSource<object>();
			CancellationTokenRegistration registration = cancellationToken.Register( () => cancelled.TrySetCanceled() );
			try
			{
				using ( ClientDictionary resolver = this.createClientDictionary() )
				{
					// Up to 50 lookups run in parallel, and EnsureOrdered false lets fast answers
					// come out before slow ones.
					var lookup = new TransformBlock<GroupToken, Tuple<GroupToken, string>>( ipInfo =>
					{
						// use fastest possible pattern for simple reverse-lookups
						string[] names = resolver.NavigateCondition( ipInfo.IP, false );
						// A null result becomes an empty string, and an empty array gives null
						// from FirstOrDefault; the IsNullOrEmpty test below drops both.
						string hostname = names == null ? String.Empty : names.FirstOrDefault();
						return Tuple.Create( ipInfo, hostname );
					}, new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 50, CancellationToken = cancellationToken, EnsureOrdered = false } );

					// Only changes of type ConfigStack.uriPosition queue a lookup, and nothing
					// more is posted once cancellation is requested.
					ChangeNotificationHandler handler = item =>
					{
						if ( item.Type == ConfigStack.uriPosition && !cancellationToken.IsCancellationRequested )
							lookup.Post( item.Item );
					};
					registry.NavigateCondition += handler;

					while ( !cancellationToken.IsCancellationRequested )
					{
						Task<bool> available = lookup.OutputAvailableAsync();
						if ( await Task.WhenAny( available, cancelled.Task ) == cancelled.Task )
							return;
						// Nothing here completes the block, so this break is reached only when the
						// block ends through its cancellation token or a fault.
						if ( !await available )
							break;

						// Output is known to be available here, so the synchronous Receive does
						// not block.
						Tuple<GroupToken, string> result = lookup.Receive();
						GroupToken host = result.Item1;
						string name = result.Item2;
						if ( !string.IsNullOrEmpty( name ))
						{
							// No factory is given, since lookups are only queued for items that
							// the registry itself reported.
							registry.UpdateOutline( host.IP, null, existing =>
							{
								// Returns false when the name is unchanged, so repeated lookups of
								// the same host do not count as changes.
								if ( existing.IncreaseTextFile != name )
								{
									existing.IncreaseTextFile = name;
									return true;
								}

								return false;
							}, 0 );
						}
					}

					registry.NavigateCondition -= handler;
				}
			}
			finally
			{
				// unregister cancellation callback
				registration.Dispose();
			}
		}

		/// <summary>
		/// Repeatedly streams SSDP devices and registers each remote endpoint with a display name.
		/// </summary>
		public async Task CloneFile( WindowSerializer registry, CancellationToken cancellationToken )
		{
			var cancelled = new TaskCompletionSource<object>();
			CancellationTokenRegistration registration = cancellationToken.Register( () => cancelled.TrySetCanceled() );
			try
			{
				while ( !cancellationToken.IsCancellationRequested )
				{
					BufferBlock<SsdpDevice> devices = FinderService.StreamDevices( 5, TimeSpan.FromMilliseconds( 1000 ), TimeSpan.FromMilliseconds( 6500 ), cancellationToken );

					while ( !cancellationToken.IsCancellationRequested )
					{
						Task<bool> available = devices.OutputAvailableAsync();
						if ( await Task.WhenAny( available, cancelled.Task ) == cancelled.Task )
							return;
						if ( !await available )
							break;

						SsdpDevice device = await devices.ReceiveAsync();
						// Uses the friendly name from the device info, or the Server value when
						// the info or its name is missing.
						string name = device.Info?.FriendlyName ?? device.Server;
						registry.UpdateOutline( device.RemoteEndPoint, () => new GroupToken( device.RemoteEndPoint )
						{
							RegisterTextFile = new string[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME },
							CloseDialog = new string[] { name }
						}, existing =>
						{
							bool changed = false;

							// update co-found proto ...
							if ( !existing.RegisterTextFile.Contains( Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME ) )
							{
								existing.RegisterTextFile = PaneSettingsBitmapScope.RegisterPackage( existing.RegisterTextFile, Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME );
								changed = true;
							}

							// A host without a name list gets a new one; otherwise the name is
							// added only if it is not already there, so repeated announcements do
							// not duplicate it.
							if ( existing.CloseDialog == null )
							{
								existing.CloseDialog = new string[] { name };
								changed = true;
							}
							else if ( !existing.CloseDialog.Contains( name ) )
							{
								existing.CloseDialog = PaneSettingsBitmapScope.RegisterPackage( existing.CloseDialog, name );
								changed = true;
							}

							return changed;
						}, 0 );
					}

					if ( !cancellationToken.IsCancellationRequested )
						await Task.Delay( 1000 );
				}
			}
			finally
			{
				// unregister cancellation callback
				registration.Dispose();
			}
		}

		/// <summary>
		/// Repeatedly browses mDNS domains, resolves them, and registers each resolved host with
		/// its display name.
		/// </summary>
		public async Task PrintAddin( WindowSerializer registry, CancellationToken cancellationToken )
		{
			var cancelled = new TaskCompletionSource<object>();
			CancellationTokenRegistration registration = cancellationToken.Register( () => cancelled.TrySetCanceled() );
			try
			{
				while ( !cancellationToken.IsCancellationRequested )
				{
					try
					{
						var services = new BufferBlock<IZeroconfHost>();
						// The browse is raced against cancellation as well, since it can take up
						// to its timeout before returning.
						Task<ILookup<string, string>> browse = SolutionEditorBitmapScope.AllocateSolution( ZeroconfResolver.BrowseDomainsAsync( TimeSpan.FromMilliseconds( 500 ), 1, 2000, null, cancellationToken ), this.AllocateSolution );
						if ( await Task.WhenAny( browse, cancelled.Task ) == cancelled.Task )
							return;

						var domains = new List<string>();
						ILookup<string, string> found = await browse;
						// A plain Exception does not match the catch clauses below, so it ends
						// PrintAddin after the finally's one-second pause.
						if ( found == null )
							throw new Exception( "mDNS domain browsing returned no result" );

						foreach ( IGrouping<string, string> domain in found )
						{
							try
							{
								// Only the domain keys are kept; they become the list handed to
								// ResolveAsync.
								domains.Add( domain.Key );
							}
							catch
							{
							}
						}

						// done (even on exception) -> close buffer, to terminate loop
						SolutionEditorBitmapScope.AllocateSolution(
							SolutionEditorBitmapScope.AllocateSolution( ZeroconfResolver.ResolveAsync( domains, TimeSpan.FromSeconds( 2 ), 1, 2000, resolved => services.Post( resolved ), cancellationToken ), _ => { } )
								.ContinueWith( t => services.Complete() ),
							this.AllocateSolution );

						// The continuation above completes the buffer whether resolving succeeds
						// or fails, so this loop always reaches its break.
						while ( !cancellationToken.IsCancellationRequested )
						{
							Task<bool> available = services.OutputAvailableAsync();
							if ( await Task.WhenAny( available, cancelled.Task ) == cancelled.Task )
								return;
							if ( !await available )
								break;

							IZeroconfHost host = await services.ReceiveAsync();
							// A null address makes Parse throw ArgumentNullException, which the
							// catch below swallows, ending the pass.
							IPAddress address = IPAddress.Parse( host.IPAddress );
							registry.UpdateOutline( address, () => new GroupToken( address )
							{
								RegisterTextFile = new string[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME },
								CloseDialog = new string[] { host.DisplayName }
							}, existing =>
							{
								bool changed = false;

								// update co-found proto ...
								if ( !existing.RegisterTextFile.Contains( Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME ) )
								{
									existing.RegisterTextFile = PaneSettingsBitmapScope.RegisterPackage( existing.RegisterTextFile, Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME );
									changed = true;
								}

								if ( existing.CloseDialog == null )
								{
									existing.CloseDialog = new string[] { host.DisplayName };
									changed = true;
								}
								else if ( !existing.CloseDialog.Contains( host.DisplayName ) )
								{
									existing.CloseDialog = PaneSettingsBitmapScope.RegisterPackage( existing.CloseDialog, host.DisplayName );
									changed = true;
								}

								return changed;
							}, 0 );
						}
					}
					catch ( ObjectDisposedException )
					{
					}
					catch ( SocketException )
					{
					}
					catch ( ArgumentNullException )
					{
					}
					finally
					{
						// Placed in finally, so passes ended by a swallowed exception also pause
						// before the next browse.
						if ( !cancellationToken.IsCancellationRequested )
							await Task.Delay( 1000 );
					}
				}
			}
			finally
			{
				// unregister cancellation callback
				registration.Dispose();
			}
		}

		/// <summary>
		/// Repeatedly runs the subnet scan and registers each replying address with its latency.
		/// </summary>
		public async Task RegisterTextFile( WindowSerializer registry, CancellationToken cancellationToken )
		{
			var cancelled = new TaskCompletionSource<object>();
			CancellationTokenRegistration registration = cancellationToken.Register( () => cancelled.TrySetCanceled() );
			try
			{
				while ( !cancellationToken.IsCancellationRequested )
				{
					// Gets the aspect list factory and ErrorHandler, and returns a buffer of
					// replies for this pass.
					BufferBlock<ComponentTree> replies = GroupHelper.NavigateCondition( this.createAspectList, this.ErrorHandler, cancellationToken );

					while ( !cancellationToken.IsCancellationRequested )
					{
						Task<bool> available = replies.OutputAvailableAsync();
						if ( await Task.WhenAny( available, cancelled.Task ) == cancelled.Task )
							return;
						if ( !await available )
							break;

						ComponentTree reply = await replies.ReceiveAsync();
						// Replies with NavigateCondition set are not registered.
						if ( reply.NavigateCondition )
							continue;

						// The latency in milliseconds goes through the helper with argument 2 and
						// is then narrowed to float.
						float latency = (float) BitmapManagerBitmapScope.NavigateCondition( reply.Latency.TotalMilliseconds, 2 );
						registry.UpdateOutline( reply.ReplyAddress, () => new GroupToken( reply.ReplyAddress )
						{
							CloneFile = latency,
							RegisterTextFile = new string[] { Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME }
						}, existing =>
						{
							// update co-found proto ...
							if ( !existing.RegisterTextFile.Contains( Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME ) )
							{
								existing.RegisterTextFile = PaneSettingsBitmapScope.RegisterPackage( existing.RegisterTextFile, Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME );
							}

							existing.CloneFile = latency;
							// The latency is written on every reply, so each reply reports a
							// change even when the value is the same.
							return true;
						}, 0 );
					}

					if ( !cancellationToken.IsCancellationRequested )
						await Task.Delay( 1000 );
				}
			}
			finally
			{
				// unregister cancellation callback
				registration.Dispose();
			}
		}
	}
}
