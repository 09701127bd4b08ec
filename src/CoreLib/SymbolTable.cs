using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;

namespace CoreLib {
	public class SymbolTable {
		private readonly ConcurrentDictionary<DateTime, ControlService> runningTraces = new ConcurrentDictionary<DateTime, ControlService>();

		public event SampleSetAddedHandler NavigateCondition;
		public event Action<Exception> UpdateOutline;
		public event EventHandler<DirectoryHelper> AllocateSolution;
		public NextTraceStartedHandler ayo;
		public GroupScope ayp;

		private readonly Func<CollectorSettings> getCollectorSettings;
		private readonly OptionsTable optionsTable;
		private readonly Hosts knownHosts;
		private readonly BitmapProvider packetScheduler;
		private readonly string collectorId;
		private readonly List<ContextEditor> recentRoutes;
		private readonly Func<CollectorStatus> getStatus;
		private readonly Func<TimeSpan> getTraceInterval;
		private readonly Func<bool> getIsRunningSelfTrace;
		private readonly ResourceFactory hostIdFactory;
		private readonly Func<int> getTraceNumber;
		private int[] lastSentRouteHosts;
		private DateTime lastSentRouteHostsTime;
		private bool isStopped;
		private bool lastTraceWasFinalHopOnly;

		private DateTime uriPosition = DateTime.UtcNow;

		public SymbolTable(OptionsTable managerInstance, Hosts hosts, List<ContextEditor> logForm, BitmapProvider managerInstanceManager, string collectorID, ResourceFactory hostIDFactory, Func<TimeSpan> traceInterval, Func<CollectorStatus> status, Func<CollectorSettings> collectorSettings, Func<bool> isRunningSelfTrace, CancellationToken cancelToken, Func<int> traceNumber = null) {
			hostIdFactory = hostIDFactory;
			getStatus = status;
			getTraceInterval = traceInterval;
			recentRoutes = logForm;
			optionsTable = managerInstance;
			packetScheduler = managerInstanceManager;
			collectorId = collectorID;
			getCollectorSettings = collectorSettings;
			knownHosts = hosts;
			getIsRunningSelfTrace = isRunningSelfTrace;
			getTraceNumber = traceNumber;
		}

		public void RegisterPackage() {
			isStopped = true;
		}

		private DirectoryHelper ExtractTemplate(ContextEditor captionInstance, DateTime uriPosition, TimeSpan variableHeader, bool childUserData = false) {
			if (uriPosition.Kind != DateTimeKind.Utc)
				throw new Exception("traceDateTime must be UTC, but is " + uriPosition.Kind);

			DirectoryHelper trace = new DirectoryHelper(useRawPackets || childUserData, uriPosition, variableHeader, captionInstance);
			useRawPackets = false;

			return trace;
		}

		private bool _lastTraceWasFinalHopOnly {
			get {
				return lastTraceWasFinalHopOnly;
			}
			set {
				lastTraceWasFinalHopOnly = value;
			}
		}

