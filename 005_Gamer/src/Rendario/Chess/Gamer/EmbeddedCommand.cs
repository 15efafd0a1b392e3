using System;
using System.Text.RegularExpressions;

namespace Rendario.Chess.Gamer
{
	/// <summary>
	/// Encapcupates command and it's parameters embedded to comment
	/// </summary>
	public class EmbeddedCommand
	{
		private string name;
		/// <summary>
		/// Command name
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}

		
		private string[] parameters;

		/// <summary>
		/// Returns the count of command's parameters.
		/// </summary>
		public int ParamCount
		{
			get
			{
				return parameters.Length;
			}
		}

		/// <summary>
		/// Parameters accessor.
		/// </summary>
		/// <param name="index"></param>
		public string GetParam(int index)
		{
			if (index<0 || index>=parameters.Length)
				throw new ArgumentOutOfRangeException();
			return parameters[index];
		}

		/// <summary>
		/// Parameters indexer.
		/// </summary>
		public string this[int index]
		{
			get
			{
				return GetParam(index);
			}
			set
			{
				// Unlike the getter, an out-of-range index is silently ignored.
				if (index<0 || index>=parameters.Length) return;
				parameters[index]=value;
			}
		}
	
		/// <summary>
		/// Creates default instance of EmbeddedCommand
		/// </summary>
		public EmbeddedCommand()
		{
			name=String.Empty;
			parameters=new string[0];
		}

		/// <summary>
		/// Creates instance of EmbeddedCommand using command string
		/// </summary>
		public EmbeddedCommand(string str)
		{
			Parse(str);
		}

		/// <summary>
		/// Creates instance of EmbeddedCommand by copying another instance
		/// </summary>
		public EmbeddedCommand(EmbeddedCommand from)
		{
			this.name=from.name;
			// A new array keeps the copy's parameters independent of the source.
			this.parameters=new string[from.parameters.Length];
			for (int i=0; i<from.parameters.Length; i++)
				this.parameters[i]=from.parameters[i];
		}

		#region Parse staff
	
		static EmbeddedCommand()
		{
			// Accepts [%name first,second,...] with one space after the name and at least one
			// parameter. A quoted parameter may hold commas or ']', e.g. [%cmd a,"b,c"] gives name
			// "cmd" and parameters "a" and "b,c".
			cmdRegExStr="^\\[\\%(?<command>\\w+)\\ (?<first_param>[^,\\]\\u0022]+|\\u0022[^\\u0022]+\\u0022)(,(?<other_params>[^,\\]\\u0022]+|\\u0022[^\\u0022]+\\u0022))*\\]$";
			// ExplicitCapture keeps the unnamed comma group from capturing, so only the named
			// groups are filled.
			cmdRegEx=new Regex(cmdRegExStr, RegexOptions.ExplicitCapture);
		}

		/// <summary>
		/// Parses command string and stores command name and parameters.
		/// </summary>
		/// <param name="str">String representation of command.</param>
		public void Parse(string str)
		{
			const string commandExceptionString="Error parsing embedded command";

			try
			{
				if (str==null) throw new Exception();
				Match m=cmdRegEx.Match(str);
				if (m.Success)
				{
					name=m.Groups["command"].Value;
					string first_param=m.Groups["first_param"].Value;
					CaptureCollection other_params=m.Groups["other_params"].Captures;
					parameters=new string[1+other_params.Count];
					parameters[0]=first_param;
					for (int i=0; i<other_params.Count; i++)
					{
						parameters[i+1]=other_params[i].Value;
					}
					// Removes the quotes kept by the quoted alternative of the pattern.
					for (int i=0; i<parameters.Length; i++)
						parameters[i]=parameters[i].Trim('\"');
				}
				else throw new Exception();
			}
			catch
			{
				// On any failure, including null, the instance is left empty before the exception
				// is thrown.
				name=String.Empty;
				parameters=new string[0];
				throw new Exception(commandExceptionString);
			}
		}

		private static string cmdRegExStr;

		private static Regex cmdRegEx;

		#endregion // Parse staff
	}
}
