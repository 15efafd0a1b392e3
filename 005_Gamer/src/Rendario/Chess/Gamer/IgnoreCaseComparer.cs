/*
 * Equates strings by comparing their lowercase forms and hashes them the same way, so keyed
 * dictionaries ignore letter case.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rendario.Chess.Gamer
{
	public class IgnoreCaseComparer : EqualityComparer<string>
	{
		#region IEqualityComparer<string> Members

		public override bool Equals(string x, string y)
		{
			return x.ToLower() == y.ToLower();
		}

        public override int GetHashCode(string obj)
		{
			return obj.ToLower().GetHashCode();
		}

		#endregion

	}
}
