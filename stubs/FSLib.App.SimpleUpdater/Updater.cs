// Stand-in for FSLib.App.SimpleUpdater, which no registry serves: reads <update version="" package=""/>
// from the update URL, offers a newer version in a Yes/No box and unpacks its zip into the app's folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace FSLib.App.SimpleUpdater
{
	public class UpdateContext
	{
		public bool AutoKillProcesses { get; set; }

		public Version CurrentVersion { get; set; }
	}

	public class Updater
	{
		public static Updater Instance { get; } = new Updater();

		public UpdateContext Context { get; } = new UpdateContext();

		public event EventHandler Error, NoUpdatesFound, UpdateFinished, UpdateCancelled, ExternalUpdateStarted;

		public static void CheckUpdateSimple(string url)
		{
			new Thread(() => Updater.Instance.Check(url)).Start();
		}

		private void Check(string url)
		{
			EventHandler next;
			try
			{
				WebClient client = new WebClient();
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(client.DownloadString(url));
				Version version = new Version(xml.DocumentElement.GetAttribute("version"));
				if (version <= this.Context.CurrentVersion)
				{
					next = this.NoUpdatesFound;
				}
				else if (MessageBox.Show("发现新版本 " + version + "，是否更新？", "更新", MessageBoxButtons.YesNo) != DialogResult.Yes)
				{
					next = this.UpdateCancelled;
				}
				else
				{
					string zip = Path.GetTempFileName();
					client.DownloadFile(new Uri(new Uri(url), xml.DocumentElement.GetAttribute("package")), zip);
					using (ZipArchive archive = ZipFile.OpenRead(zip))
					{
						foreach (ZipArchiveEntry entry in archive.Entries)
						{
							entry.ExtractToFile(Path.Combine(Application.StartupPath, entry.FullName), true);
						}
					}
					next = this.UpdateFinished;
				}
			}
			catch
			{
				next = this.Error;
			}
			next?.Invoke(this, EventArgs.Empty);
		}
	}
}