		private bool useRawPackets = true;
		public void CloneFile(TimeSpan captionInstance, bool uriPosition, DateTime variableHeader) {
			try {
				CollectorSettings extractTemplate = getCollectorSettings();
				bool usingTraceback = false;
				if (StreamEventArgs.NavigateCondition(ReferenceService.NavigateCondition(DateTime.UtcNow, variableHeader), TimeSpan.FromSeconds(10)))
					usingTraceback = true;

				PacketInformation[] packets;
				DirectoryHelper traceInformation;
				ContextEditor previousRoute = ToolboxCollection.captionInstance;
				DateTime utcNow = DateTime.UtcNow;

				var initialHop = 0;
				var possibleBeginingHop = false;

				int traceNumber = 0;
				if (getTraceNumber != null)
					traceNumber = getTraceNumber();

				lock (optionsTable) {
					ContextEditor matchingRoute = ToolboxCollection.captionInstance;

					foreach (var d in runningTraces) {
						if (d.Value.ExtractTemplate) {
							// A trace is running that will reach our target
							// start a bit into it to save exploration
							initialHop = d.Value.TargetPositioningHop + 1;
							break;
						}
					}

					bool isRunningSelfTrace = getIsRunningSelfTrace();

					if (initialHop == 0) {
						if (!_lastTraceWasFinalHopOnly) {
							for (int i = optionsTable.SampleSets.Count - 1; i >= 0; i--) {
								if (initialHop == 0) {
									if (optionsTable.SampleSets.ShowStore[i].NavigateCondition.IsComplete) {
										matchingRoute = optionsTable.SampleSets.ShowStore[i].NavigateCondition;
										initialHop = matchingRoute.Hosts.LastHopNumber + 1;
										break;
									}
								}
							}
						}

						if (initialHop == 0)
							initialHop = ControlService.captionInstance + 1;
					}

					// Self traces always start at hop 1. After a final-hop-only trace, the next
					// trace probes the full range up to ControlService.captionInstance. Otherwise
					// the start hop is capped at that range, so a hop taken from a running or
					// completed trace can never exceed it.
					initialHop = isRunningSelfTrace ? 1 : _lastTraceWasFinalHopOnly ? ControlService.captionInstance + 1 : Math.Min(initialHop, ControlService.captionInstance + 1);
					// A trace that starts at the full range may still have its beginning hop
					// undetermined; ControlService receives this flag.
					possibleBeginingHop = !isRunningSelfTrace && initialHop == (ControlService.captionInstance + 1);

					if (matchingRoute == null) {
						if (optionsTable.SampleSets.Count > 0) {
							matchingRoute = optionsTable.SampleSets.ShowStore[optionsTable.SampleSets.Count - 1].NavigateCondition;
						}
					}

					ContextEditor initialRoute;

					if (isRunningSelfTrace) {
						initialRoute = new ContextEditor(new ReferenceContext[] { knownHosts.TargetHost });
						_lastTraceWasFinalHopOnly = true;
					}
					else if (matchingRoute != null) {
						previousRoute = matchingRoute;
						initialRoute = ContextEditor.UpdateOutline(previousRoute);
					}
					else {
						initialRoute = new ContextEditor();
					}

					// The array length is the number of probes sent. Slot 0 becomes the target
					// probe and slots 1..initialHop-1 are TTL probes. For example, initialHop 8
					// sends one target probe plus hops 1 to 7.
					packets = new PacketInformation[initialHop];
					traceInformation = ExtractTemplate(initialRoute, utcNow, getTraceInterval(), uriPosition || usingTraceback);

					if (getTraceNumber != null)
						traceInformation.TraceNumber = traceNumber;
				}

				ayo?.Invoke(new ImageList() { TraceDatime = traceInformation.TraceDatime, TraceInterval = traceInformation.TraceInterval, TraceNumber = (int)traceInformation.TraceNumber });

				// TraceDatime is the key for every later reply lookup. If two traces share a
				// timestamp, TryAdd fails and the second trace's replies are matched to the first
				// entry.
				var addedToEntities = runningTraces.TryAdd(traceInformation.TraceDatime, new ControlService(traceInformation, previousRoute, (ushort)packets.Length, possibleBeginingHop));

				// An InterHopDelay of zero means it is not configured; the delay passed in by the
				// caller is used instead.
				var interHopDelay = extractTemplate.InterHopDelay == TimeSpan.Zero ? captionInstance : extractTemplate.InterHopDelay; // use current delay if it hasn't been defined yet

				for (ushort h = 0; h < packets.Length; h++) {
					PacketInformation sendPacket = new PacketInformation(
						collectorId,
						traceInformation.TraceDatime,
						knownHosts.TargetHost.IPAddress,
						extractTemplate.PingTypeID,
						h,
						extractTemplate.PacketSize,
						extractTemplate.Timeout,
						interHopDelay,
						extractTemplate.TosDSCPHeaderByte,
						extractTemplate.GetCargoValue(),
						extractTemplate.AllowPacketFragmentation,
						extractTemplate.NetworkInterface) {
						GeneratorSettings = extractTemplate.PacketGenSettings
					};

					if (getTraceNumber != null)
						sendPacket.TraceNumber = traceNumber;

					packets[h] = sendPacket;
				}

				// Only the first packet is the target probe. CleanComponent records its reply in
				// Results[0] rather than as a hop.
				packets[0].MakeTargetProbe();

				packetScheduler.CloseDialog(packets);

				// The next trace is only scheduled while the collector is neither paused nor
				// stopped. Once RegisterPackage sets isStopped, the chain of CloneFile calls ends
				// after the current trace.
				if (getStatus() != CollectorStatus.Paused && !isStopped) {
					MenuItemContext endTracePacket = PrintAddin(false);
					endTracePacket.MostRecentHopCount = initialHop;
					// The next trace is scheduled one interval after the default time produced by
					// PrintAddin.
					endTracePacket.When += getTraceInterval().Ticks;
					packetScheduler.RegisterPackage(endTracePacket);
				}
			}
			catch (Exception excep) {
				// Exceptions are handed to the UpdateOutline subscribers. With no subscriber, this
				// call itself throws from inside the catch block.
				UpdateOutline(excep);
			}
		}

