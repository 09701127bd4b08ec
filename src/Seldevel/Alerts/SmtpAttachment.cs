/*
 * Holds one email attachment: the file name and a stream with its contents.
 */
using Seldevel.Controller;
using Seldevel.Settings.Server;
using Jint;
using Utils;
using Seldevel.Alerts.Conditions;
using Seldevel.Model;
using Jint.Native;
using Mustache;
using MimeKit;
using System.IO;
using System.Net.Http;

namespace Seldevel.Alerts
{
    public class SmtpAttachment
    {
        public string FileName { get; set; }
        public Stream DataStream { get; set; }
    }
}
