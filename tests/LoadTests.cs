/*
 * Starts the host under mono in a throwaway folder that holds copies of the host, the template and
 * the subassembly, then checks the exit code and the combined output. The constructor copies the
 * files and Dispose deletes the folder, so every test begins with no built proxy. The tests cover
 * building the proxy on the first load, rebuilding it when the template is newer, keeping it when
 * the template is equally old or gone, and a compile failure on a broken template.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test loads the subassembly through the host's stand-in in a fresh folder, one process a load,
	/// since the static constructor runs once per process.
	/// </summary>
	public class LoadTests : IDisposable
	{
		/// <summary>
		/// The output names each call followed directly by this text.
		/// </summary>
		const string Names = " CH_DE_Drainage_1_V2020 27c9038625b147ab9499e8ede23130cd 13.0.613.0";
		readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly string _dllFile;
		readonly string _templateFile;

		public LoadTests()
		{
			Directory.CreateDirectory(_folder);
			foreach (var file in new[] { "CadHost.exe", "ProxyDllTemplate.tpl", "CH_DE_Drainage_1_V2020.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
			_dllFile = Path.Combine(_folder, "27c9038625b147ab9499e8ede23130cd_Proxy.dll");
			_templateFile = Path.Combine(_folder, "ProxyDllTemplate.tpl");
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		(int ExitCode, string Output) Load()
		{
			var startInfo = new ProcessStartInfo("mono", "CadHost.exe CH_DE_Drainage_1_V2020.dll")
			{
				WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
			};
			using (var process = Process.Start(startInfo))
			{
				// Standard error is drained in the background while standard output is read, so
				// neither pipe can fill up and block the child.
				var error = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEnd() + error.Result;
				process.WaitForExit();
				return (process.ExitCode, output);
			}
		}

		[Fact]
		public void FirstLoadBuildsProxyAndEveryCallReachesIt()
		{
			var load = Load();
			Assert.Equal(0, load.ExitCode);
			Assert.True(File.Exists(_dllFile));
			foreach (var call in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
				Assert.Contains(call + Names, load.Output);
		}

		[Fact]
		public void LaterTemplateIsRecompiled()
		{
			Load();
			File.WriteAllText(_templateFile, File.ReadAllText(_templateFile).Replace("Say(\"Draw\")", "Say(\"Redraw\")"));
			// Setting the template two seconds after the proxy makes it strictly newer, so the
			// next load must recompile it.
			File.SetLastWriteTime(_templateFile, File.GetLastWriteTime(_dllFile).AddSeconds(2));
			Assert.Contains("Redraw" + Names, Load().Output);
		}

		[Fact]
		public void EqualOrMissingTemplateKeepsProxy()
		{
			Load();
			var time = new DateTime(2020, 1, 1);
			File.WriteAllText(_templateFile, "broken");
			File.SetLastWriteTime(_templateFile, time);
			// With equal times the broken template is ignored, and the unchanged Draw output shows
			// it.
			File.SetLastWriteTime(_dllFile, time);
			Assert.Contains("Draw" + Names, Load().Output);
			File.Delete(_templateFile);
			Assert.Contains("Draw" + Names, Load().Output);
		}

		[Fact]
		public void BrokenTemplateStopsLoad()
		{
			File.WriteAllText(_templateFile, "broken");
			var load = Load();
			Assert.NotEqual(0, load.ExitCode);
			Assert.Contains("Failed to compile assembly from source!", load.Output);
			Assert.Contains("error CS1525", load.Output);
		}
	}
}