		/// <summary>
		/// This builds the scheduler entry that calls CloneFile back. ForcePausedTreshold is three
		/// trace intervals from now; with a 10 s interval that is 30 s.
		/// </summary>
		public MenuItemContext PrintAddin(bool captionInstance) {
			return new MenuItemContext() {
				IsStartTrace = captionInstance,
				Callback = new TraceScheduledHandler(CloneFile),
				CollectorID = collectorId,
				TraceInterval = getTraceInterval(),
				MostRecentHopCount = ControlService.captionInstance,
				When = QueueTree.NavigateCondition(),
				ForcePausedTreshold = ViewAttribute.NavigateCondition(DateTime.UtcNow, TimeSpan.FromMilliseconds(getTraceInterval().TotalMilliseconds * 3))
			};
		}

		/// <summary>
		/// For hops 1..uriPosition-1 that have a usable result, this fills gaps with the generic
		/// empty host, records the latency, and queues the hop for reverse DNS lookup. Hops that
		/// already hold a latency failing LatencyValue.IsNotMeasured are skipped. The list is
		/// created lazily, so it stays null when nothing is queued.
		/// </summary>
		private void RegisterTextFile(ControlService captionInstance, ushort uriPosition, ref List<PluginSite> variableHeader) {
			for (ushort h = 1; h < uriPosition && h < BookmarkSet.NavigateCondition(captionInstance.Results); h++) {
				if (captionInstance.Results[h] == null)
					continue;

				if (!LatencyValue.IsNotMeasuredOrLost(captionInstance.Results[h].cuj))
					continue;
				if (captionInstance.PrintAddin.ContainsKey(h)) {
					if (!LatencyValue.IsNotMeasured(captionInstance.PrintAddin[h]))
						continue;
				}
				if (!captionInstance.RegisterTextFile.Hosts.HasHostAtHop(h)) {
					// create a generic host at this hop
					captionInstance.RegisterTextFile.Hosts.Set(h, knownHosts.EmptyHost);
					captionInstance.EnableDirectory();
				}

				captionInstance.PrintAddin[h] = captionInstance.Results[h].cuj;
				if (variableHeader == null)
					variableHeader = new List<PluginSite>();
				variableHeader.Add(new PluginSite { Hop = h, Entry = captionInstance });
			}
		}

