// Stands in for the iTalk recorder app on an iPhone or iPod touch: it advertises itself over
// multicast DNS as "_italksync._tcp" and serves the WAV files of a folder as its recordings.
// Usage: Phone.exe --name NAME [--model iPhone] [--port 8765] [--folder DIR] [--refuse]
// SIGINT or SIGTERM sends the goodbye and stops it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using iTalkSync.Clients;
using Makaretu.Dns;
using Mono.Unix;
using Mono.Unix.Native;

namespace Phone
{
    class Program
    {
        private static string _name = "iPhone";
        private static string _model = "iPhone";
        private static string _folder = "Recordings";
        private static bool _refuse;

        static void Main(string[] args)
        {
            int port = 8765;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--name": _name = args[++i]; break;
                    case "--model": _model = args[++i]; break;
                    case "--port": port = Int32.Parse(args[++i]); break;
                    case "--folder": _folder = args[++i]; break;
                    case "--refuse": _refuse = true; break;
                }
            }
            Directory.CreateDirectory(_folder);
            if (Directory.GetFiles(_folder, "*.wav").Length == 0)
            {
                MakeWav("Meeting", 44100, 20);
                MakeWav("Lecture", 22050, 30);
                MakeWav("Memo", 11025, 10);
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();

            ServiceDiscovery discovery = new ServiceDiscovery();
            ServiceProfile profile = new ServiceProfile(_name, "_italksync._tcp", (ushort)port);
            profile.AddProperty("model", _model);
            discovery.Advertise(profile);
            discovery.Announce(profile);
            Console.WriteLine("{0} is serving {1} on port {2}", _name, Path.GetFullPath(_folder), port);

            Thread server = new Thread(delegate()
            {
                while (true)
                {
                    ThreadPool.QueueUserWorkItem(Handle, listener.GetContext());
                }
            });
            server.IsBackground = true;
            server.Start();
            // Console.CancelKeyPress is only raised under Mono when a terminal is attached.
            UnixSignal.WaitAny(new UnixSignal[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            discovery.Unadvertise(profile);
            Console.WriteLine("Stopped");
            // Makaretu's listeners could keep the process alive after Main returns.
            Environment.Exit(0);
        }

        private static void MakeWav(string name, int rate, int seconds)
        {
            int samples = rate * seconds;
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(_folder, name + ".wav"))))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                {
                    writer.Write((short)(1000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
                }
            }
        }

        /// <summary>
        /// Describes one WAV file; its name and notes come from the .plist beside it once sent.
        /// </summary>
        private static Dictionary<string, object> Describe(string path)
        {
            FileInfo file = new FileInfo(path);
            int rate;
            int bytesPerSecond;
            using (BinaryReader reader = new BinaryReader(file.OpenRead()))
            {
                reader.BaseStream.Position = 24;
                rate = reader.ReadInt32();
                bytesPerSecond = reader.ReadInt32();
            }
            Dictionary<string, object> info = new Dictionary<string, object>();
            info["id"] = Path.GetFileNameWithoutExtension(path);
            info["name"] = info["id"];
            info["file"] = file.Name;
            info["date"] = file.LastWriteTime.ToString("MMMM d, yyyy h:mm tt", CultureInfo.InvariantCulture);
            info["duration"] = Number.NumberWithDouble((file.Length - 44) / (double)bytesPerSecond);
            info["size"] = Number.NumberWithDouble(file.Length);
            info["quality"] = Number.NumberWithByte((byte)(rate >= 44100 ? 2 : rate >= 22050 ? 1 : 0));
            info["notes"] = "";
            if (File.Exists(path + ".plist"))
            {
                using (Stream stream = File.OpenRead(path + ".plist"))
                {
                    Dictionary<string, object> edits = (Dictionary<string, object>)PropertyList.Read(stream);
                    info["name"] = edits["name"];
                    info["notes"] = edits["notes"];
                }
            }
            return info;
        }

        private static void Handle(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            HttpListenerResponse response = context.Response;
            string[] parts = context.Request.Url.AbsolutePath.Split('/');
            try
            {
                object reply = null;
                switch (parts[1])
                {
                    case "connect":
                        string computer = context.Request.QueryString["computer"];
                        Console.WriteLine("{0} connection from {1}", _refuse ? "Refused" : "Accepted", computer);
                        if (_refuse)
                        {
                            response.StatusCode = 403;
                            break;
                        }
                        Dictionary<string, object> phone = new Dictionary<string, object>();
                        phone["name"] = _name;
                        phone["model"] = _model;
                        phone["edits"] = Number.NumberWithBool(true);
                        reply = phone;
                        break;
                    case "recordings":
                        if (parts.Length == 2)
                        {
                            List<object> list = new List<object>();
                            string[] paths = Directory.GetFiles(_folder, "*.wav");
                            Array.Sort(paths, StringComparer.Ordinal);
                            foreach (string path in paths)
                            {
                                list.Add(Describe(path));
                            }
                            reply = list.ToArray();
                            break;
                        }
                        string wav = Path.Combine(_folder, Uri.UnescapeDataString(parts[2]) + ".wav");
                        if (context.Request.HttpMethod == "POST")
                        {
                            Dictionary<string, object> edits = (Dictionary<string, object>)PropertyList.Read(context.Request.InputStream);
                            Dictionary<string, object> stored = new Dictionary<string, object>();
                            stored["name"] = edits["name"];
                            stored["notes"] = edits["notes"];
                            // Written aside and then moved into place, so a reader never sees a half-written file.
                            File.WriteAllText(wav + ".tmp", PropertyList.Write(stored));
                            if (File.Exists(wav + ".plist"))
                            {
                                File.Replace(wav + ".tmp", wav + ".plist", null);
                            }
                            else
                            {
                                File.Move(wav + ".tmp", wav + ".plist");
                            }
                            Console.WriteLine("Stored the name and notes of {0}", parts[2]);
                            break;
                        }
                        if (!File.Exists(wav))
                        {
                            response.StatusCode = 404;
                            break;
                        }
                        using (Stream input = File.OpenRead(wav))
                        {
                            response.ContentLength64 = input.Length;
                            input.CopyTo(response.OutputStream);
                        }
                        break;
                    case "disconnect":
                        Console.WriteLine("Disconnected");
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }
                if (reply != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(PropertyList.Write(reply));
                    response.ContentType = "text/xml";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                response.Abort();
            }
        }
    }
}
