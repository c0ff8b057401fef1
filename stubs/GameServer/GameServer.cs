// Stand-in for the game's update server: serves the files of one folder over HTTP on 127.0.0.1,
// the URL's path naming the file and its query ignored; 404 when there is no such file.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

public sealed class GameServer : IDisposable
{
	public const int DefaultPort = 8765;

	readonly HttpListener m_listener = new HttpListener();
	readonly string m_root;

	public GameServer(string root, int port)
	{
		m_root = root;
		m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		m_listener.Start();
		Task.Run(Serve);
	}

	async Task Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = await m_listener.GetContextAsync().ConfigureAwait(false);
			}
			catch (Exception)
			{
				return;
			}
			string path = Path.Combine(m_root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
			if (File.Exists(path))
			{
				byte[] body = File.ReadAllBytes(path);
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			else
			{
				context.Response.StatusCode = 404;
			}
			Console.WriteLine(string.Format("GameServer: {0} -> {1}", context.Request.Url.PathAndQuery, context.Response.StatusCode));
			context.Response.Close();
		}
	}

	public void Dispose()
	{
		m_listener.Close();
	}

	/// <summary>
	/// Arguments: the folder to serve (default: www beside the program) and the port.
	/// </summary>
	public static void Main(string[] args)
	{
		string root = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "www");
		int port = args.Length > 1 ? int.Parse(args[1]) : DefaultPort;
		using (new GameServer(root, port))
		{
			Console.WriteLine(string.Format("GameServer: serving {0} on 127.0.0.1:{1}", Path.GetFullPath(root), port));
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
