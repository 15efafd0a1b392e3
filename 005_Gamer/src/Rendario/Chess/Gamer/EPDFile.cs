/*
 * Reads a text file line by line, parsing each line into an EPDEntry, and either keeps the entries
 * for GetEntry or hands each one to the supplied EPDEntryReader without storing it.
 */
using System;
using System.IO;
using System.Collections;

namespace Rendario.Chess.Gamer
{
	/// <summary>
	/// Class for loading and storing EPD Entries in an EPD file
	/// </summary>
	public class EPDFile
	{

		private ArrayList epdEntries;
		private int count;

		private EPDEntryReader reader;

		public EPDFile (string filename)
		{
			Load (filename);
		}

		public EPDFile (string filename, EPDEntryReader reader)
		{
			// The reader has to be set before Load runs, because Load checks it to choose between
			// calling it and storing the entry.
			this.reader = reader;
			Load (filename);
		}

		/// <summary>Loads an EPD file</summary>
		/// <param name="filename">The filename and path of the EPD file</param>
		public void Load (string filename)
		{
			if (System.IO.File.Exists (filename) == false) {
				throw new ArgumentException ("File " + filename + " doesn't exist.");
			}
			this.epdEntries = new ArrayList ();
			this.count = 0;

			StreamReader sr = System.IO.File.OpenText (filename);
			String line;
			try {
				while ((line = sr.ReadLine ()) != null) {
					EPDEntry entry = new EPDEntry (line);
					if (this.reader != null)
						this.reader (entry);
					else
						this.epdEntries.Add (entry);

					// Counts every line read, whether stored or handed to the reader, so Count
					// matches the number of lines in both modes.
					this.count++;
				}
			} finally {
				sr.Close ();
			}
		}

		public int Count {
			get { return this.count; }
		}

		public EPDEntry GetEntry (int index)
		{
			if (this.reader != null)
				throw new Exception ("EPDEntries haven't been stored");

			if (index < 0 || index >= this.epdEntries.Count)
				throw new ArgumentOutOfRangeException ("Argument 'index' is out of range");

			return (EPDEntry)this.epdEntries [index];
		}
	}
}
