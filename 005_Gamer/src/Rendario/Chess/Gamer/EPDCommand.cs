/*
 * Holds one EPD operation: its opcode and its operand text split into words, read by index.
 */
using System;

namespace Rendario.Chess.Gamer
{
	public class EPDCommand
	{
		private string cmd;
		private string[] parameters;

		public EPDCommand (string cmd, string paramString)
		{
			this.cmd = cmd;
			// Repeated separators leave empty words, and an empty operand string gives one empty
			// parameter, so ParamCount is then 1.
			this.parameters = paramString.Split (' ', '\t');
		}

		public string Command {
			get { return this.cmd; }
		}

		public int ParamCount {
			get { return this.parameters.Length; }
		}

		public string this [int index] {
			get {
				if (index < 0 || index >= this.ParamCount)
					throw new ArgumentOutOfRangeException ("Index value is out of range");

				return this.parameters [index];
			}
		}

	}
}
