// Stand-in for the game's web servers (news, version check, account login), answering from files in a data folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public static class StandInServer
{
	// Serves on 127.0.0.1:port until the returned listener is stopped.
	public static HttpListener Start(int port, string dataDir)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Thread thread = new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				Reply(context, dataDir);
			}
		});
		thread.IsBackground = true;
		thread.Start();
		return listener;
	}

	static void Reply(HttpListenerContext context, string dataDir)
	{
		int status = 200;
		string body;
		try
		{
			string form = new StreamReader(context.Request.InputStream).ReadToEnd();
			body = Answer(context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(form), dataDir);
			if (body == null)
			{
				status = 404;
				body = "not found";
			}
		}
		catch (Exception e)
		{
			status = 500;
			body = e.Message;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		context.Response.StatusCode = status;
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	static string Answer(string path, System.Collections.Specialized.NameValueCollection form, string dataDir)
	{
		switch (path)
		{
			case "/LatestNews/GetLatestNews.php":
				return File.ReadAllText(Path.Combine(dataDir, "news.json"));
			case "/Backend/GetGameVersion.php":
				return File.ReadAllText(Path.Combine(dataDir, "version.txt")).Trim();
			case "/Account/Login.php":
				string user = form["username"] + ":" + form["password"];
				bool known = File.ReadAllLines(Path.Combine(dataDir, "users.txt")).Any(line => line.Trim() == user);
				return known ? "OK" : "FAIL";
		}
		return null;
	}

	static void Main(string[] args)
	{
		Start(int.Parse(args[0]), args[1]);
		Console.WriteLine("stand-in servers on 127.0.0.1:" + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}
}
