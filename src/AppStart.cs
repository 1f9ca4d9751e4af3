/*
 * Starts a desktop program after first checking for updates. Main probes internet reachability
 * through wininet. If the probe succeeds, it wires handlers onto the shared SimpleUpdater
 * instance, takes the current version from the target executable, starts the check and then
 * blocks. Every updater outcome except an external update reaches RunExe, which starts the program
 * and ends the process. If the probe fails, the user is warned only when no proxy setting is
 * stored, and the program starts directly.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FSLib.App.SimpleUpdater;
using Velnera.Utils;
using Microsoft.Win32;

namespace Velnera.AppUpdater
{
	public class AppStart
	{
		/// <summary>
		/// Executable resolved beside this launcher's startup path; it is both the program started
		/// and the source of the current version.
		/// </summary>
		private static string AppExeName;

		private static string updateUrl;

		private static Thread mainThread;

		static AppStart()
		{
			AppStart.AppExeName = "SpTools.exe";
			// The UpdateUrl app setting overrides the built-in update manifest location.
			AppStart.updateUrl = ConfigurationManager.AppSettings["UpdateUrl"] ?? "http://203.0.113.10:8585/Updates/SuperProduct/update.xml";
		}

		/// <summary>
		/// Returns true only when wininet reports the check URL reachable; an exception also yields
		/// false. Flag 1 asks wininet to force a connection attempt.
		/// </summary>
		private static bool GetExtranet()
		{
			bool flag = false;
			try
			{
				if (AppStart.InternetCheckConnection(ConfigurationManager.AppSettings["CheckUrl"] ?? "http://www.baidu.com/", 1, 0))
				{
					flag = true;
				}
				else
				{
					flag = false;
				}
			}
			catch (Exception exception)
			{
				exception.ToString();
			}
			return flag;
		}

		/// <summary>
		/// True when the current user's proxy registry key holds a NetType value other than empty
		/// or "0"; a missing key or value gives false.
		/// </summary>
		private static bool HasNetSet()
		{
			string proxyRegPath = OtherUtils.GetProxyRegPath();
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(proxyRegPath);
			if (registryKey != null)
			{
				string str = "";
				if (registryKey.GetValue("NetType") != null)
				{
					str = (string)registryKey.GetValue("NetType");
				}
				registryKey.Close();
				if (!string.IsNullOrEmpty(str) && str != "0")
				{
					return true;
				}
			}
			return false;
		}

		[DllImport("wininet.dll", EntryPoint="InternetCheckConnection")]
		private static extern bool InternetCheckConnection(string url, int flag, int ReservedValue);

		private static void updater_Error(object sender, EventArgs e)
		{
			AppStart.RunExe();
		}

		private static void updater_NoUpdatesFound(object sender, EventArgs e)
		{
			AppStart.RunExe();
		}

		/// <summary>
		/// The updater hands off to an external process, so the launcher ends without starting the
		/// program.
		/// </summary>
		private static void updater_ExternalUpdateStarted(object sender, EventArgs e)
		{
			try
			{
				try
				{
					AppStart.mainThread.Abort();
				}
				catch
				{
				}
			}
			finally
			{
				Environment.Exit(0);
			}
		}

		private static void updater_UpdateFinished(object sender, EventArgs e)
		{
			AppStart.RunExe();
		}

		private static void updater_UpdateCancelled(object sender, EventArgs e)
		{
			AppStart.RunExe();
		}

		private static void Main(string[] args)
		{
			try
			{
				if (AppStart.GetExtranet())
				{
					Updater instance = Updater.Instance;
					instance.Error += new EventHandler(AppStart.updater_Error);
					instance.NoUpdatesFound += new EventHandler(AppStart.updater_NoUpdatesFound);
					instance.UpdateFinished += new EventHandler(AppStart.updater_UpdateFinished);
					instance.UpdateCancelled += new EventHandler(AppStart.updater_UpdateCancelled);
					instance.ExternalUpdateStarted += new EventHandler(AppStart.updater_ExternalUpdateStarted);
					instance.Context.AutoKillProcesses = true;
					// A missing executable or an unparsable version throws here and lands in the
					// general catch, which shows an error and exits.
					FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(Application.StartupPath, AppStart.AppExeName));
					instance.Context.CurrentVersion = new Version(versionInfo.FileVersion);
					Updater.CheckUpdateSimple(AppStart.updateUrl);
					AppStart.mainThread = Thread.CurrentThread;
					// Joining its own thread blocks Main indefinitely; the process ends only when
					// a handler aborts this thread or calls Environment.Exit.
					AppStart.mainThread.Join();
				}
				else
				{
					if (!AppStart.HasNetSet())
					{
						MessageBox.Show("网络连接失败 请设置代理上网！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					AppStart.RunExe();
				}
			}
			catch (ThreadAbortException)
			{
				// Clears the abort raised by RunExe or the external-update handler so that Main
				// returns normally.
				Thread.ResetAbort();
			}
			catch
			{
				MessageBox.Show("网络连接失败 请检查网络！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Environment.Exit(0);
			}
		}

		private static void RunExe()
		{
			try
			{
				try
				{
					Process process = new Process()
					{
						StartInfo = new ProcessStartInfo(Path.Combine(Application.StartupPath, AppStart.AppExeName))
					};
					process.Start();
					// Waits until the started program is ready for input before this process
					// exits.
					process.WaitForInputIdle();
					if (AppStart.mainThread != null)
					{
						AppStart.mainThread.Abort();
					}
				}
				catch
				{
					MessageBox.Show("无法启动软件，请重新联系星辰科技客服！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			finally
			{
				// The launcher exits with code 0 whether or not the start succeeded.
				Environment.Exit(0);
			}
		}
	}
}