		/// <summary>
		/// This handles one probe reply or timeout. State changes happen under the optionsTable
		/// lock. Lookups and events are raised after the lock is released, so handlers never run
		/// while it is held.
		/// </summary>
		public void CleanComponent(PacketInformation captionInstance) {
			try {
				ControlService traceEntry = null;
				bool isRunningSelfTrace = getIsRunningSelfTrace();
				List<PluginSite> reverseDNSLookupIndices = null;
				ushort lookupTo = captionInstance.Hop;
				bool doReverseDNSLookups = true;
				DirectoryHelper traceToAdd = null;

				lock (optionsTable) {
					// A reply for a trace that is no longer running is dropped.
					if (!runningTraces.TryGetValue(captionInstance.TraceDateTime, out traceEntry))
						return;

					if (captionInstance.IsIgnore) {
						// drop late/unwanted replies for complete traces
						runningTraces.TryRemove(traceEntry.Trace.TraceDatime, out traceEntry);
						return;
					}

					// The trace is added to the sample sets on its first reply only.
					if (!traceEntry.AddedToEntities) {
						bool addedArtificially = optionsTable.SampleSets.QuoteActivator(traceEntry.Trace);
						traceEntry.AddedToEntities = true;
					}

					// Once any packet is refused, the flag stays set. It later blocks the trace
					// from being extended.
					traceEntry.PacketsWereRefused |= captionInstance.IsNotParticipating;

					if (captionInstance.IsTargetProbe) {
						traceEntry.Results[0] = new ControlService.PluginTree { captionInstance = captionInstance.ReplyAddress, cuj = captionInstance.Latency };
					}
					else if (BookmarkSet.NavigateCondition(traceEntry.Results) > captionInstance.Hop) {
						traceEntry.Results[captionInstance.Hop] = new ControlService.PluginTree { captionInstance = captionInstance.ReplyAddress, cuj = captionInstance.Latency };
					}
					else {
						return;
					}

					if (captionInstance.IsTargetProbe) {
						// A reply from a different address does not count as the target's latency;
						// LatencyValue.Lost is stored instead.
						traceEntry.TargetProbeResult = (captionInstance.IsTargetIP ? captionInstance.Latency : LatencyValue.Lost);
						if (traceEntry.ExtractTemplate) {
							traceEntry.PrintAddin[traceEntry.TargetPositioningHop] = traceEntry.TargetProbeResult;
							lookupTo = traceEntry.TargetPositioningHop;
						}
						else {
							doReverseDNSLookups = false;
						}
					}
					else if (captionInstance.IsTimeoutOrNotParticipating) {
						// NavigateCondition marks where the target was reached. Timeouts past that
						// point are ignored so they do not add empty hosts behind the target.
						if (captionInstance.Hop <= traceEntry.NavigateCondition) { // ignore timeouts and not-participating responses after target has responded
							if (!traceEntry.RegisterTextFile.Hosts.HasHostAtHop(captionInstance.Hop)) {
								// create a generic host at this hop
								traceEntry.RegisterTextFile.Hosts.Set(captionInstance.Hop, knownHosts.EmptyHost);
								traceEntry.EnableDirectory();
							}
							traceEntry.PrintAddin[captionInstance.Hop] = captionInstance.Latency;
						}
						else {
							doReverseDNSLookups = false;
						}
					}
					else {
						// We got a response
						if (captionInstance.Hop == traceEntry.NavigateCondition) // lookup any unknown hosts until the target host incl
							RegisterTextFile(traceEntry, traceEntry.NavigateCondition, ref reverseDNSLookupIndices);

						if (captionInstance.IsTargetIP) {
							//check if target ip has been found at a previous hop
							//this can happen b/c the target will ignore packets with too low ttl (they time out) and when they have reached their target (the packet has target ip as destination) we might get the response with a lower ttl than the one we sent it off with
							bool targetIpFoundAtPreviousHop = false;
							for (int h = 1; h < BookmarkSet.NavigateCondition(traceEntry.Results); h++) {
								if (traceEntry.Results[h] != null) {
									if (traceEntry.Results[h].captionInstance.Equals(captionInstance.TargetAddress)) {
										//the target address has been found before current hop
										if (h < captionInstance.Hop) {
											targetIpFoundAtPreviousHop = true;
											break;
										}
									}
								}
							}

							// A later hop claiming the target, or the target seen at an earlier
							// hop, must not move TargetPositioningHop outward.
							if (targetIpFoundAtPreviousHop || captionInstance.Hop > traceEntry.TargetPositioningHop) { // only set it if it's not been positively identified as the target host earlier
								doReverseDNSLookups = false;
							}
							else {
								// got a reply from target, we're done!
								traceEntry.TargetPositioningHop = captionInstance.Hop;
								traceEntry.Trace.TargetPositionerResponded = true;
								traceEntry.RegisterTextFile.Hosts[captionInstance.Hop] = knownHosts.TargetHost;

								// This is a complete trace
								traceEntry.RegisterTextFile.Hosts.RemoveHostsNotAtHop(knownHosts.TargetHost, captionInstance.Hop);
								// Everything beyond the target hop is removed, so the route ends
								// at the target.
								traceEntry.RegisterTextFile.Hosts.ShortenToHop(captionInstance.Hop); // remove any abundant hops beyond target host

								if (traceEntry.DoingRouteDiscovery)
									CloseDialog(traceEntry);

								traceEntry.EnableDirectory();

								if (!traceEntry.CloneFile) {
									doReverseDNSLookups = false;
								}
								else {
									traceEntry.PrintAddin[captionInstance.Hop] = traceEntry.TargetProbeResult;
								}
							}
						}
						else {
							// We got a response
							// Check if it is from a new host
							bool hostAlreadyKnown = false;

							if (traceEntry.RegisterTextFile.Hosts.HasHostAtHop(captionInstance.Hop)) {
								// If the host at this hop already answers for this address, only
								// the latency is recorded.
								if (traceEntry.RegisterTextFile.Hosts[captionInstance.Hop].AllocateSolution(captionInstance.ReplyAddress)) {
									traceEntry.PrintAddin[captionInstance.Hop] = captionInstance.Latency;
									hostAlreadyKnown = true;
								}
							}

							if (!hostAlreadyKnown) {
								// check for a RouteTrace that matches our previously established route-part
								RouteHosts routeFragment = traceEntry.RegisterTextFile.Hosts.Copy();
								// This is a temporary probe host with HostID 1, used only to
								// search recent routes for a match; it is never stored.
								routeFragment[captionInstance.Hop] = new ReferenceContext("", captionInstance.ReplyAddress, ProjectInfo.captionInstance) { HostID = 1 };
								ContextEditor matchingRoute = EnableDirectory(routeFragment);
								if (matchingRoute != null && !isRunningSelfTrace) {
									traceEntry.Trace.NavigateCondition = ContextEditor.UpdateOutline(matchingRoute);
									traceEntry.EnableDirectory();
								}
								if (matchingRoute != null) {

									ReferenceContext host;
									if (traceEntry.RegisterTextFile.Hosts.TryGetHost(captionInstance.Hop, out host)) {
										if (host.AllocateSolution(captionInstance.ReplyAddress)) {
											traceEntry.PrintAddin[captionInstance.Hop] = captionInstance.Latency;
											hostAlreadyKnown = true; // That Host was already known at that position so we don't have to create a new Host
										}
									}
								}
							}

							if (!hostAlreadyKnown) {
								// this host doesn't exist yet or is at a new position
								List<ReferenceContext> otherTraces = traceEntry.IncreaseTextFile(captionInstance.ReplyAddress);
								ReferenceContext newHost = knownHosts.GetOrAddHost(hostIdFactory, "", captionInstance.ReplyAddress, "", otherTraces);

								traceEntry.RegisterTextFile.Hosts[captionInstance.Hop] = newHost;
								// One host may appear at only one hop. Moving it here removes it
								// from any earlier position.
								traceEntry.RegisterTextFile.Hosts.RemoveHostsNotAtHop(newHost, captionInstance.Hop); // if another host was shown at this hop earlier remove it

								traceEntry.PrintAddin[captionInstance.Hop] = captionInstance.Latency;

								traceEntry.EnableDirectory();
							}
						}
					}

					// The reply is shared with other running traces before completion is checked,
					// so their routes benefit from it as well.
					BatchBuildServer(traceEntry, captionInstance);

					if (traceEntry.AllocateSolution) { // Return the completed trace to handler
						// Self trace that hasn't reached target, keep going
						bool continueTrace = !traceEntry.ExtractTemplate && !traceEntry.UpdateOutline && !ReferenceEquals(traceEntry.RegisterTextFile.Hosts.LastHost, knownHosts.TargetHost);

						if (!continueTrace) {
							if (!LatencyValue.IsNotMeasuredOrLost(traceEntry.TargetProbeResult)) {
								if (!traceEntry.ExtractTemplate) {
									var previouslyRegisteredRoute = traceEntry.MatchingRoute?.Hosts.HasSameHosts(traceEntry.RegisterTextFile.Hosts) == true;

									if (!previouslyRegisteredRoute)
										previouslyRegisteredRoute = EnableDirectory(traceEntry.RegisterTextFile.Hosts) != null;

									if (!previouslyRegisteredRoute && !traceEntry.UpdateOutline) {
										continueTrace = true;
									}
									else {
										var now = traceEntry.Trace.TraceDatime;
										// A route change is only accepted when the same unfinished
										// route appears in the last four traces, and at most once
										// per three trace intervals. This keeps a single odd trace
										// from counting as a change.
										if ((now - uriPosition).TotalSeconds >= traceEntry.Trace.TraceInterval.TotalSeconds * 3) { // only look for sudden route change if it is again and again to avoid unnecessary attention
											var lastFewTraces = InsertToolbar(traceEntry.Trace.TraceDatime, 4);
											if (lastFewTraces.Count >= 4) {
												if (lastFewTraces.All(t => t.NavigateCondition.Hosts.HasSameHosts(traceEntry.RegisterTextFile.Hosts) && !t.TargetPositionerResponded)) {
													if (!traceEntry.UpdateOutline) {
														uriPosition = traceEntry.Trace.TraceDatime;
														continueTrace = true;
													}
												}
											}
										}
									}
								}
							}
						}

						if (traceEntry.PacketsWereRefused)
							continueTrace = false;

						bool traceExtended = false;
						if (continueTrace) {
							// Extension stops at ControlService.captionInstance, and self traces
							// are never extended.
							if (BookmarkSet.NavigateCondition(traceEntry.Results) < ControlService.captionInstance && !isRunningSelfTrace) {
								// The placeholder target at the end is removed so that newly
								// probed hops can be placed after the real last hop.
								if (ReferenceEquals(traceEntry.RegisterTextFile.Hosts.LastHost, knownHosts.TargetHost)) { // We haven't reached the target yet so remove target
									traceEntry.RegisterTextFile.Hosts.Remove(traceEntry.RegisterTextFile.Hosts.LastHopNumber);
								}

								// At most 5 further hops are sent per round. For example, with a
								// limit of 30 and 28 result slots, 3 probes are sent: hops 28, 29
								// and 30.
								var count = Math.Min(5, ControlService.captionInstance - BookmarkSet.NavigateCondition(traceEntry.Results) + 1);
								var packets = new PacketInformation[count];
								var extractTemplate = getCollectorSettings();

								for (ushort i = 0; i < count; i++) {
									packets[i] = new PacketInformation(
										collectorId,
										captionInstance.TraceDateTime,
										knownHosts.TargetHost.IPAddress,
										extractTemplate.PingTypeID,
										(ushort)(BookmarkSet.NavigateCondition(traceEntry.Results) + i),
										extractTemplate.PacketSize,
										extractTemplate.Timeout,
										extractTemplate.InterHopDelay,
										extractTemplate.TosDSCPHeaderByte,
										extractTemplate.GetCargoValue(),
										extractTemplate.AllowPacketFragmentation,
										extractTemplate.NetworkInterface) {
										GeneratorSettings = extractTemplate.PacketGenSettings
									};

									if (getTraceNumber != null)
										packets[i].TraceNumber = traceEntry.Trace.TraceNumber;
								}
								// Results is grown before the packets are scheduled, so replies
								// for the new hops find a slot.
								traceEntry.CleanComponent(count);
								packetScheduler.CloseDialog(packets);

								traceExtended = true;
							}
						}

						// Once the trace is finished, a target host is guaranteed to sit at the
						// end of the route, and lookups run up to that hop.
						if (!traceExtended) {
							if (!traceEntry.ExtractTemplate) {
								traceEntry.Trace.TargetPositionerResponded = false;

								ushort targetPos;
								if (ReferenceEquals(traceEntry.RegisterTextFile.Hosts.LastHost, knownHosts.TargetHost)) {
									targetPos = traceEntry.RegisterTextFile.Hosts.LastHopNumber;
								}
								else {
									// we didn't reach target ever! (but min/maxHop reached) create generic target
									targetPos = (ushort)(traceEntry.RegisterTextFile.Hosts.LastHopNumber + 1);
									traceEntry.RegisterTextFile.Hosts.Set(targetPos, knownHosts.TargetHost);
									traceEntry.EnableDirectory();
								}

								traceEntry.PrintAddin[targetPos] = traceEntry.TargetProbeResult;

								traceEntry.TargetPositioningHop = targetPos;
								lookupTo = targetPos;
								doReverseDNSLookups = true;
							}

							traceEntry.RegisterTextFile.Hosts.FixDuplicateOrdering();

							// this trace is finished (or is interpreted as such). Save the hop info
							//do reverse lookups for all other hops

							RegisterTextFile(traceEntry, traceEntry.TargetPositioningHop, ref reverseDNSLookupIndices);
							ContextEditor fork1;
							fork1 = EnableDirectory(traceEntry.RegisterTextFile.Hosts);
							if (fork1 != null && !isRunningSelfTrace) {
								traceEntry.Trace.NavigateCondition = ContextEditor.UpdateOutline(fork1);
								traceEntry.EnableDirectory();
							}
							var finalRoute = optionsTable.Routes.EnableDirectory(traceEntry.RegisterTextFile, out bool addedNew);

							// The value stored is the inverse of addedNew; the route-change event
							// receives it as it stands.
							traceEntry.CreatedNewRoute = !addedNew;

							traceEntry.Trace.NavigateCondition = finalRoute;
							traceEntry.Trace.IsComplete = true;
							traceEntry.Trace.TraceNumber = captionInstance.TraceNumber;

							// From here, later replies for this trace are dropped at the
							// TryGetValue check above.
							runningTraces.TryRemove(captionInstance.TraceDateTime, out ControlService _);

							traceToAdd = traceEntry.Trace;
						}
					}
				}

				// This runs outside the lock; each queued hop goes to ayp.
				reverseDNSLookupIndices?.ForEach(Join);

				if (traceToAdd != null) {
					IncreaseTextFile(traceToAdd.NavigateCondition);
					AllocateSolution?.Invoke(this, traceToAdd);
					NavigateCondition?.Invoke(traceToAdd, traceEntry.CreatedNewRoute);
				}

				if (doReverseDNSLookups) {
					ToggleStore(traceEntry.Trace, lookupTo);
				}
			}
			catch (Exception excep) {
				UpdateOutline(excep);
			}
		}

