// Stand-in for the game's web back end: an HTTP listener on a loopback address. It decodes each
// request (the text XORed with the shared key, as comma-separated numbers), prints it, answers
// Who with the player's record and keeps ChalEnded results in a small data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
	public sealed class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string key;
		readonly string dataFile;
		readonly int userId;
		int rank = 1;

		/// <summary>Every request decoded, in order.</summary>
		public readonly List<string> Requests = new List<string>();

		public string Url { get; private set; }

		/// <param name="userId">0 plays as a guest; any other id is a registered player.</param>
		public Server(string key, string dataFile, int userId)
		{
			this.key = key;
			this.dataFile = dataFile;
			this.userId = userId;
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(Serve);
		}

		/// <summary>The paid ranks (2 Frontliner, 3 Spearhead) are set by a test's own call only.</summary>
		public void SetRank(int paidRank)
		{
			rank = paidRank;
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				string coded = body.Split('&').Where(p => p.StartsWith("req=")).Select(p => WebUtility.UrlDecode(p.Substring(4))).FirstOrDefault() ?? "";
				string answer = Handle(Code(coded, false));
				byte[] bytes = Encoding.UTF8.GetBytes(answer.Length > 0 ? Code(answer, true) : "");
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		/// <summary>XORs each character with the key; the coded form is comma-separated numbers.</summary>
		string Code(string text, bool encode)
		{
			if (text.Length == 0)
				return "";
			if (encode)
				return string.Join(",", text.Select((c, i) => (c ^ key[i % key.Length]).ToString()));
			return new string(text.Split(',').Select((n, i) => (char)(int.Parse(n) ^ key[i % key.Length])).ToArray());
		}

		string Handle(string request)
		{
			lock (Requests)
			{
				Requests.Add(request);
				Console.WriteLine("backend: " + request);
				string[] fields = request.Split(',');
				if (fields[0] == "Who")
				{
					if (userId == 0)
						return "0,0,0";
					Dictionary<string, int> scores;
					int xp = Load(out scores);
					return string.Join(",", new[] { userId.ToString(), rank.ToString(), xp.ToString() }
						.Concat(scores.Select(s => s.Key + "|" + s.Value)));
				}
				if (fields[0] == "ChalEnded" && userId != 0 && fields.Length >= 9)
				{
					Dictionary<string, int> scores;
					Load(out scores);
					int score;
					int.TryParse(fields[4], out score);
					int best;
					scores.TryGetValue(fields[3], out best);
					scores[fields[3]] = Math.Max(best, score);
					foreach (string unlocked in fields.Skip(9))
						if (!scores.ContainsKey(unlocked))
							scores[unlocked] = 0;
					Save(int.Parse(fields[1]), scores);
				}
				return "";
			}
		}

		// The data file: a line for each player, "id <tab> xp <tab> challenge|score <tab> ...".
		int Load(out Dictionary<string, int> scores)
		{
			scores = new Dictionary<string, int>();
			if (!File.Exists(dataFile))
				return 0;
			string line = File.ReadAllLines(dataFile).FirstOrDefault(l => l.Split('\t')[0] == userId.ToString());
			if (line == null)
				return 0;
			string[] parts = line.Split('\t');
			foreach (string entry in parts.Skip(2))
			{
				int bar = entry.LastIndexOf('|');
				scores[entry.Substring(0, bar)] = int.Parse(entry.Substring(bar + 1));
			}
			return int.Parse(parts[1]);
		}

		void Save(int xp, Dictionary<string, int> scores)
		{
			List<string> lines = File.Exists(dataFile) ? File.ReadAllLines(dataFile).Where(l => l.Split('\t')[0] != userId.ToString()).ToList() : new List<string>();
			lines.Add(string.Join("\t", new[] { userId.ToString(), xp.ToString() }.Concat(scores.Select(s => s.Key + "|" + s.Value))));
			File.WriteAllLines(dataFile, lines);
		}

		public void Dispose()
		{
			listener.Stop();
			listener.Close();
		}
	}
}
