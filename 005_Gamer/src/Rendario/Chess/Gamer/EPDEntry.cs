using System;
using System.Text;
using System.Collections;

namespace Rendario.Chess.Gamer
{
	/// <summary>
	/// Description of EPDEntry
	/// </summary>
	public class EPDEntry : Generator
	{
		private ArrayList commands = new ArrayList ();

		public EPDCommand[] Commands {
			get { 
				// Returns a new array on each call; changing it leaves the parsed command list
				// untouched.
				return (EPDCommand[])this.commands.ToArray (typeof(EPDCommand)); 
			}
		}

		/// <summary>Constructor - Parses an EPD entry string</summary>
		/// <param name="str">FEN and commands string, typically from an EPD file</param>
		public EPDEntry (string str)
		{
			// LoadFEN returns the index of the space after the en passant field, or str.Length
			// when the line ends there, so command parsing starts at that index.
			int p = this.LoadFEN (str);
			if (p > str.Length)
				return;

			// State 0 skips spaces, 1 reads the name, 2 skips spaces, 3 reads the operand up to
			// ';'. A command is stored only once ';' ends it, so trailing text without ';' is
			// dropped. Spaces inside an operand are kept, e.g. "bm Nf3 Ng5;" gives ("bm", "Nf3
			// Ng5").
			int state = 0;
			StringBuilder buf = null;
			String cmd = null;
			StringBuilder param = null;
			String parameters = null;

			// parse EPD commands
			while (p < str.Length) {
				char currentChar = str [p];
				switch (state) {
				case 0: // Look for beginning of a command
					if (currentChar != ' ') {
						state = 1;
						buf = new StringBuilder ();
						buf.Append (currentChar);
					}
					break;
				case 1: // Reading the name of command
					if (currentChar == ' ') {
						cmd = buf.ToString ();
						state = 2;
					} else if (currentChar == ';') { // a command with no operand
						this.commands.Add (new EPDCommand (buf.ToString (), ""));
						state = 0;
					} else {
						buf.Append (currentChar);
					}
					break;
				case 2: // Looking for start of parameters
					if (currentChar != ' ') {
						state = 3;
						param = new StringBuilder ();
						param.Append (currentChar);
					}
					break;
				case 3: // Reading Parameters
					if (currentChar == ';') {
						parameters = param.ToString ();
						state = 0;
						this.commands.Add (new EPDCommand (cmd, parameters));
					} else {
						param.Append (currentChar);
					}
					break;
				default:
					throw new Exception ("EPDEntry::EPDEntry : Error reading .EPD file");
				}
				p++; // go to next char in str
			}
		}

		public void ProcessCommand (String cmd, String txt)
		{
			if (cmd == null)
				throw new ArgumentNullException ("cmd");
			if (txt == null)
				throw new ArgumentNullException ("txt");
		}

	}
}
