using Newtonsoft.Json.Linq;
using CoreLib;
using System;
using System.ComponentModel.DataAnnotations;
using MetaUI;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class PlaySound : AlertAction
    {
        public PlaySound()
        {
        }
        
        public delegate void HandleSoundCallbackDelegate(string soundFilePath);

        /// <summary>
        /// TypeID *must* correspond to the strings used in the UI's load/save routines for alerts.
        /// Was historically used as a descriminator for derivatives vs. serialization classnames, 
        /// but we now rely on strongly defined reflected types
        /// </summary>
        public override string TypeID
        {
            get { return "PlaySound"; }
        }

        public override string TypeName
        {
            get { return "Play Sound"; }
        }

        /// <summary>
        /// Passed unchanged to the callback, which resolves the file path.
        /// </summary>
        [Setting("buzzer.mp3", notMaxiOnly: true)]
        public string SoundFile { get; set; }


        [MetaSettingIgnore]
        public HandleSoundCallbackDelegate HandleSoundCallback { get; set; }

        /// <summary>
        /// The callback is not a setting and must be assigned by the host before start;
        /// PerformStart fails otherwise.
        /// </summary>
        private void CheckHandlerSet()
        {
            if (this.HandleSoundCallback == null)
                throw new Exception("Sound system callback handler not configured. Please do so, then try restarting the service.");
        }

        protected override void PerformStart()
        {
            CheckHandlerSet();
        }

        public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            LastPerformResultDescription = "Playing Sound: " + SoundFile;

            DoPlay();
        }

        void DoPlay()
        {
            // Checked again on each play because the callback can be cleared after start.
            CheckHandlerSet();
            this.HandleSoundCallback(SoundFile);
        }

        public override string PerformTestAlert()
        {
            DoPlay();

            return null;
        }

         protected override void PerformStop()
        {
            // no op
        }
    }
}