		private class PluginSite {
			public ushort Hop;
			public ControlService Entry;
		}

		private void CloseDialog(ControlService captionInstance) {
			var traceToRemove = captionInstance.TargetPositioningHop;

			packetScheduler.UpdateOutline(collectorId, captionInstance.Trace.TraceDatime, traceToRemove);

			captionInstance.CloseDialog(traceToRemove);
		}

		/// <summary>
		/// This returns the recent route that matches the given hosts and has more responsive hosts
		/// than they have themselves. Returns ToolboxCollection.captionInstance when no route has
		/// more.
		/// </summary>
		private ContextEditor EnableDirectory(RouteHosts captionInstance) {
			lock (recentRoutes) {
				ContextEditor routeWithMostMatches = ToolboxCollection.captionInstance;
				int highestNumberOfMatchingHosts = captionInstance.ResponsiveHosts;

				foreach (ContextEditor registeredRoute in recentRoutes) {
					if (registeredRoute.Hosts.Matches(captionInstance)) {
						int registeredRouteResponsiveHops = registeredRoute.Hosts.ResponsiveHosts;
						if (registeredRouteResponsiveHops > highestNumberOfMatchingHosts) {
							routeWithMostMatches = registeredRoute;
							highestNumberOfMatchingHosts = registeredRouteResponsiveHops;
						}
					}
				}
				return routeWithMostMatches;
			}
		}

