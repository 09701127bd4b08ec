/*
 * Abstract base for a site that holds a record set, column definitions, display and general
 * settings, and two events. Adding and removing handlers for RegisterTextFile and CleanComponent
 * use compare-exchange retry loops, so concurrent subscribers cannot overwrite each other's
 * changes. EnableDirectory stores an id and then raises CleanComponent with it, and CloseDialog
 * returns the last stored id. Subclasses raise RegisterTextFile through IncreaseTextFile. They
 * also supply the abstract navigation, timing and TgvmCollection members.
 */
using System;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.Settings;
using ScreenService;
using Seldevel.Model;

namespace CoreLib
{
    public abstract class EmulatorSite : IDisposable
    {
        public readonly GroupSet Records;
        private MethodService _colDefs;
        private MethodService _defaultColDefs;
        public DisplaySettings Appearance;
        private GeneralSettings generalSettings;
        private DomainScope rTextFile;
        private Action<long> cComponent;
        /// <summary>
        /// Holds -1 until EnableDirectory stores an id; CloseDialog returns this value.
        /// </summary>
        private long agentID = -1;
        private bool isLiveScrolling;
        protected IPingServer _controller;

        public EmulatorSite(IPingServer controller, DisplaySettings appearance, GeneralSettings generalSettings)
        {
            this._controller = controller;
            Records = new GroupSet();
            // Live scrolling starts enabled, and its setter is private, so only this class can
            // change it.
            IsLiveScrolling = true;
            Appearance = appearance;
            this.GeneralSettings = generalSettings;
        }

        public MethodService ColDefs
        {
            get
            {
                return _colDefs;
            }
            protected set
            {
                _colDefs = value;
            }
        }

        public MethodService DefaultColDefs
        {
            get
            {
                return _defaultColDefs;
            }
            protected set
            {
                _defaultColDefs = value;
            }
        }

        public GeneralSettings GeneralSettings {
            get
            {
                return generalSettings;
            }
            set
            {
                generalSettings = value;
            }
        }

        public abstract bool NavigateCondition(string captionInstance, out ICollector uriPosition);

        public event DomainScope RegisterTextFile
        {
            add
            {
                DomainScope origEvent;
                DomainScope wantedEvent;
                // Retry loop: read the current delegate and build the combined one. Publish it
                // only if the field still holds what was read; if another thread changed it in
                // between, loop and combine again against the new value.
                do
                {
                    origEvent = this.rTextFile;
                    wantedEvent = (DomainScope)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.rTextFile, wantedEvent, origEvent));
            }
            remove
            {
                DomainScope origEvent;
                DomainScope wantedEvent;
                do
                {
                    // Same retry pattern as add, using Delegate.Remove, so a concurrent add or
                    // remove is not lost.
                    origEvent = this.rTextFile;
                    wantedEvent = (DomainScope)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.rTextFile, wantedEvent, origEvent));
            }
        }

        public event Action<long> CleanComponent
        {
            add
            {
                Action<long> origEvent;
                Action<long> wantedEvent;
                do
                {
                    // Same compare-exchange loop as RegisterTextFile, applied to the
                    // CleanComponent handlers.
                    origEvent = this.cComponent;
                    wantedEvent = (Action<long>)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.cComponent, wantedEvent, origEvent));
            }
            remove
            {
                Action<long> origEvent;
                Action<long> wantedEvent;
                do
                {
                    origEvent = this.cComponent;
                    wantedEvent = (Action<long>)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.cComponent, wantedEvent, origEvent));
            }
        }

		/// <summary>
		/// Returns the id from the latest EnableDirectory call, or -1 if it has never been called.
		/// </summary>
		public long CloseDialog()
		{
            return _agentID;
		}

		public bool IsLiveScrolling
		{
			get
			{
                return this.isLiveScrolling;
			}
			private set
			{
                this.isLiveScrolling = value;
			}
		}

		private long _agentID
		{
			get
			{
				return this.agentID;
			}
			set
			{
				this.agentID = value;
			}
		}

        public void EnableDirectory(long captionInstance)
        {
            // The id is stored before handlers run, so a handler that calls CloseDialog already
            // sees the new value.
            _agentID = captionInstance;
            // With no subscribers the id is still stored and nothing else happens.
            cComponent?.Invoke(_agentID);
        }

        protected void IncreaseTextFile(Exception captionInstance)
        {
            // Raises the event only when at least one handler is subscribed; otherwise the
            // exception is dropped here.
            if (rTextFile != null) rTextFile(captionInstance);
        }

        public abstract void AllocateSolution(string captionInstance);

        public abstract string UpdateOutline();

        public abstract TimeSpan RegisterPackage();

        public abstract void ExtractTemplate(TimeSpan captionInstance);

        public virtual void Dispose()
        {
        }

        public abstract VectorHelper TgvmCollection
        {
			get;
			protected set;
        }
    }
}
