/*
 * Holds the window bounds and three on/off options, and saves them to a small XML file with store
 * and reads them back with load. load fills both the default and the current bounds. store copies
 * the current bounds into the x, y, w and h fields before writing. showDialog edits the three
 * options through PrefsDialog, and GetObjectData gives a serialized form that carries only the
 * bounds.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;

namespace VeltaNor 
{
	[Serializable]
	
	public class Prefs : ISerializable
	{
		[NonSerialized]
		public Rectangle desktopBounds;
		
		[NonSerialized]
		public Rectangle defaultBounds;

		/// <summary>
		/// These are copies of desktopBounds, set by store before writing and by load while
		/// parsing, so between those calls they can differ from DesktopBounds.
		/// </summary>
		int x;
		int y;
		int w;
		int h;
		bool showLeds;
		bool autoJournal;
		bool minToTray;

		public Rectangle DesktopBounds
		{
			set { desktopBounds = value; }
			get { return desktopBounds; }
		}
		
		public Rectangle DefaultBounds
		{
			set { defaultBounds = value; }
			get { return defaultBounds; }
		}
	
		public bool ShowLeds
		{
			get {return showLeds;}
			set {showLeds = value;}
		}

		public bool AutoJournal
		{
			get {return autoJournal;}
			set {autoJournal = value;}
		}

		public bool MinToTray
		{
			get {return minToTray;}
			set {minToTray = value;}
		}

		private static int DEFAULT_X = 100;
		private static int DEFAULT_Y = 100;
		private static int DEFAULT_W = 300;
		private static int DEFAULT_H = 400;
		
		/// <summary>
		/// Always returns true, because an error opening or writing the file is thrown rather than
		/// returned. Booleans are written as True or False, which Boolean.Parse in load reads back.
		/// </summary>
		public bool store(String fileName)
		{
			x = desktopBounds.Left;
			y = desktopBounds.Top;
			w = desktopBounds.Width;
			h = desktopBounds.Height;
			
			XmlTextWriter xmlWriter = new XmlTextWriter(fileName, null);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteStartElement("Prefs");
			xmlWriter.WriteElementString("X", x.ToString());
			xmlWriter.WriteElementString("Y", y.ToString());
			xmlWriter.WriteElementString("W", w.ToString());
			xmlWriter.WriteElementString("H", h.ToString());
			xmlWriter.WriteElementString("ShowLeds", showLeds.ToString());
			xmlWriter.WriteElementString("AutoJournal", autoJournal.ToString());
			xmlWriter.WriteElementString("MinimizeToSystemTray", minToTray.ToString());
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			return true;
		}

		/// <summary>
		/// Reads the file that store writes. With no file yet, DesktopBounds is the default.
		/// </summary>
		public static Prefs load(String fileName)
		{
			Prefs prefs = new Prefs();
			// With no file the bounds are 100, 100, 300 by 400, and the three options keep their
			// false default.
			prefs.defaultBounds = new Rectangle(DEFAULT_X, DEFAULT_Y, DEFAULT_W, DEFAULT_H);
			prefs.desktopBounds = prefs.defaultBounds;
			if(!File.Exists(fileName))
			{
				return prefs;
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlElement root = doc.DocumentElement;
			// Every element must be present and parse: a missing one makes the indexer return null
			// and throws, and text that isn't a number throws a FormatException.
			prefs.x = Int32.Parse(root["X"].InnerText);
			prefs.y = Int32.Parse(root["Y"].InnerText);
			prefs.w = Int32.Parse(root["W"].InnerText);
			prefs.h = Int32.Parse(root["H"].InnerText);
			prefs.desktopBounds = new Rectangle(prefs.x, prefs.y, prefs.w, prefs.h);
			prefs.showLeds = Boolean.Parse(root["ShowLeds"].InnerText);
			prefs.autoJournal = Boolean.Parse(root["AutoJournal"].InnerText);
			prefs.minToTray = Boolean.Parse(root["MinimizeToSystemTray"].InnerText);
			return prefs;
		}

		public void showDialog()
		{
			PrefsDialog dlg = new PrefsDialog(this);
			
			DialogResult result = dlg.ShowDialog();
			// Cancel leaves all three options unchanged; the dialog's AutoArchive value maps to
			// AutoJournal.
			if(result == DialogResult.OK)
			{
				AutoJournal = dlg.AutoArchive;
				ShowLeds = dlg.ShowLeds;
				MinToTray = dlg.MinToTray;
			}

		}

		/// <summary>
		/// Only the bounds go into the serialized form, under x, y, w and h; the three options are
		/// left out.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
			info.AddValue("x", desktopBounds.X);
			info.AddValue("y", desktopBounds.Y);
			info.AddValue("w", desktopBounds.Width);
			info.AddValue("h", desktopBounds.Height);
		}
	}
}
