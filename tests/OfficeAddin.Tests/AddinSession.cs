using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using OfficeHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OfficeAddin.Tests
{
    /// <summary>
    /// The add-in registered and loaded in the Word or Excel stand-in host, as its user starts it, with
    /// a config of the test's own whose Seq is a listener here, so that the test can read the log.
    /// </summary>
    public sealed class AddinSession : IDisposable
    {
        private readonly HttpListener _seq = new HttpListener();
        private readonly List<string> _events = new List<string>();
        private readonly AppDomain _domain;
        private readonly Host _host;

        public AddinSession(string app, params (string Key, string Value)[] settings)
        {
            Program.Register(true);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var seqUri = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            _seq.Prefixes.Add(seqUri);
            _seq.Start();
            _seq.BeginGetContext(Receive, null);
            _host = Host.Create(TestConfig.Write(settings.Append(("SeqUri", seqUri)).ToArray()), out _domain);
            Loaded = _host.Load(app);
        }

        public string Loaded { get; }

        /// <summary>
        /// Everything the add-in logged; complete once the host has quit, which flushes the log.
        /// </summary>
        public string Log
        {
            get { lock (_events) return string.Join("\n", _events); }
        }

        public string Run(string command) => _host.Run(command);

        /// <summary>
        /// Clicks the add button and answers each dialog that it opens with the button named answer
        /// (or its only button), as a user would on the screen; returns the dialogs' texts.
        /// </summary>
        public string Click(string answer)
        {
            _domain.SetData("answer", answer);
            var answering = new Thread(() => _domain.DoCallBack(AnswerDialogs));
            answering.Start();
            var clicked = _host.Run("click Add To HowNow");
            _domain.SetData("answer", null);
            answering.Join();
            return clicked + "\n" + _domain.GetData("dialogs");
        }

        private static void AnswerDialogs()
        {
            var domain = AppDomain.CurrentDomain;
            var answered = new List<Form>();
            var texts = new List<string>();
            while (domain.GetData("answer") is string answer)
            {
                Thread.Sleep(50);
                Form dialog;
                try
                {
                    dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !answered.Contains(f) && f.IsHandleCreated);
                }
                catch (InvalidOperationException)
                {
                    continue;
                }

                if (dialog == null)
                    continue;
                answered.Add(dialog);
                texts.Add(dialog.Text + ": " + dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(dialog));
                var buttons = dialog.Controls.OfType<Button>().ToList();
                var button = buttons.FirstOrDefault(b => b.Text == answer) ?? buttons.Single();
                dialog.BeginInvoke((Action)button.PerformClick);
            }

            domain.SetData("dialogs", string.Join("\n", texts));
        }

        private void Receive(IAsyncResult result)
        {
            try
            {
                var context = _seq.EndGetContext(result);
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var body = reader.ReadToEnd();
                    lock (_events) _events.Add(body);
                }

                context.Response.StatusCode = 201;
                context.Response.Close();
                _seq.BeginGetContext(Receive, null);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (HttpListenerException)
            {
            }
        }

        public void Dispose() => _seq.Close();
    }

    /// <summary>
    /// The add-in's config file with some settings changed, in a folder of the test's own.
    /// </summary>
    public static class TestConfig
    {
        public static string Folder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "OfficeAddin.Tests", Guid.NewGuid().ToString("N"))).FullName;

        public static string Write(params (string Key, string Value)[] settings)
        {
            var config = XDocument.Load(Host.AddinPath + ".config");
            foreach (var (key, value) in settings)
                config.Descendants("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            var path = Path.Combine(Folder(), "OfficeAddin.dll.config");
            config.Save(path);
            return path;
        }
    }
}
