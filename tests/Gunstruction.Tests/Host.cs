using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

// Starts the game's server stand-in and runs the host example with a script of the user's commands, as a job test needs.
static class Paths
{
	public static readonly string Root = FindRoot();
	/// <summary>
	/// The folder above the test binary's; under bin/&lt;configuration&gt;/&lt;framework&gt;, that
	/// is the build configuration.
	/// </summary>
	public static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

	static string FindRoot()
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "GunstructionServer"))) dir = dir.Parent;
		return dir.FullName;
	}

	public static string Built(string project, string dll)
	{
		return Path.Combine(Root, project, "bin", Configuration, "net10.0", dll);
	}

	public static string NewFolder()
	{
		// Creates a new GUID-named folder under the temp path on each call; nothing here deletes
		// it.
		string dir = Path.Combine(Path.GetTempPath(), "gunstruction-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}

sealed class Server : IDisposable
{
	readonly Process process;
	readonly System.Text.StringBuilder log = new System.Text.StringBuilder();
	public readonly string Store = Paths.NewFolder();

	public Server(params string[] settings)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add(Paths.Built("stubs/GunstructionServer", "GunstructionServer.dll"));
		start.ArgumentList.Add("--Store=" + Store);
		foreach (string s in settings) start.ArgumentList.Add(s);
		process = Process.Start(start);
		// Both pipes append to log under a lock, since their handlers can run on different
		// threads. The log only feeds the exception messages.
		process.OutputDataReceived += (o, e) => { lock (log) log.AppendLine(e.Data); };
		process.ErrorDataReceived += (o, e) => { lock (log) log.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		using (HttpClient client = new HttpClient())
		{
			// Makes up to 100 tries with a 200 ms sleep after each failure, about 20 seconds in
			// all. A dead process ends the wait at once, with its log.
			for (int i = 0; i < 100; i++)
			{
				if (process.HasExited) throw new InvalidOperationException("the server stand-in stopped (is port 80 taken?)\n" + log);
				try
				{
					client.GetStringAsync("http://localhost/gunstruction/lib/jobs/ixtadorAuthCheckApi.html").Wait();
					return;
				}
				catch (AggregateException)
				{
					Thread.Sleep(200);
				}
			}
		}
		throw new TimeoutException("the server stand-in did not answer");
	}

	public void Dispose()
	{
		// Kill(true) ends the whole process tree, and WaitForExit holds until it is gone.
		if (!process.HasExited) process.Kill(true);
		process.WaitForExit();
	}
}

static class Player
{
	// runs the example with the script's commands and the device's data folder; returns what it printed
	public static string Run(string data, string script, params string[] args)
	{
		string file = Path.Combine(data, "script.txt");
		File.WriteAllText(file, script);
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add(Paths.Built("example/Player", "Player.dll"));
		start.ArgumentList.Add("--data");
		start.ArgumentList.Add(data);
		foreach (string a in args) start.ArgumentList.Add(a);
		start.ArgumentList.Add(file);
		using (Process p = Process.Start(start))
		{
			// Error is read in the background while output is read to the end, so neither pipe can
			// fill and stall the child.
			System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
			string output = p.StandardOutput.ReadToEnd();
			if (!p.WaitForExit(180000)) p.Kill(true);
			return output + error.Result;
		}
	}

	// the lines of one command's output: what followed "> command" up to the next command
	public static string After(string output, string command, int occurrence = 1)
	{
		int at = -1;
		for (int i = 0; i < occurrence; i++) at = output.IndexOf("> " + command + "\n", at + 1, StringComparison.Ordinal);
		if (at < 0) return "";
		// The slice starts at the command line itself and stops before the next newline followed
		// by "> ", which starts the next command.
		int end = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
		return end < 0 ? output.Substring(at) : output.Substring(at, end - at);
	}

	// whether a screen listing shows a control of that kind with that text
	public static bool Shows(string screen, string kind, string text)
	{
		foreach (string line in screen.Split('\n'))
		{
			if (line.TrimStart().StartsWith(kind + " ") && line.Contains("\"" + text + "\"")) return true;
		}
		return false;
	}
}