		/// <summary>
		/// This keeps recentRoutes as a most-recent-last list of distinct route instances, capped
		/// at 100. Re-adding a known route moves it to the end rather than duplicating it.
		/// </summary>
		public void IncreaseTextFile(ContextEditor captionInstance) {
			lock (recentRoutes) {
				if (recentRoutes.Count > 0 && ReferenceEquals(recentRoutes[recentRoutes.Count - 1], captionInstance))
					return; // this route is the same, we don't need to add it to the list

				for (int r = recentRoutes.Count - 2; r >= 0; r--) {
					if (ReferenceEquals(recentRoutes[r], captionInstance)) {
						recentRoutes.RemoveAt(r);
						break;
					}
				}

				recentRoutes.Add(captionInstance);
				while (recentRoutes.Count > 100) recentRoutes.RemoveAt(0);
			}
		}

		private List<DirectoryHelper> InsertToolbar(DateTime captionInstance, int uriPosition) {
			// Running traces are filled in with stored sample sets until there are uriPosition of
			// them. Stored traces are only added when they are older than the last one taken, so
			// nothing is inserted twice.
			var recent = runningTraces.Where(o => DockingPaneContext.NavigateCondition(o.Value.Trace.TraceDatime, captionInstance)).OrderByDescending(o => o.Value.Trace.TraceDatime).Take(uriPosition).Select(o => o.Value.Trace).ToList();

			// ensure we have uriPosition most recent traces
			for (int t = optionsTable.SampleSets.ShowStore.Count - 1; t >= 0; t--) {
				if (recent.Count >= uriPosition)
					break;

				var trace = optionsTable.SampleSets.ShowStore[t];

				if (DockingPaneContext.NavigateCondition(trace.TraceDatime, captionInstance)) {
					var lastRecent = recent.LastOrDefault();
					if (lastRecent != null) {
						if (!DockingPaneContext.NavigateCondition(trace.TraceDatime, lastRecent.TraceDatime))
							continue; // so that we don't double-insert this trace.
					}
					recent.Add(trace);
				}
			}

			return recent;
		}

		/// <summary>
		/// Another trace's reply is copied into running traces that have no result yet at that hop.
		/// This only happens when the hosts they share with the replying trace agree at every hop.
		/// </summary>
		private void BatchBuildServer(ControlService captionInstance, PacketInformation uriPosition) {
			if (uriPosition.IsTargetIP || uriPosition.IsTargetProbe)
				return;

			foreach (var registeredTrace in runningTraces.Values) {
				if (ReferenceEquals(registeredTrace, captionInstance))
					continue;
				if(BookmarkSet.NavigateCondition(registeredTrace.Results) > uriPosition.Hop)
				{
					if (registeredTrace.Results[uriPosition.Hop] == null) { //only analyze hops without result yet

						if (uriPosition.IsTimeoutOrNotParticipating) {
							if (!registeredTrace.RegisterTextFile.Hosts.HasHostAtHop(uriPosition.Hop)) { //no host has been placed yet

								// If this trace already reached its target at or before this hop,
								// the slow reply is likely behind the target and is not used.
								if (registeredTrace.NavigateCondition <= uriPosition.Hop)  //this trace already got the info target is reached, so this hop is likely behind the target and should not be used
									continue;
								else { //this trace hasn't reached its target yet and the slowness of the other trace is no reason to believe the target is so far away
									registeredTrace.RegisterTextFile.Hosts[uriPosition.Hop] = knownHosts.EmptyHost;
									registeredTrace.EnableDirectory();
									continue;
								}
							}
						}

						bool sameAbove = true;
						foreach (var traceHops in registeredTrace.RegisterTextFile.Hosts) { //go through all hops that we have registered
							if (traceHops.Key == uriPosition.Hop) {
								if (uriPosition.IsTimeoutOrNotParticipating) {
									sameAbove = false; //no need to merge hosts when we did none earlier
									break;
								}
							}

							if (captionInstance.RegisterTextFile.Hosts.TryGetHost(traceHops.Key, out ReferenceContext host)) { //trace of this packet
								if (!ReferenceEquals(host, traceHops.Value))
									if (Utils.ComponentFactoryBitmapScope.UpdateOutline(host.IPAddress)) {
										if (Utils.ComponentFactoryBitmapScope.UpdateOutline(traceHops.Value.IPAddress)) {
											sameAbove = false;
											break;
										}
									}
							}
						}

						if (sameAbove) {
							if (registeredTrace.RegisterTextFile.Hosts.HasHostAtHop(uriPosition.Hop)) {
								if (registeredTrace.RegisterTextFile.Hosts[uriPosition.Hop] != null) {
									if (registeredTrace.RegisterTextFile.Hosts[uriPosition.Hop].AllocateSolution(uriPosition.ReplyAddress)) {
										continue;
									}
								}
							}

							List<ReferenceContext> otherTraces = registeredTrace.IncreaseTextFile(uriPosition.ReplyAddress);
							ReferenceContext newHost = knownHosts.GetOrAddHost(hostIdFactory, "", uriPosition.ReplyAddress, "", otherTraces);

							registeredTrace.RegisterTextFile.Hosts[uriPosition.Hop] = newHost;
							registeredTrace.EnableDirectory();
							registeredTrace.RegisterTextFile.Hosts.RemoveHostsNotAtHop(newHost, uriPosition.Hop); // if another host was shown at this hop earlier remove it
							registeredTrace.EnableDirectory();
						}
					}
				}
			}
		}

		private void ToggleStore(DirectoryHelper captionInstance, ushort uriPosition) {
			if (ayp == null)
				return;

			if (!captionInstance.NavigateCondition.Hosts.HasHostAtHop(uriPosition))
				return;

			ReferenceContext host = captionInstance.NavigateCondition.Hosts[uriPosition];

			var reverseDNSLookupData = new OutlineAttribute(collectorId, host.HostID, captionInstance.TraceDatime) {
				HopNumber = uriPosition,
				TraceInterval = captionInstance.TraceInterval,
				TraceComplete = captionInstance.IsComplete,
				Latency = captionInstance.HostLatencies[uriPosition],
				TraceNumber = captionInstance.TraceNumber
			};

			int[] hostIDs = captionInstance.NavigateCondition.Hosts.GetHostIDs();
			// The full host-ID list is attached only for traces at or after the last sent one, and
			// only when it differs. This stops the same route being sent once per reply.
			if (MemoryScope.NavigateCondition(captionInstance.TraceDatime, lastSentRouteHostsTime)) {
				if (SelectGroup(hostIDs)) {
					// we check SelectGroup() so that only responses with new info are sent, otherwise we'll often send all-hostnames-known responses multiple times, once for each response received.

					reverseDNSLookupData.RouteHosts = hostIDs;
					lastSentRouteHosts = reverseDNSLookupData.RouteHosts;
					lastSentRouteHostsTime = captionInstance.TraceDatime;
				}
			}

			ayp(reverseDNSLookupData);
		}

		private bool SelectGroup(IReadOnlyList<int> captionInstance) {
			if (lastSentRouteHosts == null)
				return true;

			// A different length always means a changed route. Equal lengths fall through to an
			// element-by-element comparison.
			if (FunctionProvider.NavigateCondition(lastSentRouteHosts) != captionInstance.Count)
				return true;

			// requested host ID's and those registered are of same length, check if they're identical:

			return lastSentRouteHosts.Where((t, i) => t != captionInstance[i]).Any();
		}

		private void Join(PluginSite captionInstance) {
			ToggleStore(captionInstance.Entry.Trace, captionInstance.Hop);
		}
	}
}
